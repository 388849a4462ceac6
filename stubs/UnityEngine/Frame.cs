// Stand-in for the Unity engine (UnityEngine), not the engine itself: the frame loop that the host and tests drive (Frame) and the scene bookkeeping and life cycle behind it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Host-facing: runs the engine's frames.
	public static class Frame
	{
		// Exceptions thrown by script messages (Unity logs them and goes on); cleared by Reset.
		public static readonly List<Exception> exceptions = new List<Exception>();
		// Extra statics to clear on Reset.
		public static event Action onReset;

		public static void Step(float dt = 1f / 30f)
		{
			Time.Advance(dt);
			Engine.StartPending();
			Engine.SendAll("Update");
			Engine.RunInvokes();
			// Trigger messages fire here, after Update and Invoke; in Unity the physics step and
			// its trigger messages come before Update in the frame.
			Physics.StepTriggers();
			Engine.SendAll("LateUpdate");
			Engine.ProcessDestroy();
			Input.EndFrame();
		}

		public static void Run(float seconds, float dt = 1f / 30f)
		{
			int n = (int)Math.Ceiling(seconds / dt - 1e-3);
			for (int i = 0; i < n; i++) Step(dt);
		}

		public static void Reset()
		{
			Engine.DestroyAll();
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			exceptions.Clear();
			AudioSource.history.Clear();
			Application.openedURLs.Clear();
			AudioListener.volume = 1f;
			if (onReset != null) onReset();
		}
	}

	internal static class Engine
	{
		internal static bool s_CreatingAsset;
		internal static int s_Suspend;
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
		internal static readonly List<Collider> s_Colliders = new List<Collider>();
		internal static readonly List<Camera> s_Cameras = new List<Camera>();

		class PendingInvoke { public MonoBehaviour mb; public string name; public float due; }
		static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
		static readonly List<Object> s_Destroys = new List<Object>();

		// Scene registry.
		internal static void RegisterObject(GameObject go)
		{
			if (!go.m_IsAsset) s_Roots.Add(go);
		}
		internal static void AddRoot(GameObject go) { if (!go.m_IsAsset && !go.m_Destroyed) s_Roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }
		internal static List<GameObject> Roots() { return new List<GameObject>(s_Roots); }
		internal static List<Transform> RootTransforms() { return s_Roots.ConvertAll(g => g.transform); }

		internal static Component Attach(GameObject go, Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			ComponentAdded(c);
			return c;
		}
		internal static void ComponentAdded(Component c)
		{
			if (c.m_GameObject.m_IsAsset) return;
			if (c is Collider col) s_Colliders.Add(col);
			if (c is Camera cam) s_Cameras.Add(cam);
			if (c is Behaviour b) {
				s_Behaviours.Add(b);
				UpdateState(b);
			}
		}

		// Life cycle: Awake once the object is active in the hierarchy, then OnEnable/OnDisable as the
		// behaviour goes live or not.
		internal static void UpdateState(Behaviour b)
		{
			var go = b.m_GameObject;
			if (s_Suspend > 0 || go == null || go.m_IsAsset || b.m_Destroyed) return;
			bool active = go.activeInHierarchy;
			if (active && !b.m_Awoken) {
				b.m_Awoken = true;
				Send(b, "Awake");
			}
			bool live = !b.m_Destroyed && b.enabled && go.activeInHierarchy && !go.m_Destroyed;
			if (live && !b.m_Live) {
				b.m_Live = true;
				Send(b, "OnEnable");
			} else if (!live && b.m_Live) {
				b.m_Live = false;
				Send(b, "OnDisable");
			}
		}
		internal static void RefreshSubtree(GameObject go)
		{
			if (s_Suspend > 0 || go.m_IsAsset) return;
			foreach (var g in Subtree(go))
				foreach (var c in g.m_Components.ToArray())
					if (c is Behaviour b) UpdateState(b);
		}
		internal static List<GameObject> Subtree(GameObject go)
		{
			var l = new List<GameObject>();
			AddSubtree(go.transform, l);
			return l;
		}
		static void AddSubtree(Transform t, List<GameObject> l)
		{
			l.Add(t.m_GameObject);
			foreach (var c in t.m_Children.ToArray()) AddSubtree(c, l);
		}

		// Messages by name, public or not, inherited; cached per type.
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, int args)
		{
			MethodInfo m;
			if (s_Methods.TryGetValue((type, name + args), out m)) return m;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
				foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition) { m = mi; break; }
				if (m != null) break;
			}
			s_Methods[(type, name + args)] = m;
			return m;
		}
		internal static bool Send(Component c, string name, object arg = null, bool withArg = false)
		{
			if (!(c is MonoBehaviour)) return false;
			var m = FindMethod(c.GetType(), name, withArg ? 1 : 0);
			if (m == null) return false;
			Call(m, c, withArg ? new[] { arg } : null);
			return true;
		}
		internal static object Call(MethodInfo m, object target, object[] args)
		{
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Report(e.InnerException ?? e);
			}
			return null;
		}
		internal static void Report(Exception e)
		{
			Frame.exceptions.Add(e);
			Debug.LogException(e);
		}

		internal static void StartPending()
		{
			for (int pass = 0; pass < 50; pass++) {
				bool any = false;
				foreach (var b in s_Behaviours.ToArray())
					if (b.m_Live && !b.m_Started && !b.m_Destroyed && b is MonoBehaviour) {
						b.m_Started = true;
						any = true;
						Send(b, "Start");
					}
				if (!any) break;
			}
		}
		internal static void SendAll(string message)
		{
			foreach (var b in s_Behaviours.ToArray())
				if (b.m_Live && b.m_Started && !b.m_Destroyed && b is MonoBehaviour) Send(b, message);
		}

		// Invoke.
		internal static void AddInvoke(MonoBehaviour mb, string name, float time)
		{
			s_Invokes.Add(new PendingInvoke { mb = mb, name = name, due = Time.time + Math.Max(0f, time) });
		}
		internal static void RunInvokes()
		{
			var due = s_Invokes.FindAll(p => p.due <= Time.time + 1e-5f);
			due.Sort((a, b) => a.due.CompareTo(b.due));
			foreach (var p in due) {
				if (!s_Invokes.Remove(p) || p.mb.m_Destroyed) continue;
				var m = FindMethod(p.mb.GetType(), p.name, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + p.mb.GetType().Name + "." + p.name + " couldn't be called.");
				else Call(m, p.mb, null);
			}
		}

		// Destroy.
		internal static void DestroyLater(Object obj)
		{
			if ((object)obj != null && !obj.m_Destroyed) s_Destroys.Add(obj);
		}
		internal static void ProcessDestroy()
		{
			for (int pass = 0; pass < 10 && s_Destroys.Count > 0; pass++) {
				var due = new List<Object>(s_Destroys);
				s_Destroys.Clear();
				foreach (var o in due) DestroyNow(o);
			}
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Colliders.RemoveAll(b => b.m_Destroyed);
			s_Cameras.RemoveAll(b => b.m_Destroyed);
			s_Invokes.RemoveAll(p => p.mb.m_Destroyed);
		}
		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			if (obj is GameObject go) {
				var all = Subtree(go);
				foreach (var g in all)
					foreach (var c in g.m_Components.ToArray())
						if (c is Behaviour b && b.m_Live) { b.m_Live = false; Send(b, "OnDisable"); }
				foreach (var g in all)
					foreach (var c in g.m_Components.ToArray())
						if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Send(b, "OnDestroy");
				if (go.m_Destroyed) return;
				go.transform.Detach();
				foreach (var g in all) {
					g.m_Destroyed = true;
					foreach (var c in g.m_Components) c.m_Destroyed = true;
					s_Roots.Remove(g);
				}
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not allowed.");
			} else if (obj is Component comp) {
				if (comp is Behaviour b) {
					if (b.m_Live) { b.m_Live = false; Send(b, "OnDisable"); }
					if (b.m_Awoken) Send(b, "OnDestroy");
				}
				comp.m_Destroyed = true;
				if (comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
			} else {
				obj.m_Destroyed = true;
			}
		}
		internal static void DestroyAll()
		{
			foreach (var go in Roots()) DestroyNow(go);
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_Colliders.Clear();
			s_Cameras.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
		}
	}
}
