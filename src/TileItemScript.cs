using UnityEngine;

/// <summary>
/// The world sprite of an item on a tile (the Resources prefabs "Prefabs/Tile Items/..." and
/// "Prefabs/Obstacle Tile Items/..."). A fire's light, if set, is moved to the lights layer over
/// its tile and goes with it.
/// </summary>
public class TileItemScript : MonoBehaviour
{
	const float ANIM_TIME = 0.3f;
	const float FLY_HEIGHT = 100f;

	public Transform fireLight;

	private Vector3 fromPosition;
	private Vector3 fromScale;
	private float elapsed = ANIM_TIME;

	public void init(Tile tile)
	{
		if (fireLight != null)
		{
			InGame.instance.positionLight(fireLight, tile);
		}
	}

	/// <summary>
	/// Called each frame while the item is the obstacle of a visible tile. The sprite needs no
	/// per-frame work beyond its own animation.
	/// </summary>
	public void update()
	{
	}

	/// <summary>
	/// Grows from nothing to full size.
	/// </summary>
	public void popup()
	{
		startAnimation(0, Vector3.zero);
	}

	/// <summary>
	/// Drops from above onto its place on the ground.
	/// </summary>
	public void flyToGround()
	{
		startAnimation(FLY_HEIGHT, Vector3.one);
	}

	/// <summary>
	/// Animates towards where Tile.attachGameObject put it: local position zero at scale one.
	/// </summary>
	private void startAnimation(float height, Vector3 startScale)
	{
		fromPosition = new Vector3(0, height, 0);
		fromScale = startScale;
		elapsed = 0;
		transform.localPosition = fromPosition;
		transform.localScale = fromScale;
	}

	void Update()
	{
		if (elapsed >= ANIM_TIME)
		{
			return;
		}
		elapsed += Time.deltaTime;
		float t = Mathf.Clamp01(elapsed / ANIM_TIME);
		transform.localPosition = Vector3.Lerp(fromPosition, Vector3.zero, t);
		transform.localScale = Vector3.Lerp(fromScale, Vector3.one, t);
	}

	void OnDestroy()
	{
		if (fireLight != null)
		{
			Destroy(fireLight.gameObject);
		}
	}
}
