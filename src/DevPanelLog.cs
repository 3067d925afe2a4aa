using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Keeps the last log messages, coloured by their kind, and shows them in a label.
/// </summary>
public class DevPanelLog : MonoBehaviour
{
	const int MAX_MESSAGES = 50;

	public TextMeshProUGUI label;

	private List<string> messages = new List<string>();

	public void addLog(string message, Color color, string stackTrace)
	{
		messages.Add(string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255), message));
		if (messages.Count > MAX_MESSAGES)
		{
			messages.RemoveAt(0);
		}
		label.text = string.Join("\n", messages);
	}
}
