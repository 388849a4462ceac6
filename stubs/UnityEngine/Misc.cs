// Stand-in for the Unity engine (UnityEngine), not the engine itself: Time, Screen, Input, Application, Debug, Random, PlayerPrefs, render settings, audio, light and renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's static services and a few components, with host hooks (SetSize, PressKey,
	/// SetMouse, logEnabled, openedURLs, history) to drive and observe them.
	/// </summary>
	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		internal static void Advance(float dt)
		{
			// deltaTime always equals unscaledDeltaTime here, because this stub has no timeScale,
			// unlike Unity.
			unscaledDeltaTime = deltaTime = dt;
			time += dt;
		}
		internal static void Reset()
		{
			deltaTime = time = unscaledDeltaTime = 0f;
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 720;
		public static int height { get; private set; } = 1280;
		public static float dpi { get; private set; } = 320f;
		// Host-facing: the device's screen.
		public static void SetSize(int w, int h, float dpi = 320f) { width = w; height = h; Screen.dpi = dpi; }
	}

	public enum KeyCode
	{
		None = 0, Escape = 27, RightArrow = 275, LeftArrow = 276
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static bool s_Mouse;
		static Vector3 s_MousePos;
		/// <summary>
		/// Never filled, so touches is always empty and touchCount is 0 in this stub, unlike Unity
		/// on a touch device.
		/// </summary>
		static readonly Touch[] s_Touches = new Touch[0];

		public static bool touchSupported { get; set; }
		public static bool multiTouchEnabled { get; set; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
		/// <summary>
		/// Buttons other than 0 always report false in this stub, whereas Unity also reports
		/// buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_Mouse; }
		public static Vector3 mousePosition { get { return s_MousePos; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static int touchCount { get { return s_Touches.Length; } }

		// Host-facing: a key held for the next frame only.
		public static void PressKey(KeyCode key) { s_Keys.Add(key); }
		// Host-facing: mouse button 0 and pointer position.
		public static void SetMouse(bool down, Vector2 pos) { s_Mouse = down; s_MousePos = pos; }
		internal static void EndFrame() { s_Keys.Clear(); }
		internal static void Reset()
		{
			EndFrame();
			s_Mouse = false;
			s_MousePos = Vector3.zero;
			touchSupported = multiTouchEnabled = false;
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hugarian = Hungarian
	}

	public static class Application
	{
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		// Host-facing record of the addresses opened.
		public static readonly List<string> openedURLs = new List<string>();
		/// <summary>
		/// Only records and prints the address in this stub, whereas Unity opens it in the system
		/// browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class Debug
	{
		// Host-facing: false silences Log and LogWarning (errors still print).
		public static bool logEnabled = true;
		static string Text(object m) { return m == null ? "Null" : m.ToString(); }
		public static void Log(object message) { if (logEnabled) Console.WriteLine(Text(message)); }
		public static void LogWarning(object message) { if (logEnabled) Console.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		public static float value { get { return (float)s_Rng.NextDouble(); } }
	}

	public static class PlayerPrefs
	{
		static string s_Path;
		static Dictionary<string, object> s_Values = new Dictionary<string, object>();

		static string PathNow()
		{
			var p = Environment.GetEnvironmentVariable("GAME_PREFS");
			if (!string.IsNullOrEmpty(p)) return p;
			return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "escape-room-prefs.json");
		}
		static Dictionary<string, object> Values()
		{
			var p = PathNow();
			if (p == s_Path) return s_Values;
			s_Path = p;
			s_Values = new Dictionary<string, object>();
			try {
				if (File.Exists(p) && JsonNode.Parse(File.ReadAllText(p)) is JsonObject root) {
					foreach (var sec in new[] { "ints", "floats", "strings" })
						if (root[sec] is JsonObject o)
							foreach (var kv in o)
								s_Values[kv.Key] = sec == "ints" ? (object)kv.Value.GetValue<int>()
									: sec == "floats" ? (object)kv.Value.GetValue<float>() : kv.Value.GetValue<string>();
				}
			} catch (Exception e) {
				Debug.LogWarning("PlayerPrefs: cannot read " + p + ": " + e.Message);
			}
			return s_Values;
		}
		public static void Save()
		{
			var v = Values();
			var root = new JsonObject { ["ints"] = new JsonObject(), ["floats"] = new JsonObject(), ["strings"] = new JsonObject() };
			foreach (var kv in v) {
				if (kv.Value is int i) root["ints"][kv.Key] = i;
				else if (kv.Value is float f) root["floats"][kv.Key] = f;
				else root["strings"][kv.Key] = (string)kv.Value;
			}
			try {
				var dir = System.IO.Path.GetDirectoryName(s_Path);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(s_Path, root.ToJsonString());
			} catch (Exception e) {
				Debug.LogWarning("PlayerPrefs: cannot write " + s_Path + ": " + e.Message);
			}
		}
		/// <summary>
		/// Every Set writes the file at once in this stub, whereas Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		static void Set(string key, object value) { Values()[key] = value; Save(); }
		static T Get<T>(string key, T def) { object o; return Values().TryGetValue(key, out o) && o is T t ? t : def; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void DeleteAll() { Values().Clear(); Save(); }
	}

	public static class RenderSettings
	{
		public static float ambientIntensity = 1f;
		public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static float reflectionIntensity = 1f;
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		// Host-facing: names of the clips this source played; history holds those of every source.
		[NonSerialized] public List<string> played = new List<string>();
		public static readonly List<string> history = new List<string>();
		void Record(AudioClip c)
		{
			if (c == null) return;
			played.Add(c.name);
			history.Add(c.name);
		}
		/// <summary>
		/// Only records the clip name in this stub, so no sound plays, unlike Unity.
		/// </summary>
		public void PlayOneShot(AudioClip c) { Record(c); }
	}

	public class Light : Behaviour
	{
		public float range = 10f;
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		bool m_Instanced;
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; } }
		// As in Unity, the first use copies the shared materials for this renderer ("X (Instance)").
		public Material[] materials
		{
			get
			{
				if (!m_Instanced) {
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }
}
