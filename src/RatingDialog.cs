/*
 * Asks the player for a star rating. iOS 10.3 and later hand off to the native review prompt.
 * Elsewhere a custom dialog is used, and it stays hidden after a 4+ rating has been submitted for
 * the current app version.
 */
using UnityEngine;
using TMPro;

public class RatingDialog : Dialog
{
	public GameObject mainContent;
	public GameObject badRatingContent;
	public GameObject submitButton;
	public Animator ratingAnimator;

	private int rating;

	private static string didSubmitRatingKey
	{
		get
		{
			// The key includes the app version, so each new version can ask again.
			return string.Format("{0}_{1}", "did_submit_rating", Application.version);
		}
	}
	
	public static void clearPrefs()
	{
		PlayerPrefs.DeleteKey(didSubmitRatingKey);
	}

	public static void showDialog()
	{

		// This path returns before the submitted check, so on iOS 10.3+ the stored flag is never
		// consulted.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			VersionNumber iosVersion = VersionNumber.getOSVersion();
			VersionNumber iosTenThree = new VersionNumber("10.3");
			if (iosVersion  >= iosTenThree)
			{
				NativeReviewRequest.RequestReview();
				return;
			}
		}

		if (PlayerPrefs.GetInt(didSubmitRatingKey, 0) == 1)
		{
			//ignore if we already submitted a rating
			return;
		}
		
		Dialogs.instance.show("Rating", null, null, false);
	}
	
	public override void init()
	{
		mainContent.SetActive(true);
		badRatingContent.SetActive(false);
		// The submit button starts at 0.1 scale and hidden, so the first ratingClicked can pop it
		// up to full size with an elastic tween.
		Common.set2DScale(submitButton.transform, 0.1f);
		submitButton.SetActive(false);
	}
	
	public void ratingClicked(int rating)
	{		
		Sound.play("Rating Click");
		
		this.rating = rating;
		ratingAnimator.SetInteger("Rating", rating);
		submitButton.SetActive(true);
		iTween.ScaleTo(submitButton, iTween.Hash(
			"scale", Vector3.one,
			"time", 1.0f,
			"easetype", iTween.EaseType.easeOutElastic));
	}
	
	public void submitClicked()
	{
		// Ratings below 4 swap to the low-rating content and never set the submitted flag; only 4
		// or 5 stars mark it and open the store rating page.
		if (rating < 4)
		{
			mainContent.SetActive(false);
			badRatingContent.SetActive(true);
		}
		else
		{
			//Mark the dialog as submitted
			PlayerPrefs.SetInt(didSubmitRatingKey, 1);
			PlayerPrefs.Save();
		
			//Take the user to the store's rating page.
			Url.open("google_rating");
		}
	}
	
	public void visitFacebook()
	{
		closeClicked();
		Url.open("facebook");
	}
	
	public void closeClicked()
	{
		Sound.play("Button");
		Dialogs.instance.close();
	}
}
