// Stand-in for the Unity engine (UnityEngine), not the engine itself: Object.Instantiate's deep copy of a hierarchy and of the fields Unity serializes.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldStays)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject ?? (original as Component)?.m_GameObject;
			if (go != null) {
				var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				CloneHierarchy(go, parent, worldStays, map);
				return (Object)map[original];
			}
			Object copy;
			if (original is Material mat) copy = new Material(mat);
			else {
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, null, true, 0);
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldStays, Dictionary<object, object> map)
		{
			GameObject clone;
			Engine.s_Suspend++;
			try {
				clone = Build(src, map);
				clone.m_Name = src.m_Name + "(Clone)";
				foreach (var kv in new List<KeyValuePair<object, object>>(map))
					if (kv.Key is Component c) CopyFields(c, kv.Value, map, false, 0);
				var t = clone.transform;
				var st = src.transform;
				if (st.m_Parent != null && (parent == null || worldStays)) {
					t.rotation = st.rotation;
					t.position = st.position;
					t.localScale = st.lossyScale;
				}
				if (parent != null) t.SetParent(parent, worldStays);
			} finally {
				Engine.s_Suspend--;
			}
			Engine.RefreshSubtree(clone);
			return clone;
		}

		static GameObject Build(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.m_Name);
			g.layer = src.layer;
			g.tag = src.tag;
			g.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = g;
			var st = src.transform;
			var t = st is RectTransform ? g.transform.ReplaceWithRect() : g.transform;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			map[st] = t;
			for (int i = 1; i < src.m_Components.Count; i++) {
				var c = src.m_Components[i];
				if (!c.m_Destroyed) map[c] = Engine.Attach(g, c.GetType());
			}
			foreach (var ch in st.m_Children) {
				var cg = Build(ch.m_GameObject, map);
				cg.transform.SetParent(t, false);
			}
			return g;
		}

		// Unity's rule: public or [SerializeField] instance fields, not readonly, not [NonSerialized].
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] r;
			if (s_Fields.TryGetValue(type, out r)) return r;
			var l = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
						&& IsSerializable(f.FieldType))
						l.Add(f);
			return s_Fields[type] = l.ToArray();
		}
		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t == typeof(object) || t.IsInterface || t.IsPointer) return false;
			// Jagged arrays pass this check because the element is tested recursively, and
			// List<List<T>> passes the same way; Unity serializes neither, so there a clone gets
			// no copy of such fields.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			// Every struct passes, even one without [Serializable] and even System types such as
			// decimal or DateTime. Unity copies only its own value types and [Serializable]
			// structs, leaving other struct fields at their default in the clone.
			if (t.IsValueType) return true;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return IsSerializableClass(t);
		}
		static bool IsSerializableClass(Type t)
		{
			if (t.IsAbstract) return false;
			if (t.IsSerializable || t.Namespace == "UnityEngine.Events") return true;
			for (var b = t; b != null; b = b.BaseType)
				if (b.FullName == "UnityEngine.Events.UnityEventBase") return true;
			return false;
		}

		// all: every field below Object (used for plain assets such as textures).
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all, int depth)
		{
			if (all) {
				for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly) f.SetValue(dst, f.GetValue(src));
				return;
			}
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			// A null field of a [Serializable] class stays null in the clone here; Unity's
			// serializer instead gives the clone a new default instance of that class.
			if (v == null) return null;
			if (v is Object o) {
				object m;
				return map != null && map.TryGetValue(o, out m) ? m : o;
			}
			var t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (depth > 10) return null;
			if (v is Array a) {
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (!IsSerializableClass(t)) return null;
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map, false, depth + 1);
			return copy;
		}
	}
}
