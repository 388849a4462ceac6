// Stand-in for the Unity engine (UnityEngine), not the engine itself: Resources.Load over Assets/Resources and the asset types it serves (TextAsset, Material, Texture, Sprite, Font, AudioClip).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		string m_Text = "";
		internal TextAsset() { }
		public TextAsset(string text) { m_Text = text ?? ""; }
		public string text { get { return m_Text; } }
		public override string ToString() { return m_Text; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		internal Material(string name) { m_Name = name; m_Colors["_Color"] = Color.white; }
		public Material(Material source)
		{
			m_Name = source.m_Name;
			foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		public Color GetColor(string name) { Color c; return m_Colors.TryGetValue(name, out c) ? c : Color.clear; }
	}

	public class Texture : Object
	{
		internal int m_Width = 100, m_Height = 100;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
	}

	public class Texture2D : Texture
	{
		internal Texture2D() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
	}

	public class Font : Object
	{
		public Font() { }
		public Font(string name) { m_Name = name; }
	}

	public class AudioClip : Object
	{
	}

	public static class Resources
	{
		static string s_Root;
		static Dictionary<string, List<string>> s_Index;
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] s_Exts = { ".prefab", ".asset", ".mat", ".json", ".txt", ".bytes", ".png", ".jpg", ".ttf", ".otf", ".wav", ".mp3", ".ogg" };

		// <base dir>/Assets/Resources, else the first Assets/Resources found walking up from the base dir or cwd.
		internal static string Root
		{
			get
			{
				if (s_Root != null) return s_Root;
				foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
					for (var d = new DirectoryInfo(start); d != null; d = d.Parent) {
						var p = Path.Combine(d.FullName, "Assets", "Resources");
						if (Directory.Exists(p)) return s_Root = p;
					}
				return s_Root = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");
			}
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			foreach (var file in Files(path.Replace('\\', '/').Trim('/'))) {
				var o = LoadFile(file, type);
				if (o != null && type.IsInstanceOfType(o)) return o;
			}
			return null;
		}
		/// <summary>
		/// This does nothing and returns void, unlike Unity, where it returns an AsyncOperation and
		/// unloads assets that nothing references; the load cache here is never emptied.
		/// </summary>
		public static void UnloadUnusedAssets() { }

		static List<string> Files(string path)
		{
			var l = new List<string>();
			foreach (var e in s_Exts) {
				var f = Path.Combine(Root, path + e);
				if (File.Exists(f)) l.Add(f);
			}
			if (l.Count > 0) return l;
			if (s_Index == null) {
				s_Index = new Dictionary<string, List<string>>();
				if (Directory.Exists(Root))
					foreach (var f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories)) {
						var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
						var key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
						List<string> files;
						if (!s_Index.TryGetValue(key, out files)) s_Index[key] = files = new List<string>();
						files.Add(f);
					}
			}
			List<string> found;
			if (s_Index.TryGetValue(path.ToLowerInvariant(), out found))
				foreach (var f in found)
					if (Array.IndexOf(s_Exts, Path.GetExtension(f).ToLowerInvariant()) >= 0) l.Add(f);
			return l;
		}

		static Object LoadFile(string file, Type type)
		{
			var ext = Path.GetExtension(file).ToLowerInvariant();
			var name = Path.GetFileNameWithoutExtension(file);
			bool wantTexture = typeof(Texture).IsAssignableFrom(type);
			string key = file + (wantTexture ? "|tex" : "");
			Object o;
			if (!s_Cache.TryGetValue(key, out o)) {
				try {
					o = Create(file, ext, name, wantTexture);
				} catch (Exception e) {
					Debug.LogError("Resources.Load: cannot read " + file + ": " + e.Message);
					o = null;
				}
				s_Cache[key] = o;
			}
			if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return o;
		}

		static Object Create(string file, string ext, string name, bool wantTexture)
		{
			switch (ext) {
			case ".prefab": return PrefabLoader.LoadPrefab(File.ReadAllText(file), name);
			case ".asset": return PrefabLoader.LoadScriptable(File.ReadAllText(file), name);
			case ".mat": return PrefabLoader.LoadMaterial(File.ReadAllText(file), name);
			case ".json": case ".txt": case ".bytes": return new TextAsset(File.ReadAllText(file)) { name = name };
			case ".png": case ".jpg":
				if (wantTexture) return LoadTexture(file, name);
				var tex = (Texture2D)LoadFile(file, typeof(Texture2D));
				return new Sprite { texture = tex, rect = new Rect(0, 0, tex.width, tex.height), name = name };
			case ".ttf": case ".otf": return new Font(name);
			default: return new AudioClip { name = name };
			}
		}

		// Size from a PNG header when there is one (the placeholders are empty files: 100x100).
		static Texture2D LoadTexture(string file, string name)
		{
			var t = new Texture2D { name = name };
			var b = File.ReadAllBytes(file);
			if (b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') {
				t.m_Width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				t.m_Height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			}
			return t;
		}
	}
}
