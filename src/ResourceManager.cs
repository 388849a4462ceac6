/*
 * Caches the results of Resources.Load in a static dictionary keyed by path and shared by all
 * callers.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceManager
{
	private static Dictionary<string, object> resources = new Dictionary<string, object>();
	public static void LoadImmediate(string path) {
		resources[path] = Resources.Load(path);
	}

	public static bool IsDone(string path) {
		return resources.ContainsKey(path);
	}

	public static object GetAsset(string path) {
		// Throws KeyNotFoundException for a path that was not loaded, or was unloaded.
		return resources[path];
	}

	public static void Unload(string path) {
		// Drops only the cache entry; the loaded object itself is not unloaded here.
		resources.Remove(path);
	}
}
