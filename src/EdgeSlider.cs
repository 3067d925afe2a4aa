using UnityEngine;

/// <summary>
/// Slides its panel between its laid-out position and that position plus hiddenOffset (off its
/// screen edge). The laid-out position is taken at the first slide, so it works right after the
/// object is activated.
/// </summary>
public class EdgeSlider : MonoBehaviour
{
	const float SLIDE_TIME = 0.25f;

	public Vector2 hiddenOffset;

	private bool isInitialized;
	private Vector3 shownPosition;

	public void slide(bool show)
	{
		if (!isInitialized)
		{
			shownPosition = transform.localPosition;
			isInitialized = true;
		}
		Vector3 toPosition = show ? shownPosition : shownPosition + new Vector3(hiddenOffset.x, hiddenOffset.y, 0);
		iTween.Stop(gameObject, "move");
		iTween.MoveTo(gameObject, iTween.Hash("x", toPosition.x, "y", toPosition.y, "time", SLIDE_TIME, "islocal", true));
	}
}
