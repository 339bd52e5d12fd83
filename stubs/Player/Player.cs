// Stand-in for the Unity player (not Unity): makes the scene's GameObjects, calls Awake/Start, runs frames at a fixed step, feeds touches from commands, and prints the node tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using BBGamelib;

public static class Player
{
	const float kStep = 1f / 60;

	static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();

	public static int Main(string[] args)
	{
		string save = "save", script = null;
		for (int i = 0; i < args.Length; ++i) {
			if (args[i] == "--save") {
				save = args[++i];
			}
			else {
				script = args[i];
			}
		}
		Directory.CreateDirectory(save);
		Application.persistentDataPath = Path.GetFullPath(save);

		// the scene: the start object, and the analytics object with its tracker child
		var analytics = new GameObject("BBAnalytics");
		// Each Awake runs inside its AddComponent, so the objects wake in the order listed; Unity
		// fixes no Awake order across the objects of a loaded scene.
		_behaviours.Add(analytics.AddComponent<BBAnalytics>());
		var tracker = new GameObject("GoogleAnalyticsV3");
		tracker.transform.SetParent(analytics.transform);
		_behaviours.Add(tracker.AddComponent<GoogleAnalyticsV3>());
		_behaviours.Add(new GameObject("GameMain").AddComponent<GameMain>());
		foreach (var b in _behaviours) {
			call(b, "Start");
		}
		frames(1);

		var input = script == null ? Console.In : new StreamReader(script);
		string line;
		while ((line = input.ReadLine()) != null) {
			var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) {
				continue;
			}
			if (words[0] == "quit") {
				break;
			}
			run(words);
		}
		// Only OnApplicationQuit runs at the end here; Unity then also calls OnDisable and
		// OnDestroy on each behaviour.
		foreach (var b in _behaviours) {
			call(b, "OnApplicationQuit");
		}
		return 0;
	}

	static float num(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static void run(string[] w)
	{
		switch (w[0]) {
		case "wait":
			frames(Mathf.CeilToInt(num(w[1]) / kStep));
			break;
		case "tap":
			Vector2 p;
			if (!(w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out p.x) && float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out p.y))) {
				var name = string.Join(" ", w, 1, w.Length - 1);
				var node = find(CCDirector.sharedDirector.runningScene, name);
				if (node == null) {
					Console.WriteLine("[player] no visible node named " + name);
					return;
				}
				p = centre(node);
			}
			drag(p, p, 0);
			break;
		case "drag":
			drag(new Vector2(num(w[1]), num(w[2])), new Vector2(num(w[3]), num(w[4])), w.Length > 5 ? num(w[5]) : 0.5f);
			break;
		case "dump":
			var text = new StringBuilder();
			dump(CCDirector.sharedDirector.runningScene, 0, text);
			Console.Write(text.ToString());
			break;
		default:
			Console.WriteLine("[player] unknown command " + w[0]);
			break;
		}
	}

	static void call(MonoBehaviour b, string method)
	{
		var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (m != null) {
			guard(() => m.Invoke(b, null));
		}
	}

	// a script that throws is reported and the next frame goes on, as in Unity
	static void guard(Action action)
	{
		try {
			action();
		}
		catch (Exception e) {
			if (e is TargetInvocationException && e.InnerException != null) {
				e = e.InnerException;
			}
			Console.WriteLine("[exception] " + e.GetType().Name + ": " + e.Message);
			Console.Error.WriteLine(e);
		}
	}

	static void frames(int n)
	{
		for (int i = 0; i < n; ++i) {
			// Each frame here lasts exactly 1/60 s and only ticks the director; Unity measures
			// real time per frame and also calls Update and LateUpdate on every enabled
			// MonoBehaviour, which nothing here does.
			guard(() => CCDirector.sharedDirector.mainLoop(kStep));
		}
	}

	// touches down at `from`, moves to `to` over `seconds`, and lifts there
	static void drag(Vector2 from, Vector2 to, float seconds)
	{
		var dispatcher = CCDirector.sharedDirector.touchDispatcher;
		UITouch touch = null;
		guard(() => touch = dispatcher.begin(from));
		frames(1);
		int steps = Mathf.CeilToInt(seconds / kStep);
		for (int i = 1; i <= steps; ++i) {
			var at = from + (to - from) * ((float)i / steps);
			guard(() => dispatcher.move(touch, at));
			frames(1);
		}
		guard(() => dispatcher.end(touch, to));
		frames(1);
	}

	static bool shown(CCNode node)
	{
		for (; node != null; node = node.parent) {
			if (!node.visible) {
				return false;
			}
		}
		return true;
	}

	static string text(CCNode node)
	{
		if (node is CCLabelTTF) {
			return ((CCLabelTTF)node).text;
		}
		if (node is BitmapLabel) {
			return ((BitmapLabel)node).text;
		}
		return null;
	}

	// the node on top of the drawing order whose label text, flash instance name or nameInHierarchy is the name
	static CCNode find(CCNode node, string name)
	{
		if (node == null || !node.visible) {
			return null;
		}
		var children = node.children;
		for (int i = children.Count - 1; i >= 0; --i) {
			var found = find(children[i], name);
			if (found != null) {
				return found;
			}
		}
		return text(node) == name || node.nameInHierarchy == name ? node : null;
	}

	static Rect box(CCNode node)
	{
		var local = new Rect(0, 0, node.contentSize.x, node.contentSize.y);
		if (node is FlashView) {
			local = ((FlashView)node).movie.bounds;
		}
		var a = node.convertToWorldSpace(local.min);
		var b = node.convertToWorldSpace(local.max);
		return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
	}

	static Vector2 centre(CCNode node)
	{
		return box(node).center;
	}

	static void dump(CCNode node, int depth, StringBuilder text)
	{
		if (node == null || !node.visible) {
			return;
		}
		var r = box(node);
		text.Append(' ', depth * 2);
		text.Append(node is FlashView ? "BBFlashMovie" : node.GetType().Name);
		text.Append(' ').Append(node.nameInHierarchy ?? "-");
		text.AppendFormat(CultureInfo.InvariantCulture, " @({0:0},{1:0}) {2:0}x{3:0}", r.center.x, r.center.y, r.size.x, r.size.y);
		if (node is FlashView && ((FlashView)node).movie.totalFrames > 1) {
			text.AppendFormat(" frame={0}/{1}", ((FlashView)node).movie.currentFrame, ((FlashView)node).movie.totalFrames);
		}
		var t = Player.text(node);
		if (t != null) {
			text.Append(" text=\"").Append(t.Replace("\n", "\\n")).Append('"');
		}
		if (node is CCRGBAProtocol) {
			var o = Displayed.Opacity(node);
			var c = Displayed.Color(node);
			if (o != 255) {
				text.Append(" opacity=").Append(o);
			}
			if (c.r != 255 || c.g != 255 || c.b != 255) {
				text.AppendFormat(" tint={0},{1},{2}", c.r, c.g, c.b);
			}
		}
		if (node.userTag != null) {
			text.Append(" tag=").Append(node.userTag);
		}
		text.Append('\n');
		foreach (var child in node.children) {
			dump(child, depth + 1, text);
		}
	}
}
