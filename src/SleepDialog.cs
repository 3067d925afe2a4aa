/*
 * Shows the sleep screen. init highlights which health bonuses apply: fire, lean-to and hut.
 * Update mirrors the live daylight colour, clock and status meters each frame while the dialog is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using TMPro;

public class SleepDialog : Dialog
{
	public Image background;
	public TextMeshProUGUI bonusLabel;
	public DayNightClock dayNightClock;
	public StatusMeters statusMeters;
	
	public GameObject tutorialBox;
	public TextMeshProUGUI tutorialLabel;

	public PlayerCharacter player { get { return InGame.instance.player; } }
	
	public static void showDialog(bool isInHut)
	{
		Dictionary<string, object> args = new Dictionary<string, object>()
		{
			{ "isInHut", isInHut }
		};
		Dialogs.instance.show("Sleep", args, null, true);
	}
	
	public override void init()
	{
		bool isInHut = (bool)args["isInHut"];
		// Bonuses that apply are shown in yellow; the others are shown in grey.
		string nearFireString = player.isNearFire ? "yellow" : "#888888";
		string nearShelterString = player.isNearShelter ? "yellow" : "#888888";
		string isInHutString = isInHut ? "yellow" : "#888888";
		StringBuilder sb = new StringBuilder();
		sb.AppendLine(string.Format("<color={0}>{1}</color>", nearFireString, Localize.text("Next to Fire: +1 Health")));
		sb.AppendLine(string.Format("<color={0}>{1}</color>", nearShelterString, Localize.text("Next to Lean-To: +1 Health")));
		sb.AppendLine(string.Format("<color={0}>{1}</color>", isInHutString, Localize.text("Inside Hut: +3 Health")));
		bonusLabel.text = sb.ToString();
	}
	
	private void Update()
	{
		background.color = InGame.instance.daylightColor;
		dayNightClock.setClockRotation(InGame.instance.timeOfDay);
		statusMeters.updateMeters();

		// The tutorial box is requested only after the dialog has finished animating in, and from
		// then on it is requested every frame.
		if (isFinishedAnimatingIn)
		{
			Tutorial.instance.showCustom("sleepDialog", tutorialBox, tutorialLabel);
		}
	}
	
	public void closeTutorial()
	{
		Tutorial.instance.closeCustom();
	}
}
