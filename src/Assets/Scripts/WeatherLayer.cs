/*
 * Base for weather effects: schedules per-frame updates when built, and start and stop switch them
 * on and off.
 */
using UnityEngine;

using BBGamelib;

public class WeatherLayer : CCNode
{
	public WeatherLayer()
	{
		scheduleUpdateWithPriority(0);
	}

	public override void onEnter()
	{
		base.onEnter();
	}

	public override void onExit()
	{
		base.onExit();
	}

	public override void cleanup()
	{
		base.cleanup();
	}

	public void start()
	{
		scheduleUpdateWithPriority(0);
	}

	public void stop()
	{
		unscheduleUpdate();
	}
}
