using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Forwards presses and releases on this object to the game as terrain touches at the raycast's
/// world position.
/// </summary>
public class WorldCollider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public void OnPointerDown(PointerEventData eventData) {
		InGame.instance.touchTerrain(eventData.pointerCurrentRaycast.worldPosition);
	}

	public void OnPointerUp(PointerEventData eventData) {
		InGame.instance.releaseTerrain(eventData.pointerCurrentRaycast.worldPosition);
	}
}
