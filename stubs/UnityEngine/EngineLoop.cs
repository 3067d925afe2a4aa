// Stand-in for the Unity engine (UnityEngine.EngineLoop, stand-in only): the player loop. It runs frames, the
// life-cycle messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, found by reflection, private or public),
// coroutines, Destroy at the end of the frame, application messages and pointer events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// RunFrame calls Start on behaviours not yet started, then Update, then steps ready
	/// coroutines, then empties the destroy queue in batches because OnDestroy may queue more, and
	/// finally advances time. Hierarchy changes bump a version number, which tells Behaviours when
	/// to rebuild its cached list. Activation, deactivation and destruction all go through
	/// SetEnabledState and Send, and each call into game code goes through Call.
	/// </summary>
	public static class EngineLoop
	{
		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<GameObject> all = new List<GameObject>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int version, behavioursVersion = -1;

		public static IEnumerable<GameObject> allGameObjects => all.Where(g => !g.destroyed).ToList();

		public static void Reset()
		{
			foreach (GameObject go in all)
			{
				go.destroyed = true;
				go.components.ForEach(c => c.destroyed = true);
			}
			all.Clear();
			roots.Clear();
			routines.Clear();
			destroyQueue.Clear();
			Changed();
			Resources.Clear();
			PlayerPrefs.Reset();
			Input.Reset();
			Application.Reset();
			Time.now = 0;
			Time.frameCount = 0;
		}

		/// <summary>
		/// Only Start and Update run in the frame, while Unity's player loop also sends FixedUpdate
		/// and LateUpdate, which no component receives here.
		/// </summary>
		public static void RunFrame()
		{
			foreach (MonoBehaviour m in Behaviours())
			{
				if (!m.started && m.isActiveAndEnabled && !m.destroyed)
				{
					m.started = true;
					Send(m, "Start");
				}
			}
			foreach (MonoBehaviour m in Behaviours())
			{
				if (m.update != null && m.started && m.isActiveAndEnabled && !m.destroyed)
				{
					Call(m.update);
				}
			}
			foreach (Coroutine c in routines.ToArray())
			{
				if (!c.done && c.ready)
				{
					c.Step();
				}
			}
			routines.RemoveAll(c => c.done);
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch)
				{
					DestroyNow(o);
				}
				all.RemoveAll(g => g.destroyed);
				Changed();
			}
			Time.now += Time.deltaTime;
			Time.frameCount++;
		}

		public static void RunFor(float seconds)
		{
			double end = Time.now + seconds - 1e-6;
			while (Time.now < end)
			{
				RunFrame();
			}
		}

		public static void SendApplicationMessage(string methodName, params object[] args)
		{
			foreach (MonoBehaviour m in ActiveObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray())
			{
				MethodInfo method = FindMethod(m.GetType(), methodName, args.Length);
				if (method != null)
				{
					Call(() => Invoke(method, m, args));
				}
			}
		}

		/// <summary>
		/// Only the target's own components get the event, and on Click an interactable Button's
		/// onClick fires directly. Unity's event system instead sends the event to the nearest
		/// object up the parent chain that handles it.
		/// </summary>
		public static void SendPointer(GameObject target, PointerEventType type, Vector3 worldPosition)
		{
			PointerEventData data = new PointerEventData { pointerCurrentRaycast = new RaycastResult { worldPosition = worldPosition } };
			foreach (Component c in target.components.ToArray())
			{
				if (c is Behaviour b && !b.isActiveAndEnabled)
				{
					continue;
				}
				Call(() => Dispatch(c, type, data));
				if (type == PointerEventType.Click && c is Button button && button.interactable)
				{
					Call(button.onClick.Invoke);
				}
			}
		}

		static void Dispatch(Component c, PointerEventType type, PointerEventData data)
		{
			switch (type)
			{
				case PointerEventType.Enter: (c as IPointerEnterHandler)?.OnPointerEnter(data); break;
				case PointerEventType.Exit: (c as IPointerExitHandler)?.OnPointerExit(data); break;
				case PointerEventType.Down: (c as IPointerDownHandler)?.OnPointerDown(data); break;
				case PointerEventType.Up: (c as IPointerUpHandler)?.OnPointerUp(data); break;
				case PointerEventType.Click: (c as IPointerClickHandler)?.OnPointerClick(data); break;
				case PointerEventType.Drag: (c as IDragHandler)?.OnDrag(data); break;
				case PointerEventType.BeginDrag: (c as IBeginDragHandler)?.OnBeginDrag(data); break;
				case PointerEventType.EndDrag: (c as IEndDragHandler)?.OnEndDrag(data); break;
			}
		}

		internal static void Register(GameObject go)
		{
			all.Add(go);
			Changed();
		}

		internal static void Changed() => version++;

		// Active objects depth-first: roots in creation order, children by sibling index.
		internal static List<GameObject> ActiveObjects()
		{
			List<GameObject> list = new List<GameObject>();
			AddActive(roots, list);
			return list;
		}

		static void AddActive(List<Transform> level, List<GameObject> list)
		{
			foreach (Transform t in level)
			{
				if (t.gameObject.active)
				{
					list.Add(t.gameObject);
					AddActive(t.children, list);
				}
			}
		}

		// The MonoBehaviours with Start or Update on active objects, in hierarchy order (rebuilt after changes).
		static MonoBehaviour[] Behaviours()
		{
			if (behavioursVersion != version)
			{
				behaviours.Clear();
				AddBehaviours(roots);
				behavioursVersion = version;
			}
			return behaviours.ToArray();
		}

		static void AddBehaviours(List<Transform> level)
		{
			foreach (Transform t in level)
			{
				if (t.gameObject.active && t.loopCount > 0)
				{
					foreach (Component c in t.gameObject.components)
					{
						if (c is MonoBehaviour m && m.inLoop)
						{
							behaviours.Add(m);
						}
					}
					AddBehaviours(t.children);
				}
			}
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			Changed();
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
			{
				Activate(go);
			}
			else if (wasActive && !now)
			{
				Deactivate(go);
			}
		}

		// Awake (once) and OnEnable for each component, parents before children.
		internal static void Activate(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				Wake(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.active)
				{
					Activate(child.gameObject);
				}
			}
		}

		internal static void Wake(Component c)
		{
			if (c.destroyed || !c.go.activeInHierarchy)
			{
				return;
			}
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && c.go.activeInHierarchy)
			{
				SetEnabledState(b, true);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Disable(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.active)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		internal static void SetEnabledState(Behaviour b, bool on)
		{
			if (b.enabledState != on && !b.destroyed)
			{
				b.enabledState = on;
				Send(b, on ? "OnEnable" : "OnDisable");
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner) => routines.ForEach(c => c.done |= c.owner == owner);

		internal static void Destroy(Object obj)
		{
			if (obj is object)
			{
				destroyQueue.Add(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				go.transform.siblings.Remove(go.transform);
				Transform.AddLoopCount(go.transform.parentT, -go.transform.loopCount);
				DestroyTree(go);
			}
			else if (obj is Component c)
			{
				if (!(c is Transform))
				{
					Kill(c);
					c.go.components.Remove(c);
					Transform.AddLoopCount(c.transform, c is MonoBehaviour m && m.inLoop ? -1 : 0);
				}
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Kill(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			go.destroyed = true;
		}

		// OnDisable and the end of the component's coroutines, on deactivation and destruction alike.
		static void Disable(Component c)
		{
			if (c is Behaviour b)
			{
				SetEnabledState(b, false);
			}
			if (c is MonoBehaviour m)
			{
				StopCoroutines(m);
			}
		}

		static void Kill(Component c)
		{
			Disable(c);
			if (c.awoken)
			{
				Send(c, "OnDestroy");
			}
			c.destroyed = true;
		}

		// A Unity message: a parameterless method of a MonoBehaviour (an IEnumerator result runs as a coroutine).
		static void Send(Component c, string message)
		{
			MethodInfo method = c is MonoBehaviour ? FindMethod(c.GetType(), message, 0) : null;
			if (method != null)
			{
				Call(() =>
				{
					if (Invoke(method, c, null) is IEnumerator routine)
					{
						((MonoBehaviour)c).StartCoroutine(routine);
					}
				});
			}
		}

		// The most derived instance method of that name and parameter count, public or private.
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			if (!methods.TryGetValue((type, name, parameterCount), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
				}
				methods[(type, name, parameterCount)] = method;
			}
			return method;
		}

		// Invokes by reflection, throwing the method's own exception.
		internal static object Invoke(MethodInfo method, object target, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// Runs game code; an exception is reported through Debug.LogException and the frame goes on, as in Unity.
		internal static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
