// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): the hierarchy with local and world
// position, rotation and scale; RectTransform's layout values are plain data.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		Vector3 pos;
		Quaternion rot = Quaternion.identity;
		Vector3 scale = Vector3.one;

		public Vector3 localPosition { get => pos; set => pos = value; }
		public Quaternion localRotation { get => rot; set => rot = value; }
		public Vector3 localScale { get => scale; set => scale = value; }
		public Vector3 localEulerAngles { get => rot.eulerAngles; set => rot = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parentT == null ? pos : parentT.TransformPoint(pos);
			set => pos = parentT == null ? value : parentT.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentT == null ? rot : parentT.rotation * rot;
			set => rot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		/// <summary>
		/// This multiplies the scales axis by axis and ignores rotations. Unity derives lossyScale
		/// from the world matrix, so rotated parents can give other values there.
		/// </summary>
		public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);

		public Vector3 TransformPoint(Vector3 p)
		{
			p = pos + rot * Vector3.Scale(scale, p);
			return parentT == null ? p : parentT.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			p = Quaternion.Inverse(rot) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - pos);
			return new Vector3(Divide(p.x, scale.x), Divide(p.y, scale.y), Divide(p.z, scale.z));
		}

		static float Divide(float a, float b) => b == 0f ? 0f : a / b;

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.Self ? rotation * translation : translation;

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self)
			{
				rot = rot * Quaternion.Euler(eulers);
			}
			else
			{
				rotation = Quaternion.Euler(eulers) * rotation;
			}
		}

		public Transform parent
		{
			get => parentT;
			set => SetParent(value);
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == parentT)
			{
				return;
			}
			for (Transform t = p; t != null; t = t.parentT)
			{
				if (t == this)
				{
					return;
				}
			}
			Vector3 worldPos = position, worldScale = lossyScale;
			Quaternion worldRot = rotation;
			bool was = go.activeInHierarchy;
			siblings.Remove(this);
			AddLoopCount(parentT, -loopCount);
			parentT = p;
			siblings.Add(this);
			AddLoopCount(p, loopCount);
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 s = p == null ? Vector3.one : p.lossyScale;
				scale = new Vector3(Divide(worldScale.x, s.x), Divide(worldScale.y, s.y), Divide(worldScale.z, s.z));
			}
			EngineLoop.ActiveChanged(go, was);
		}

		// How many MonoBehaviours with Start or Update this subtree holds (EngineLoop skips subtrees without).
		[NonSerialized] internal int loopCount;

		internal static void AddLoopCount(Transform t, int n)
		{
			for (; t != null; t = t.parentT)
			{
				t.loopCount += n;
			}
		}

		internal List<Transform> siblings => parentT?.children ?? EngineLoop.roots;

		public int GetSiblingIndex() => siblings.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			siblings.Remove(this);
			siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
			EngineLoop.Changed();
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		/// <summary>
		/// This iterates a copy of the children taken when the loop starts, so reparenting during
		/// the loop does not change the pass. Unity walks the live child list by index.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		// Takes the place of the plain Transform that AddComponent(typeof(RectTransform)) replaces.
		internal void Replace(Transform old)
		{
			GameObject g = old.gameObject;
			go = g;
			g.components[0] = this;
			parentT = old.parentT;
			siblings[siblings.IndexOf(old)] = this;
			children.AddRange(old.children);
			children.ForEach(c => c.parentT = this);
			loopCount = old.loopCount;
			pos = old.pos;
			rot = old.rot;
			scale = old.scale;
			old.destroyed = true;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		// The anchored position is taken to be the local position's x and y.
		public Vector2 anchoredPosition
		{
			// In Unity the anchored position is measured from the anchor reference point. It
			// equals the local position only when the anchors sit at the parent's pivot.
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}


		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
	}
}
