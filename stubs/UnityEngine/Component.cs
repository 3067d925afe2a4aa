// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour, Coroutine, YieldInstruction,
// WaitForSeconds): components and coroutines driven by EngineLoop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, started, enabledState;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				isEnabled = value;
				if (awoken && go.activeInHierarchy)
				{
					EngineLoop.SetEnabledState(this, value);
				}
			}
		}

		public bool isActiveAndEnabled => isEnabled && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		// Found once per component: its Update as a delegate, and whether the player loop needs it (Start or Update).
		[NonSerialized] internal readonly Action update;
		[NonSerialized] internal readonly bool inLoop;

		public MonoBehaviour()
		{
			MethodInfo m = EngineLoop.FindMethod(GetType(), "Update", 0);
			update = m == null ? null : (Action)m.CreateDelegate(typeof(Action), this);
			inLoop = m != null || EngineLoop.FindMethod(GetType(), "Start", 0) != null;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			EngineLoop.routines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Runs until its first yield when started; EngineLoop resumes it a frame later (null), once the game time
	// has passed (WaitForSeconds), or as soon as the coroutine it waits for has finished (Coroutine, IEnumerator).
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		internal bool done;
		object wait;
		int frame;
		double until;
		Coroutine waiter;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool ready => frame < Time.frameCount && (wait is Coroutine c ? c.done : Time.now >= until);

		internal void Step()
		{
			if (done)
			{
				return;
			}
			if (owner.destroyed || !owner.go.activeInHierarchy)
			{
				done = true;
				return;
			}
			bool more = false;
			EngineLoop.Call(() => more = routine.MoveNext());
			if (!more)
			{
				done = true;
				if (waiter != null && waiter.wait == this)
				{
					waiter.Step();
				}
				return;
			}
			wait = routine.Current;
			frame = Time.frameCount;
			until = wait is WaitForSeconds w ? Time.now + w.seconds : 0;
			if (wait is IEnumerator nested)
			{
				wait = owner.StartCoroutine(nested);
			}
			if (wait is Coroutine c)
			{
				c.waiter = this;
			}
		}
	}
}
