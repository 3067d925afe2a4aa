/*
 * Pulses the alpha of an Image, or else a SpriteRenderer, between min and max every frame. Awake
 * picks the target and disables the component when neither exists, so Update never runs without
 * something to change.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulsateAlpha : MonoBehaviour
{
	public float min = 0.5f;
	public float max = 1;
	public float speed = 5;
	public float offset = 0;
	private Image image;
	private SpriteRenderer sprite;

	float currentAlpha {
		get {
			if (image != null) {
				return image.color.a;
			}
			if (sprite != null) {
				return sprite.color.a;
			}
			return 0;
		}
	}

	private void Awake ()
	{
		image = GetComponent<Image>();
		// When both are present the Image wins, because the SpriteRenderer is only looked up if
		// there is no Image.
		if (image == null) {
			sprite = GetComponent<SpriteRenderer>();
		}

		if (image == null && sprite == null) {
			Debug.LogWarning("No Image or SpriteRenderer found for PulsateAlpha component.", gameObject);
			this.enabled = false;
		}
	
	}

	private void Update ()
	{
		updateAlpha (Common.pulsateBetween (min, max, speed, offset));
	}

	private void updateAlpha (float alpha)
	{
		if (image != null) {
			Common.setAlpha (image, alpha);
		}
		else if (sprite != null) {
			Common.setAlpha (sprite, alpha);
		}
	}
}
