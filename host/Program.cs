using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// The start: builds the main scene, then runs frames by commands read one a line.
public static class Program
{
	public static int Main(string[] args)
	{
		// -v keeps the game's own log lines (Debug.Log); errors print either way.
		Debug.logEnabled = Array.IndexOf(args, "-v") >= 0;
		var files = Array.FindAll(args, a => a != "-v");
		TextReader input = files.Length > 0 ? File.OpenText(files[0]) : Console.In;
		var scene = MainScene.Build();
		Frame.Step();
		string line;
		while ((line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			Console.WriteLine("> " + line);
			try {
				Console.Write(Run(scene, line));
			} catch (Exception e) {
				Console.WriteLine("! " + e.Message);
			}
		}
		return 0;
	}

	// Runs one command; returns what it prints.
	public static string Run(MainScene scene, string line)
	{
		var a = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		var sb = new StringBuilder();
		switch (a[0]) {
		case "wait":
			Frame.Run(Num(a[1]));
			break;
		case "tap":
			if (!EventSystem.Tap(Find(scene, a[1]))) {
				sb.AppendLine("! nothing took the tap");
			}
			Frame.Step();
			break;
		case "drag":
			EventSystem.Drag(Find(scene, a[1]), new Vector2(Num(a[2]), Num(a[3])));
			Frame.Step();
			break;
		case "key":
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
			Frame.Step();
			break;
		case "show":
			if (a.Length > 1) {
				Show(Find(scene, a[1]).transform, 0, sb);
			} else {
				Show(scene.uiCanvas.transform, 0, sb);
				Show(scene.room.transform, 0, sb);
			}
			break;
		default:
			throw new ArgumentException("unknown command: " + a[0]);
		}
		return sb.ToString();
	}

	static float Num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	// A GameObject.Find path, or #ID as show prints it.
	public static GameObject Find(MainScene scene, string path)
	{
		GameObject go = null;
		if (path.StartsWith("#")) {
			int id = int.Parse(path.Substring(1));
			foreach (var r in scene.roots) {
				foreach (var t in r.GetComponentsInChildren<Transform>(true)) {
					if (t.gameObject.GetInstanceID() == id) {
						go = t.gameObject;
					}
				}
			}
		} else {
			go = GameObject.Find(path);
		}
		if (go == null) {
			throw new ArgumentException("not found: " + path);
		}
		return go;
	}

	static void Show(Transform t, int depth, StringBuilder sb)
	{
		var go = t.gameObject;
		if (!go.activeInHierarchy) {
			return;
		}
		sb.Append(' ', depth * 2).Append('#').Append(go.GetInstanceID()).Append(' ').Append(go.name);
		var button = go.GetComponent<Button>();
		if (button != null) {
			sb.Append(button.interactable ? " [button]" : " [button off]");
		}
		var thing = go.GetComponent<ThingScript>();
		if (thing != null && thing.uid >= 0) {
			sb.Append(" uid=").Append(thing.uid);
		}
		var lck = go.GetComponent<LockScript>();
		if (lck != null) {
			sb.Append(" lock=").Append(lck.Type).Append(lck.IsUnlock() ? " open" : "");
		}
		var text = go.GetComponent<Text>();
		if (text != null) {
			sb.Append(" \"").Append(text.text).Append('"');
		}
		sb.AppendLine();
		foreach (Transform c in t) {
			Show(c, depth + 1, sb);
		}
	}
}
