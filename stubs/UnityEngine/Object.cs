// Stand-in for the Unity engine (UnityEngine), not the engine itself: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and the script attributes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model: identity where a destroyed object compares equal to null,
	/// GameObjects holding their Transform first and then other components, component lookups over
	/// the hierarchy, and the script attributes, with creation, destruction and lifecycle routed
	/// through Engine.
	/// </summary>
	public class Object
	{
		static int s_NextId;
		readonly int m_InstanceID = ++s_NextId;
		internal string m_Name = "";
		internal bool m_Destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string n) { m_Name = n; }
		public int GetInstanceID() { return m_InstanceID; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && IsNull(this)); }
		public override int GetHashCode() { return m_InstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) { return Cloner.Instantiate(original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		// Destroyed at the end of the current frame.
		public static void Destroy(Object obj) { Engine.DestroyLater(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		public int layer;
		/// <summary>
		/// Any string is accepted here, unlike Unity, which throws when a tag not defined in the
		/// project is assigned.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			m_Name = name;
			m_IsAsset = Engine.s_CreatingAsset;
			bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
			var t = rect ? new RectTransform() : new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			Engine.RegisterObject(this);
			if (components != null)
				foreach (var c in components)
					if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)m_Components[0]; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.RefreshSubtree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWithRect();
				return transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && !rc.m_Type0.IsInterface && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			return Engine.Attach(this, type);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (var c in m_Components)
				if (c is T t && !c.m_Destroyed) l.Add(t);
			return l.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			var l = new List<Component>();
			Collect(transform, type, includeInactive, l, true);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<Component>();
			Collect(transform, typeof(T), includeInactive, l, false);
			var r = new T[l.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)(object)l[i];
			return r;
		}
		// Depth first; without inactive, the first object must be active in the hierarchy, the rest active.
		static bool Collect(Transform t, Type type, bool inactive, List<Component> l, bool firstOnly, bool top = true)
		{
			var go = t.m_GameObject;
			if (!inactive && !(top ? go.activeInHierarchy : go.m_ActiveSelf)) return false;
			foreach (var c in go.m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed) {
					l.Add(c);
					if (firstOnly) return true;
				}
			foreach (var ch in t.m_Children.ToArray())
				if (Collect(ch, type, inactive, l, firstOnly, false) && firstOnly) return true;
			return false;
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			for (var t = transform; t != null; t = t.m_Parent) {
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				var c = t.m_GameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var l = new List<T>();
			for (var t = transform; t != null; t = t.m_Parent) {
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				foreach (var c in t.m_GameObject.m_Components)
					if (c is T x && !c.m_Destroyed) l.Add(x);
			}
			return l.ToArray();
		}

		// Active objects only; "A/B" is a path of names ("/A/B" starts at a root).
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name[0] == '/';
			var parts = name.Trim('/').Split('/');
			foreach (var root in Engine.Roots()) {
				var r = FindIn(root.transform, parts, rooted);
				if (r != null) return r;
			}
			return null;
		}
		static GameObject FindIn(Transform t, string[] parts, bool rooted)
		{
			if (!t.m_GameObject.m_ActiveSelf) return null;
			if (t.m_GameObject.m_Name == parts[0]) {
				var cur = t;
				for (int i = 1; i < parts.Length && cur != null; i++) {
					Transform next = null;
					foreach (var ch in cur.m_Children)
						if (ch.m_GameObject.m_ActiveSelf && ch.m_GameObject.m_Name == parts[i]) { next = ch; break; }
					cur = next;
				}
				if (cur != null) return cur.m_GameObject;
			}
			if (rooted) return null;
			foreach (var ch in t.m_Children) {
				var r = FindIn(ch, parts, false);
				if (r != null) return r;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.m_Name : m_Name; }
		internal override void SetName(string n) { if (m_GameObject != null) m_GameObject.m_Name = n; else m_Name = n; }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive) { return m_GameObject.GetComponentInParent<T>(includeInactive); }
		public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(false); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		internal bool m_Awoken, m_Live, m_Started;
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled != value) { m_Enabled = value; Engine.UpdateState(this); } }
		}
		public bool isActiveAndEnabled { get { return m_Live; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { componentMenu = menuName; }
		public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; }
		public readonly string componentMenu;
		public readonly int componentOrder;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
}
