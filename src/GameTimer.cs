using UnityEngine;

/// <summary>
/// A countdown in real seconds (Time.realtimeSinceStartup), not scaled by game speed.
/// </summary>
public class GameTimer
{
	float duration;
	float startTime;

	public GameTimer(float seconds)
	{
		startTimer(seconds);
	}

	/// <summary>
	/// True once the duration has passed since the start or the last reset.
	/// </summary>
	public bool isExpired
	{
		get { return Time.realtimeSinceStartup - startTime >= duration; }
	}

	/// <summary>
	/// Starts the same duration again.
	/// </summary>
	public void reset()
	{
		startTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Starts again with a new duration.
	/// </summary>
	public void startTimer(float seconds)
	{
		duration = seconds;
		reset();
	}
}
