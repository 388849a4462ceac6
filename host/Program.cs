/*
 * Drives the game without a screen: NAME=VALUE arguments are written into GameScript fields by the
 * callback given to MainScene.Build, one frame is stepped, and then commands are read one per line
 * from the first file argument or from standard input. Each command is echoed as "> line", and
 * Run's output or "! message" is printed after it. Run splits a command into a verb and a path,
 * acts through EventSystem, Input or Frame, and adds a "~ " line for any sounds
 * AudioSource.history gained. Show prints "#ID" tags that Find accepts back, so a script can read
 * ids from one show and tap them later.
 */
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
		// "log" keeps the game's own log lines (Debug.Log); errors print either way.
		Debug.logEnabled = Array.IndexOf(args, "log") >= 0;
		// NAME=VALUE sets a GameScript field of the scene (genRoomSeed=5 debugBoot=true ...).
		var sets = Array.FindAll(args, a => a.Contains("="));
		// Any argument that is neither "log" nor NAME=VALUE counts as a script file; only the
		// first is read, and with none the commands come from standard input.
		var files = Array.FindAll(args, a => a != "log" && !a.Contains("="));
		TextReader input = files.Length > 0 ? File.OpenText(files[0]) : Console.In;
		var scene = MainScene.Build(g => {
			foreach (var a in sets) {
				// GetField finds only public fields, so a name GameScript lacks gives null, and
				// the SetValue below throws before any command runs.
				var f = typeof(GameScript).GetField(a.Substring(0, a.IndexOf('=')));
				f.SetValue(g, Convert.ChangeType(a.Substring(a.IndexOf('=') + 1), f.FieldType, CultureInfo.InvariantCulture));
			}
		});
		// One frame runs before the first command, so Start has run for everything the build made.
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
		// A path may hold spaces ("Main Camera"): it runs to the end of the line, or to DX DY.
		var path = string.Join(" ", a, 1, Math.Max(0, a.Length - (a[0] == "drag" ? 3 : 1)));
		var sb = new StringBuilder();
		// Entries added to AudioSource.history after this count are the sounds this command
		// caused, and they are printed after the switch.
		int heard = AudioSource.history.Count;
		switch (a[0]) {
		case "wait":
			// Frame.Run uses its default 1/30 s step, so "wait 0.5" runs 15 frames.
			Frame.Run(Num(a[1]));
			break;
		case "tap":
			if (!EventSystem.Tap(Find(scene, path))) {
				sb.AppendLine("! nothing took the tap (inactive, out of reach, or the screens are changing)");
			}
			Frame.Step();
			break;
		case "drag":
			EventSystem.Drag(Find(scene, path), new Vector2(Num(a[a.Length - 2]), Num(a[a.Length - 1])));
			Frame.Step();
			break;
		case "key":
			// The key name ignores case, so "key space" and "key Space" give the same KeyCode; an
			// unknown name makes Enum.Parse throw, and Main prints the message.
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
			Frame.Step();
			break;
		case "show":
			if (a.Length > 1) {
				Show(Find(scene, path).transform, 0, sb);
			} else {
				var cam = scene.mainCamera.transform;
				sb.AppendLine("camera at " + cam.position + " facing " + cam.forward);
				Show(scene.uiCanvas.transform, 0, sb);
				Show(scene.room.transform, 0, sb);
			}
			break;
		default:
			throw new ArgumentException("unknown command: " + a[0]);
		}
		if (AudioSource.history.Count > heard) {
			sb.Append("~ ").Append(string.Join(" ", AudioSource.history.GetRange(heard, AudioSource.history.Count - heard)));
			sb.AppendLine(AudioListener.volume == 0 ? " (muted)" : "");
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
		// #ID is matched against GetInstanceID over every root's whole tree, inactive objects
		// included, and the last match wins; a non-numeric ID makes int.Parse throw.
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
		// An inactive object is skipped together with its whole subtree, so nothing under it is
		// listed or given an id.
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
		if (thing != null && FocusableScript.GetCurrent() != null && FocusableScript.GetCurrent().gameObject == go) {
			sb.Append(" [focus]");
		}
		var open = go.GetComponent<OpenableScript>();
		if (open != null && open.IsOpen()) {
			sb.Append(" [open]");
		}
		var lck = go.GetComponent<LockScript>();
		if (lck != null) {
			sb.Append(" lock=").Append(lck.Type).Append(lck.IsUnlock() ? " unlocked" : "");
		}
		var image = go.GetComponent<Image>();
		if (image != null && image.sprite != null) {
			sb.Append(" <").Append(image.sprite.name).Append('>');
		}
		if (image != null && image.fillAmount < 1) {
			sb.Append(" fill=").Append(image.fillAmount.ToString("F2", CultureInfo.InvariantCulture));
		}
		// Color's == is tolerant (summed squared difference under 1e-10), so a colour within
		// rounding of colorSet[2] still counts as selected.
		if (go.GetComponent<ItemFrame>() != null && image.color == GameScript.Instance.colorSet[2].color) {
			sb.Append(" [selected]");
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
