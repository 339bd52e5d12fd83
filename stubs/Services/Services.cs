// Stand-ins for the ad and social services the game names without an SDK: BBAdvertise, MainThread, SNSManager.
using System;

// Plain stand-in for the ad service's main-thread callback type.
public class MainThread {
	public delegate void Func();
}

// Plain stand-in for the ad service: an ad is always offered, shows nothing and closes at once.
public class BBAdvertise {
	static BBAdvertise _instance = new BBAdvertise();

	public static BBAdvertise Instance {
		get { return _instance; }
	}

	public bool hasAd() {
		return true;
	}

	public void showAd(MainThread.Func onClosed) {
		Console.WriteLine("[ad] shown");
		if (onClosed != null) {
			onClosed();
		}
	}
}

// Plain stand-in for the social service: nothing to set up.
public class SNSManager {
	static SNSManager _instance = new SNSManager();

	public static SNSManager Instance {
		get { return _instance; }
	}

	public void init() {
	}
}
