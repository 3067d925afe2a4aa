// Stand-in for the Unity engine (UnityEngine.Object, ScriptableObject, SendMessageOptions and the inspector
// attributes): engine objects that compare equal to null once destroyed.
using System;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		readonly int id = ++lastId;
		internal bool destroyed;

		public virtual string name { get; set; } = "";

		static bool Alive(Object o) => o is object && !o.destroyed;

		public static bool operator ==(Object a, Object b) => a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		public override bool Equals(object o) => o is Object other ? this == other : o is null && !Alive(this);
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => EngineLoop.Destroy(obj);

		public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent);
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// This only calls the parameterless constructor. Unity's CreateInstance has no new()
		/// constraint, and it also runs the object's Awake and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}
}
