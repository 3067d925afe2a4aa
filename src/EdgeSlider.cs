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
	private Vector3 fromPosition;
	private Vector3 toPosition;
	private float elapsed = SLIDE_TIME;

	public void slide(bool show)
	{
		if (!isInitialized)
		{
			shownPosition = transform.localPosition;
			isInitialized = true;
		}
		fromPosition = transform.localPosition;
		toPosition = show ? shownPosition : shownPosition + new Vector3(hiddenOffset.x, hiddenOffset.y, 0);
		elapsed = 0;
	}

	void Update()
	{
		if (elapsed >= SLIDE_TIME)
		{
			return;
		}
		elapsed += Time.deltaTime;
		transform.localPosition = Vector3.Lerp(fromPosition, toPosition, Mathf.Clamp01(elapsed / SLIDE_TIME));
	}
}
