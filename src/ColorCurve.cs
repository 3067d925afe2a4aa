using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colour key frames over time, blended linearly between neighbouring keys.
/// </summary>
public class ColorCurve
{
	List<int> times = new List<int>();
	List<Color> colors = new List<Color>();

	/// <summary>
	/// Keys must be added in ascending time.
	/// </summary>
	public void addKeyFrame(int time, Color color)
	{
		times.Add(time);
		colors.Add(color);
	}

	/// <summary>
	/// t 0..1 spans the time of the last key; outside the keys the end colour holds.
	/// </summary>
	public Color getColorAtNormalizedTime(float t)
	{
		float time = t * times[times.Count - 1];
		for (int i = 1; i < times.Count; i++)
		{
			if (time <= times[i])
			{
				float span = times[i] - times[i - 1];
				return Color.Lerp(colors[i - 1], colors[i], span > 0 ? (time - times[i - 1]) / span : 1f);
			}
		}
		return colors[colors.Count - 1];
	}
}
