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
		transform.localScale = Vector3.zero;
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", ANIM_TIME));
	}

	/// <summary>
	/// Drops from above onto where Tile.attachGameObject put it (local position zero).
	/// </summary>
	public void flyToGround()
	{
		transform.localPosition = new Vector3(0, FLY_HEIGHT, 0);
		iTween.MoveTo(gameObject, iTween.Hash("y", 0f, "time", ANIM_TIME, "islocal", true));
	}

	void OnDestroy()
	{
		if (fireLight != null)
		{
			Destroy(fireLight.gameObject);
		}
	}
}
