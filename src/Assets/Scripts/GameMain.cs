using UnityEngine;
using BBGamelib;
using game.home;

// The program's start: the scene's start object, which presents the first scene and tells the game when the app goes away.
public class GameMain : MonoBehaviour
{
	void Start()
	{
		CCDirector.sharedDirector.presentScene(Info.Scene());
	}

	/// <summary>
	/// Pausing posts the same exit event as quitting, since a paused mobile app can be ended
	/// without OnApplicationQuit.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused) {
			NSNotificationCenter.defaultCenter.postNotification("EVENT_APP_EXIT", this);
		}
	}

	void OnApplicationQuit()
	{
		NSNotificationCenter.defaultCenter.postNotification("EVENT_APP_EXIT", this);
	}
}
