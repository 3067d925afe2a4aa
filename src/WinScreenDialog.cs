/*
 * Shows the win screen: it logs a "win" analytics event, shows the win message with the current
 * day, and fades a black overlay away after animating in. Closing it returns to the main menu.
 */
#pragma warning disable 0618

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using TMPro;

public class WinScreenDialog : Dialog
{
	private const float BLACK_DURATION = 1.0f;
	private const float FADE_DURATION = 1.0f;
	
	public Image blackForeground;
	public TextMeshProUGUI label;
	
	public static void showDialog()
	{
		Dialogs.instance.show("Win Screen", null, null, false);
	}
	
	public override void init()
	{
		Analytics.CustomEvent("win", Game.instance.getInfoForAnalytics());

		label.text = Localize.text("win_message", InGame.instance.day);
		
		// The screen starts fully black, so the message is hidden until the fade in
		// finishedAnimatingIn.
		setForegroundAlpha(1.0f);
	}
	
	public override void finishedAnimatingIn()
	{
		// The black holds for BLACK_DURATION (1 s) and then fades over FADE_DURATION (1 s), so the
		// message is fully shown 2 s after animating in.
		base.finishedAnimatingIn();

		//Fade the black out
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1.0f,
			"to", 0.0f,
			"time", FADE_DURATION,
			"delay", BLACK_DURATION,
			"onupdate", "setForegroundAlpha"
		));
		AmbientSound.play(AmbientSound.instance.ambience);

		//Play the win music
		Sound.play( "Win Music" );
	}
	
	private void setForegroundAlpha(float alpha)
	{
		// At alpha 0 the overlay is switched off entirely, not just made transparent.
		blackForeground.gameObject.SetActive(alpha > 0);
		Common.setAlpha(blackForeground, alpha);
	}
	
	public void closeClicked()
	{
		Sound.play("Button");
		Dialogs.instance.close();
		// The dialog is closed first, then the game returns to the main menu.
		InGame.instance.returnToMainMenu();
	}
}
