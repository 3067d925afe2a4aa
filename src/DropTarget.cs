using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Marks an object that a dragged item can be dropped on. current is the drop target under the
/// pointer, or null; IngameUI.dropItem reads and clears it.
/// </summary>
public class DropTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public static GameObject current { get; set; }

	public void OnPointerEnter(PointerEventData eventData)
	{
		current = gameObject;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (current == gameObject)
		{
			current = null;
		}
	}
}
