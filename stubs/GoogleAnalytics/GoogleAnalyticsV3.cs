// Stand-in for GoogleAnalyticsV3 (the analytics service): sends nothing, prints each screen and event to standard output.
using System;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour {
	public void LogScreen(string name) {
		Console.WriteLine("[analytics] screen {0}", name);
	}

	public void LogEvent(string category, string action, string label, long value) {
		Console.WriteLine("[analytics] event {0} {1} {2} {3}", category, action, label, value);
	}
}
