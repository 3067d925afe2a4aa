// Stand-in for the Unity engine (UnityEngine.Object.Instantiate): copies a GameObject hierarchy with all its
// components, or any other engine object. Fields of game types are copied as Unity serializes them (public or
// [SerializeField], not [NonSerialized] or readonly; serializable types only); fields of the engine's own types
// are all copied except [NonSerialized] ones. References to objects inside the copied hierarchy are remapped to
// the copy; arrays, lists and [Serializable] classes are copied deeply; UnityEvents keep only persistent calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Clone first pairs each source object with its copy. CopyTree rebuilds the GameObject tree
	/// with blank components of the same types, and only then are component fields filled, so a
	/// reference to any copied object is remapped whichever was made first. Fields chooses and
	/// caches the fields for each type, and CopyValue remaps, rebuilds or keeps each value. Awake
	/// and OnEnable run only after all fields are set.
	/// </summary>
	static class Cloner
	{
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static T Clone<T>(T original, Transform parent) where T : Object
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			GameObject root = CopyTree(source, parent, map);
			map.Keys.OfType<Component>().ToList().ForEach(c => CopyFields(c, map[c], map));
			root.name += "(Clone)";
			if (parent == null)
			{
				root.transform.localPosition = source.transform.position;
				root.transform.localRotation = source.transform.rotation;
			}
			EngineLoop.Changed();
			if (root.activeInHierarchy)
			{
				EngineLoop.Activate(root);
			}
			return (T)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(source.name, source.transform.GetType(), parent);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.active = source.active;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components.Skip(1))
			{
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyTree(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		static void CopyFields(object source, object copy, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
			{
				object value = f.GetValue(source);
				// Other runtime objects (dictionaries and the like) are state, not serialized data: the copy keeps its own.
				if (value == null || value is string || value is IList || value.GetType().IsValueType || value.GetType().Assembly != typeof(object).Assembly)
				{
					f.SetValue(copy, CopyValue(value, map));
				}
			}
		}

		static FieldInfo[] Fields(Type type)
		{
			if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType) && (t.Assembly == engine ||
							(f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType))));
				}
				fieldCache[type] = fields = list.ToArray();
			}
			return fields;
		}

		/// <summary>
		/// An int[][] or a List&lt;List&lt;int&gt;&gt; counts as serializable and is copied here,
		/// while Unity's serializer skips nested containers like these.
		/// </summary>
		static bool Serializable(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t) ||
				t.Assembly != typeof(object).Assembly && !t.IsInterface && !t.IsAbstract && (t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false));
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				case null:
				case string _:
					return value;
				case Object o:
					return map.TryGetValue(o, out object mapped) ? mapped : o;
				case UnityEventBase e:
					return e.CopyPersistent(o => (Object)CopyValue(o, map));
				case Array a:
					Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
					{
						array.SetValue(CopyValue(a.GetValue(i), map), i);
					}
					return array;
			}
			Type type = value.GetType();
			if (type.IsValueType)
			{
				return value;
			}
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (type.Assembly == typeof(object).Assembly)
			{
				return value;
			}
			object plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, plain, map);
			return plain;
		}
	}
}
