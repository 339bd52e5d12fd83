// Stand-in for UnityEngine (not the real engine): Resources reading placeholder assets from the output's Resources folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
public static class Resources {
	internal static string PathOf(string path) {
		return Path.Combine(AppContext.BaseDirectory, "Resources", path);
	}

	public static T Load<T>(string path) where T : Object {
		if (typeof(T) == typeof(GameObject)) {
			return loadPrefab(path) as T;
		}
		if (typeof(T) == typeof(AudioClip)) {
			// Sound art is missing: every clip is a blank placeholder.
			return new AudioClip(path) as T;
		}
		return null;
	}

	public static object UnloadUnusedAssets() {
		return null;
	}

	// A placeholder prefab is a text file "<path>.prefab": "rotation <z degrees>" and "path <x1> <y1> <x2> <y2> ..." lines.
	static GameObject loadPrefab(string path) {
		string file = PathOf(path + ".prefab");
		if (!File.Exists(file)) {
			return null;
		}
		GameObject go = new GameObject(Path.GetFileName(path));
		PolygonCollider2D collider = go.AddComponent<PolygonCollider2D>();
		foreach (string raw in File.ReadAllLines(file)) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words[0] == "rotation") {
				go.transform.eulerAngles = new Vector3(0, 0, parse(words[1]));
			} else if (words[0] == "path") {
				List<Vector2> points = new List<Vector2>();
				for (int i = 1; i + 1 < words.Length; i += 2) {
					points.Add(new Vector2(parse(words[i]), parse(words[i + 1])));
				}
				collider.addPath(points.ToArray());
			} else {
				throw new FormatException("Resources: unknown line in " + file + ": " + line);
			}
		}
		return go;
	}

	static float parse(string s) {
		return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
	}
}
}
