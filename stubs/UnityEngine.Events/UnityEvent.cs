// Stand-in for the Unity engine (UnityEngine.Events), not the engine itself: UnityEvent with runtime and persistent listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// One call set up in a prefab: a method by name on the first component of a type found up from
	// the event's owner at call time, with an optional string argument.
	[Serializable]
	public class PersistentCall
	{
		public UnityEngine.Object target;   // the owner (the component holding the event)
		public string typeName;             // null or empty: the method is on the owner itself
		public string method;
		public string arg;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<Delegate> m_Runtime;

		List<Delegate> runtime { get { return m_Runtime ?? (m_Runtime = new List<Delegate>()); } }

		// The prefab loader's hook ("Type.Method[:arg]"): owner holds the event; the callee is the first
		// component of typeName (or derived from it) on owner's object or its parents, looked up each
		// time the event fires. arg (or null) goes to a one-parameter method, parsed to its type.
		public void AddPersistentListener(Component owner, string typeName, string method, string arg)
		{
			var call = new PersistentCall { target = owner, typeName = typeName, method = method, arg = arg };
			(m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>())).Add(call);
		}

		protected void AddDelegate(Delegate d) { runtime.Add(d); }

		// Persistent calls run first, then a snapshot of the runtime listeners is returned to run.
		protected Delegate[] InvokePersistent(Type argType, object arg, bool hasArg)
		{
			if (m_PersistentCalls != null)
				foreach (var call in m_PersistentCalls.ToArray())
					InvokeCall(call, argType, arg, hasArg);
			return runtime.ToArray();
		}

		static Component FindTarget(PersistentCall call)
		{
			var owner = call.target as Component;
			for (var t = owner != null ? owner.transform : null; t != null; t = t.parent)
				foreach (var comp in t.GetComponents<Component>())
					for (var ty = comp.GetType(); ty != null; ty = ty.BaseType)
						if (ty.Name == call.typeName || ty.FullName == call.typeName) return comp;
			return null;
		}

		static void InvokeCall(PersistentCall call, Type argType, object arg, bool hasArg)
		{
			UnityEngine.Object target = string.IsNullOrEmpty(call.typeName) ? call.target : FindTarget(call);
			if (target == null || string.IsNullOrEmpty(call.method)) return;
			var methods = new List<MethodInfo>();
			for (var t = target.GetType(); t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == call.method) methods.Add(m);
			// A string argument goes to a one-parameter method it parses for; else the event's argument
			// to a one-parameter method that takes it; else a method without parameters.
			foreach (var m in methods)
			{
				var ps = m.GetParameters();
				if (call.arg != null && ps.Length == 1 && TryParse(call.arg, ps[0].ParameterType, out object v))
				{
					Call(m, target, new[] { v });
					return;
				}
			}
			foreach (var m in methods)
			{
				var ps = m.GetParameters();
				if (hasArg && ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType))
				{
					Call(m, target, new[] { arg });
					return;
				}
			}
			foreach (var m in methods)
			{
				if (m.GetParameters().Length == 0)
				{
					Call(m, target, null);
					return;
				}
			}
			Debug.LogError("UnityEvent: no method " + call.method + " fits on " + target.GetType().Name);
		}

		static void Call(MethodInfo m, object target, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
		}

		static bool TryParse(string s, Type t, out object v)
		{
			v = null;
			var inv = CultureInfo.InvariantCulture;
			if (t == typeof(string)) v = s;
			else if (t == typeof(int) && int.TryParse(s, NumberStyles.Integer, inv, out int i)) v = i;
			else if (t == typeof(float) && float.TryParse(s, NumberStyles.Float, inv, out float f)) v = f;
			else if (t == typeof(bool) && bool.TryParse(s, out bool b)) v = b;
			else if (t.IsEnum && Enum.TryParse(t, s, out object e)) v = e;
			return v != null;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }

		public void Invoke()
		{
			foreach (var d in InvokePersistent(null, null, false)) ((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

		public void Invoke(T0 arg0)
		{
			foreach (var d in InvokePersistent(arg0 != null ? arg0.GetType() : typeof(T0), arg0, true)) ((UnityAction<T0>)d)(arg0);
		}
	}
}
