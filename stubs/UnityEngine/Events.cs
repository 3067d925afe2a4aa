// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent with runtime listeners and,
// in place of the calls that Unity's inspector serializes, persistent listeners (a target and a method name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		List<(Object target, string method, object[] args)> persistent = new List<(Object, string, object[])>();

		// Stand-in only: calls target's method (public or private) with args, or with the event's argument when
		// none are given and the method takes one. Instantiate keeps these calls, pointing into the copy.
		public void AddPersistentListener(Object target, string methodName, params object[] args) => persistent.Add((target, methodName, args));

		protected void InvokePersistent(object[] eventArgs)
		{
			foreach (var (target, method, args) in persistent.ToArray())
			{
				if (target == null)
				{
					continue;
				}
				object[] values = args.Length > 0 ? args : EngineLoop.FindMethod(target.GetType(), method, eventArgs.Length) != null ? eventArgs : args;
				MethodInfo m = EngineLoop.FindMethod(target.GetType(), method, values.Length);
				if (m == null)
				{
					Debug.LogError("UnityEvent: no method " + method + " with " + values.Length + " parameters on " + target);
					continue;
				}
				EngineLoop.Invoke(m, target, values);
			}
		}

		internal UnityEventBase CopyPersistent(Func<Object, Object> remap)
		{
			UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			copy.persistent = persistent.Select(p => (remap(p.target), p.method, p.args)).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		UnityAction calls;

		public void AddListener(UnityAction call) => calls += call;
		public void RemoveListener(UnityAction call) => calls -= call;
		public void RemoveAllListeners() => calls = null;

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			calls?.Invoke();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) => calls += call;
		public void RemoveListener(UnityAction<T0> call) => calls -= call;
		public void RemoveAllListeners() => calls = null;

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			calls?.Invoke(arg0);
		}
	}
}
