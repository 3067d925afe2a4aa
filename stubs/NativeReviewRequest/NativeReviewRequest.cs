// Stand-in for the iOS native review-request plug-in (NativeReviewRequest): logs the request instead of
// showing the system rating prompt.
using UnityEngine;

public static class NativeReviewRequest
{
	public static void RequestReview()
	{
		Debug.Log("NativeReviewRequest: review requested");
	}
}
