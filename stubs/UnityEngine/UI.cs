// Stand-in for the Unity engine (UnityEngine.UI): UI components as data holders; Button, Toggle, Slider
// and InputField events invoke their listeners. Nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		float fill = 1f;

		public Sprite sprite { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }

		/// <summary>
		/// This does nothing here. Unity resizes the RectTransform to the sprite's native pixel
		/// size.
		/// </summary>
		public void SetNativeSize() { }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
				{
					return;
				}
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value
		{
			get { return current; }
			// Any float is stored here, with no clamping. Unity clamps the value to
			// minValue..maxValue (0 to 1 by default) and rounds it when wholeNumbers is set.
			set
			{
				if (current == value)
				{
					return;
				}
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }

		string current = "";

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public string text
		{
			get { return current; }
			set
			{
				value = value ?? "";
				if (current == value)
				{
					return;
				}
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}

	public class GridLayoutGroup : MonoBehaviour
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}
