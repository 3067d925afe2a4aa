// Stand-in for the Unity engine (UnityEngine.EventSystems): pointer event data, the pointer handler interfaces
// and EventTrigger; EngineLoop.SendPointer dispatches them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	// Stand-in only: the pointer events that EngineLoop.SendPointer sends.
	public enum PointerEventType { Enter, Exit, Down, Up, Click, Drag, BeginDrag, EndDrag }

	public class BaseEventData { }

	public struct RaycastResult
	{
		public Vector3 worldPosition;
	}

	/// <summary>
	/// Only these two fields exist, and the class has a parameterless constructor. Unity builds
	/// PointerEventData from an EventSystem and also gives it the button, press position, delta and
	/// the objects under the pointer.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public RaycastResult pointerCurrentRaycast;
	}

	public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

	/// <summary>
	/// The numbers match Unity's. Unity also has Drop, Scroll, Select, Submit, Cancel and other
	/// members in the gaps.
	/// </summary>
	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, BeginDrag = 13, EndDrag = 14 }

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in triggers.ToArray())
			{
				if (entry.eventID == id)
				{
					entry.callback?.Invoke(eventData);
				}
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
		public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
		public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
		public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
		public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
		public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
		public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
		public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
	}
}
