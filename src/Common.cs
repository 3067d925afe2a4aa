using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for numbers, transforms, UI and dialog arguments.
/// </summary>
public static class Common
{
	/// <summary>
	/// Both ends included: random(0, 99) is a percent roll.
	/// </summary>
	public static int random(int min, int max)
	{
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// <summary>
	/// Halves round up.
	/// </summary>
	public static int roundToInt(float value)
	{
		return Mathf.FloorToInt(value + 0.5f);
	}

	public static float distance(float ax, float ay, float bx, float by)
	{
		return Mathf.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
	}

	/// <summary>
	/// In the x-y plane; z is only the sprite depth.
	/// </summary>
	public static float distance(Vector3 a, Vector3 b)
	{
		return distance(a.x, a.y, b.x, b.y);
	}

	/// <summary>
	/// Degrees in -180..180 from a to b, counter-clockwise from +x with y up.
	/// </summary>
	public static float angleFromPoint(float ax, float ay, float bx, float by)
	{
		return Mathf.Atan2(by - ay, bx - ax) * Mathf.Rad2Deg;
	}

	public static float angleFromPoint(Vector3 a, Vector3 b)
	{
		return angleFromPoint(a.x, a.y, b.x, b.y);
	}

	/// <summary>
	/// Swings between min and max with Time.time; speed is in radians per second.
	/// </summary>
	public static float pulsateBetween(float min, float max, float speed, float offset = 0)
	{
		return min + (max - min) * (0.5f + 0.5f * Mathf.Sin(Time.time * speed + offset));
	}

	static Vector3 getPosition(Transform t, Space space)
	{
		return space == Space.World ? t.position : t.localPosition;
	}

	static void setPosition(Transform t, Vector3 position, Space space)
	{
		if (space == Space.World)
		{
			t.position = position;
		}
		else
		{
			t.localPosition = position;
		}
	}

	static Vector3 getEulerAngles(Transform t, Space space)
	{
		return space == Space.World ? t.eulerAngles : t.localEulerAngles;
	}

	static void setEulerAngles(Transform t, Vector3 angles, Space space)
	{
		if (space == Space.World)
		{
			t.eulerAngles = angles;
		}
		else
		{
			t.localEulerAngles = angles;
		}
	}

	public static void setX(Transform t, float x, Space space)
	{
		Vector3 position = getPosition(t, space);
		position.x = x;
		setPosition(t, position, space);
	}

	public static void setZ(Transform t, float z, Space space = Space.Self)
	{
		Vector3 position = getPosition(t, space);
		position.z = z;
		setPosition(t, position, space);
	}

	/// <summary>
	/// Sets x and y and keeps z.
	/// </summary>
	public static void set2DPos(Transform t, Vector2 pos, Space space)
	{
		setPosition(t, new Vector3(pos.x, pos.y, getPosition(t, space).z), space);
	}

	public static void setZRotation(Transform t, float degrees, Space space = Space.Self)
	{
		Vector3 angles = getEulerAngles(t, space);
		angles.z = degrees;
		setEulerAngles(t, angles, space);
	}

	public static void setYRotation(Transform t, float degrees, Space space)
	{
		Vector3 angles = getEulerAngles(t, space);
		angles.y = degrees;
		setEulerAngles(t, angles, space);
	}

	/// <summary>
	/// Sets the local x and y scale to s.
	/// </summary>
	public static void set2DScale(Transform t, float s)
	{
		t.localScale = new Vector3(s, s, t.localScale.z);
	}

	public static Vector3 getWorldScale(Transform t)
	{
		return t.lossyScale;
	}

	public static void setWorldScale(Transform t, Vector3 scale)
	{
		Vector3 parentScale = t.parent != null ? t.parent.lossyScale : Vector3.one;
		t.localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
	}

	public static void setWidth(RectTransform rt, float width)
	{
		rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
	}

	/// <summary>
	/// A square of that size.
	/// </summary>
	public static void set2DSize(RectTransform rt, float size)
	{
		rt.sizeDelta = new Vector2(size, size);
	}

	/// <summary>
	/// Moves the pivot and shifts the rect so it stays where it was on screen.
	/// </summary>
	public static void SetPivot(RectTransform rt, Vector2 pivot)
	{
		float shiftX = (pivot.x - rt.pivot.x) * rt.sizeDelta.x * rt.localScale.x;
		float shiftY = (pivot.y - rt.pivot.y) * rt.sizeDelta.y * rt.localScale.y;
		rt.pivot = pivot;
		rt.localPosition = rt.localPosition + new Vector3(shiftX, shiftY, 0);
	}

	/// <summary>
	/// Insets a stretched rect from its anchors' edges.
	/// </summary>
	public static void setOffsets(RectTransform rt, float top, float bottom, float left, float right)
	{
		rt.offsetMin = new Vector2(left, bottom);
		rt.offsetMax = new Vector2(-right, -top);
	}

	public static void setAlpha(Graphic graphic, float alpha)
	{
		graphic.color = setAlpha(graphic.color, alpha);
	}

	public static void setAlpha(SpriteRenderer sprite, float alpha)
	{
		sprite.color = setAlpha(sprite.color, alpha);
	}

	public static Color setAlpha(Color color, float alpha)
	{
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// "RRGGBB", with or without a leading '#'.
	/// </summary>
	public static Color colorFromHex(string hex)
	{
		int rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
		return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
	}

	/// <summary>
	/// A screen point as a local position in the canvas, whose pivot is its centre.
	/// </summary>
	public static Vector3 uiPositionOfScreen(Vector2 screenPos, Camera uiCamera, RectTransform canvas)
	{
		return new Vector3((screenPos.x / Screen.width - 0.5f) * canvas.sizeDelta.x, (screenPos.y / Screen.height - 0.5f) * canvas.sizeDelta.y, 0);
	}

	/// <summary>
	/// t's position in parent's local space.
	/// </summary>
	public static Vector3 localPositionToParent(Transform t, Transform parent)
	{
		return parent.InverseTransformPoint(t.position);
	}

	/// <summary>
	/// The value under key if it has type T, else the default.
	/// </summary>
	public static T getValueWithDefault<T>(Dictionary<string, object> dict, string key, T defaultValue)
	{
		object value;
		if (dict.TryGetValue(key, out value) && value is T)
		{
			return (T)value;
		}
		return defaultValue;
	}

	/// <summary>
	/// Unix time of the device clock in seconds.
	/// </summary>
	public static int getClientTimestamp()
	{
		return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public static T parseEnum<T>(string text, T defaultValue, bool ignoreCase) where T : struct
	{
		T result;
		return Enum.TryParse(text, ignoreCase, out result) ? result : defaultValue;
	}

	/// <summary>
	/// Logs an error when the condition is false and returns the condition.
	/// </summary>
	public static bool assert(bool condition, string message)
	{
		if (!condition)
		{
			Debug.LogError("Assert failed: " + message);
		}
		return condition;
	}

	public static T instantiateWithComponent<T>(GameObject prefab, Transform parent) where T : Component
	{
		GameObject copy = UnityEngine.Object.Instantiate(prefab, parent);
		return copy.GetComponent<T>();
	}

	/// <summary>
	/// Copies the (inactive) template under its own parent, activates the copy and adds it to list.
	/// </summary>
	public static T createItemForLayout<T>(T template, List<T> list) where T : Component
	{
		GameObject copy = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent);
		copy.SetActive(true);
		T item = copy.GetComponent<T>();
		list.Add(item);
		return item;
	}

	public static void AddRange<T>(HashSet<T> set, IEnumerable<T> items)
	{
		set.UnionWith(items);
	}
}
