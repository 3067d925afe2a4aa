// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, tags, lookup by name and
// SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components) : this(name, typeof(Transform), (Transform)null)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, Type transformType, Transform parent)
		{
			this.name = name;
			Transform t = (Transform)Activator.CreateInstance(transformType, true);
			Attach(t);
			t.parentT = parent;
			(parent?.children ?? EngineLoop.roots).Add(t);
			EngineLoop.Register(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is kept here. Unity rejects a tag that is not defined in the project's tag
		/// list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here. Unity only accepts layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (value != active)
			{
				bool was = activeInHierarchy;
				active = value;
				EngineLoop.ActiveChanged(this, was);
			}
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour m && m.inLoop)
			{
				Transform.AddLoopCount(transform, 1);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(transform))
				{
					((Transform)Activator.CreateInstance(type, true)).Replace(transform);
				}
				return transform;
			}
			if (type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro")
			{
				AddComponent(typeof(RectTransform));
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineLoop.Changed();
			if (activeInHierarchy)
			{
				EngineLoop.Wake(c);
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
			{
				Collect(found, includeInactive);
			}
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive)
		{
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform.children)
			{
				if (includeInactive || child.gameObject.active)
				{
					child.gameObject.Collect(found, includeInactive);
				}
			}
		}

		// A name with slashes is a path: "a/b" is a child b of an object a; a leading slash anchors it at a root.
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/');
			return EngineLoop.ActiveObjects().FirstOrDefault(go => PathEnds(go.transform, parts));
		}

		static bool PathEnds(Transform t, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, t = t?.parentT)
			{
				if (i == 0 && parts[0] == "" && parts.Length > 1)
				{
					return t == null;
				}
				if (t == null || t.name != parts[i])
				{
					return false;
				}
			}
			return true;
		}

		// Calls the method (public or private, with the value or without a parameter) on every MonoBehaviour.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (MonoBehaviour c in components.OfType<MonoBehaviour>().ToArray())
			{
				MethodInfo m = EngineLoop.FindMethod(c.GetType(), methodName, 1) ?? EngineLoop.FindMethod(c.GetType(), methodName, 0);
				if (m != null)
				{
					received = true;
					EngineLoop.Call(() => EngineLoop.Invoke(m, c, m.GetParameters().Length == 1 ? new[] { value } : null));
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
	}
}
