// Stand-in for the Unity engine (UnityEngine), not the engine itself: the reader of the JSON prefab, material and ScriptableObject files under Assets/Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which loads prefabs and assets from its own serialized data, this reads a JSON
	/// layout; object references are plain strings resolved by path rather than Unity's file and
	/// GUID identifiers.
	/// </summary>
	internal static class PrefabLoader
	{
		class Ctx { public GameObject root; public string asset; public Component owner; }
		static readonly JsonDocumentOptions s_Opts = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

		// Simple or full type name, in every loaded assembly (UnityEngine.Object types first).
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		public static Type FindType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type r;
			if (s_Types.TryGetValue(name, out r)) return r;
			Type simple = null;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (var t in types) {
					if (t == null) continue;
					if (t.FullName != null && (t.FullName == name || t.FullName.Replace('+', '.') == name)) return s_Types[name] = t;
					if (t.Name == name && (simple == null || (!typeof(Object).IsAssignableFrom(simple) && typeof(Object).IsAssignableFrom(t))))
						simple = t;
				}
			}
			if (simple != null) s_Types[name] = simple;
			return simple;
		}

		// Prefab: an asset hierarchy (never awakened); fields are set once every object exists.
		internal static GameObject LoadPrefab(string json, string assetName)
		{
			using (var doc = JsonDocument.Parse(json, s_Opts)) {
				bool old = Engine.s_CreatingAsset;
				Engine.s_CreatingAsset = true;
				try {
					var pending = new List<KeyValuePair<Component, JsonElement>>();
					var root = Build(doc.RootElement, null, pending, assetName);
					foreach (var p in pending) {
						var ctx = new Ctx { root = root, asset = assetName, owner = p.Key };
						foreach (var f in p.Value.EnumerateObject())
							if (!SetMember(p.Key, f.Name, f.Value, ctx))
								Debug.LogWarning("Prefab " + assetName + ": " + p.Key.GetType().Name + " has no field " + f.Name);
					}
					return root;
				} finally {
					Engine.s_CreatingAsset = old;
				}
			}
		}

		static GameObject Build(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending, string assetName)
		{
			JsonElement v, rect;
			bool isRect = e.TryGetProperty("rect", out rect);
			var go = isRect ? new GameObject(Str(e, "name", assetName), typeof(RectTransform)) : new GameObject(Str(e, "name", assetName));
			var t = go.transform;
			if (parent != null) t.SetParent(parent, false);
			if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
			if (isRect) {
				var rt = (RectTransform)t;
				if (rect.TryGetProperty("anchorMin", out v)) rt.anchorMin = V2(v);
				if (rect.TryGetProperty("anchorMax", out v)) rt.anchorMax = V2(v);
				if (rect.TryGetProperty("pivot", out v)) rt.pivot = V2(v);
				if (rect.TryGetProperty("sizeDelta", out v)) rt.sizeDelta = V2(v);
				bool ap = rect.TryGetProperty("anchoredPosition", out v);
				if (ap) rt.anchoredPosition = V2(v);
				if (e.TryGetProperty("position", out v)) {
					var p = V3(v);
					if (ap) rt.anchoredPosition3D = new Vector3(rt.anchoredPosition.x, rt.anchoredPosition.y, p.z);
					else rt.localPosition = p;
				}
			} else if (e.TryGetProperty("position", out v)) t.localPosition = V3(v);
			if (e.TryGetProperty("rotation", out v)) t.localRotation = Quaternion.Euler(V3(v));
			if (e.TryGetProperty("scale", out v)) t.localScale = V3(v);

			var claimed = new HashSet<Component>(ReferenceEqualityComparer.Instance) { t };
			if (e.TryGetProperty("components", out v))
				foreach (var ce in v.EnumerateArray()) {
					var tn = Str(ce, "type", null);
					var type = FindType(tn);
					if (type == null || !typeof(Component).IsAssignableFrom(type)) {
						Debug.LogError("Prefab " + assetName + ": unknown component type " + tn);
						continue;
					}
					Component c = null;
					if (typeof(Transform).IsAssignableFrom(type)) c = t;
					else {
						foreach (var ex in go.m_Components)
							if (ex.GetType() == type && !claimed.Contains(ex)) { c = ex; break; }
						if (c == null) c = go.AddComponent(type);
					}
					claimed.Add(c);
					JsonElement x;
					if (ce.TryGetProperty("enabled", out x)) {
						var en = c.GetType().GetProperty("enabled", BindingFlags.Instance | BindingFlags.Public);
						if (en != null && en.CanWrite) en.SetValue(c, x.GetBoolean());
					}
					if (ce.TryGetProperty("fields", out x)) pending.Add(new KeyValuePair<Component, JsonElement>(c, x));
				}
			if (e.TryGetProperty("children", out v))
				foreach (var ch in v.EnumerateArray()) Build(ch, t, pending, assetName);
			return go;
		}

		internal static ScriptableObject LoadScriptable(string json, string name)
		{
			using (var doc = JsonDocument.Parse(json, s_Opts)) {
				var tn = Str(doc.RootElement, "type", null);
				var type = FindType(tn);
				if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type)) {
					Debug.LogError("Resources: " + name + ".asset: unknown ScriptableObject type " + tn);
					return null;
				}
				var so = ScriptableObject.CreateInstance(type);
				so.name = name;
				JsonElement f;
				if (doc.RootElement.TryGetProperty("fields", out f)) {
					var ctx = new Ctx { asset = name };
					foreach (var p in f.EnumerateObject())
						if (!SetMember(so, p.Name, p.Value, ctx)) Debug.LogWarning("Asset " + name + ": " + type.Name + " has no field " + p.Name);
				}
				return so;
			}
		}

		internal static Material LoadMaterial(string json, string name)
		{
			using (var doc = JsonDocument.Parse(json, s_Opts)) {
				var m = new Material(Str(doc.RootElement, "name", name));
				JsonElement v;
				if (doc.RootElement.TryGetProperty("color", out v)) m.color = (Color)Convert(v, typeof(Color), null);
				return m;
			}
		}

		static string Str(JsonElement e, string key, string def)
		{
			JsonElement v;
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def;
		}
		static float[] F(JsonElement v)
		{
			var f = new float[4];
			int i = 0;
			foreach (var x in v.EnumerateArray()) if (i < 4) f[i++] = x.GetSingle();
			return f;
		}
		static Vector2 V2(JsonElement v) { var f = F(v); return new Vector2(f[0], f[1]); }
		static Vector3 V3(JsonElement v) { var f = F(v); return new Vector3(f[0], f[1], f[2]); }

		// Field (public or [SerializeField]), else settable public property, else m_<Name> field.
		static bool SetMember(object target, string key, JsonElement v, Ctx ctx)
		{
			var t = target.GetType();
			FieldInfo field = null;
			foreach (var f in Cloner.SerializedFields(t)) if (f.Name == key) { field = f; break; }
			if (field != null) { field.SetValue(target, Value(field.GetValue(target), field.FieldType, v, ctx)); return true; }
			// Unity's serializer fills only serialized fields and never calls property setters.
			// Here, a key with no matching field goes next to a public settable property of that
			// name, and then to the m_ field, so a key can reach a member Unity would not load.
			foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				if (p.Name == key && p.GetIndexParameters().Length == 0) {
					if (IsEvent(p.PropertyType) && p.CanRead) {
						var evt = Value(p.GetValue(target), p.PropertyType, v, ctx);
						if (p.CanWrite) p.SetValue(target, evt);
						return true;
					}
					if (!p.CanWrite) continue;
					p.SetValue(target, Convert(v, p.PropertyType, ctx));
					return true;
				}
			var mkey = "m_" + char.ToUpperInvariant(key[0]) + key.Substring(1);
			foreach (var f in Cloner.SerializedFields(t)) if (f.Name == mkey) { field = f; break; }
			if (field != null) { field.SetValue(target, Value(field.GetValue(target), field.FieldType, v, ctx)); return true; }
			return false;
		}
		static object Value(object current, Type type, JsonElement v, Ctx ctx)
		{
			if (!IsEvent(type)) return Convert(v, type, ctx);
			var evt = current ?? Activator.CreateInstance(type, true);
			if (v.ValueKind == JsonValueKind.Array)
				foreach (var s in v.EnumerateArray()) AddListener(evt, s.GetString(), ctx);
			return evt;
		}
		static bool IsEvent(Type t)
		{
			for (; t != null; t = t.BaseType) if (t.FullName == "UnityEngine.Events.UnityEventBase") return true;
			return false;
		}
		// "Type.Method" or "Type.Method:ARG" through UnityEventBase.AddPersistentListener.
		static void AddListener(object evt, string spec, Ctx ctx)
		{
			string arg = null;
			int colon = spec.IndexOf(':');
			if (colon >= 0) { arg = spec.Substring(colon + 1); spec = spec.Substring(0, colon); }
			int dot = spec.LastIndexOf('.');
			if (dot <= 0) { Debug.LogError("Prefab " + ctx.asset + ": bad event call " + spec); return; }
			string typeName = spec.Substring(0, dot), method = spec.Substring(dot + 1);
			var m = evt.GetType().GetMethod("AddPersistentListener", new[] { typeof(Component), typeof(string), typeof(string), typeof(string) });
			if (m != null) { m.Invoke(evt, new object[] { ctx.owner, typeName, method, arg }); return; }
			Debug.LogError("Prefab " + ctx.asset + ": " + evt.GetType().Name + " has no AddPersistentListener");
		}

		static object Convert(JsonElement v, Type type, Ctx ctx)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool)) return v.ValueKind == JsonValueKind.String ? bool.Parse(v.GetString()) : v.GetBoolean();
			if (type.IsEnum) {
				if (v.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, v.GetInt64());
				return Enum.Parse(type, v.GetString().Replace('|', ','), true);
			}
			if (type.IsPrimitive) {
				double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
				return System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(Vector2)) return V2(v);
			if (type == typeof(Vector3)) return V3(v);
			if (type == typeof(Quaternion)) {
				var q = F(v);
				return v.GetArrayLength() == 4 ? new Quaternion(q[0], q[1], q[2], q[3]) : Quaternion.Euler(q[0], q[1], q[2]);
			}
			if (type == typeof(Color) || type == typeof(Color32)) {
				Color c;
				if (v.ValueKind == JsonValueKind.String) ColorUtility.TryParseHtmlString(v.GetString(), out c);
				else { var f = F(v); c = new Color(f[0], f[1], f[2], v.GetArrayLength() < 4 ? 1f : f[3]); }
				return type == typeof(Color) ? (object)c : (Color32)c;
			}
			if (type == typeof(Rect)) { var r = F(v); return new Rect(r[0], r[1], r[2], r[3]); }
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) {
				var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				var items = new List<object>();
				if (v.ValueKind == JsonValueKind.Array) foreach (var x in v.EnumerateArray()) items.Add(Convert(x, et, ctx));
				else items.Add(Convert(v, et, ctx));
				if (type.IsArray) {
					var a = Array.CreateInstance(et, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				var l = (IList)Activator.CreateInstance(type);
				foreach (var x in items) l.Add(x);
				return l;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference(v.GetString(), type, ctx);
			if (v.ValueKind == JsonValueKind.Object) {
				var o = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				foreach (var p in v.EnumerateObject())
					if (!SetMember(o, p.Name, p.Value, ctx)) Debug.LogWarning("Prefab " + (ctx != null ? ctx.asset : "") + ": " + type.Name + " has no field " + p.Name);
				return o;
			}
			Debug.LogWarning("Prefab " + (ctx != null ? ctx.asset : "") + ": cannot read " + v.GetRawText() + " as " + type.Name);
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		// A path inside the prefab ("" = root, "Panel/Text"), else a Resources path.
		static Object Reference(string path, Type type, Ctx ctx)
		{
			if (path == null) return null;
			if (ctx != null && ctx.root != null) {
				var rt = ctx.root.transform;
				var t = path.Length == 0 ? rt : rt.Find(path);
				if (t == null && path.StartsWith(ctx.root.name + "/")) t = rt.Find(path.Substring(ctx.root.name.Length + 1));
				if (t != null) {
					if (type.IsAssignableFrom(typeof(GameObject))) return t.m_GameObject;
					if (typeof(Component).IsAssignableFrom(type)) {
						var c = t.m_GameObject.GetComponent(type);
						if (c != null) return c;
					}
				}
			}
			if (path.Length == 0) return null;
			var o = Resources.Load(path, type);
			if (o == null) Debug.LogWarning("Prefab " + (ctx != null ? ctx.asset : "") + ": reference not found: " + path + " (" + type.Name + ")");
			return o;
		}
	}
}
