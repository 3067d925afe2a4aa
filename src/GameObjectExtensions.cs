using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// Sets the layer of the object and of everything under it, inactive children included.
	/// </summary>
	public static void setLayerRecursively(this GameObject go, int layer)
	{
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}
}
