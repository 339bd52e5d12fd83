/*
 * Spawns a new flake every eighth update and moves each tracked flake by its own per-frame
 * velocity. A flake is dropped from the layer and from the list once its y falls below -20.
 * Subclasses change the sprite by overriding buildSnowSprite.
 */
using System.Collections.Generic;
using UnityEngine;

using BBGamelib;

public class SnowLayer : WeatherLayer
{
	protected List<CCNode> _sprites;
	int _frameCount;

	public SnowLayer()
	{
		nameInHierarchy = "SnowLayer";

		_sprites = new List<CCNode>();
	}

	public override void update(float dt)
	{
		_frameCount++;

		// Spawning counts frames and ignores dt, so the spawn rate follows the frame rate.
		if (_frameCount == 8) {
			_frameCount = 0;

			CCNode snow = buildSnowSprite();
			addChild(snow);

			_sprites.Add(snow);
		}

		// Loops over a copy, because removing from _sprites while iterating the list itself would
		// throw.
		foreach (CCNode snow in new List<CCNode>(_sprites)) {
			snow.update(dt);

			if (FloatUtils.Small(snow.positionY, -20f)) {
				snow.removeFromParent();
				_sprites.Remove(snow);
			}
		}
	}

	protected virtual CCNode buildSnowSprite()
	{
		return new SnowSprite();
	}
}

class SnowSprite : CCNode
{
	float _vy, _ay;
	float _vx, _ax;

	public SnowSprite()
	{
		BBFlashMovie mc = Flash.GetMovie("flashs/snow-swf.bytes", "SNOW");
		mc.play();
		addChild(mc.view);

		// Scale runs from 0.5 to 1.5 and also scales the speed: at s = 1 a flake starts falling 4
		// units per frame.
		float s = 0.5f + MathUtils.Random() * 1f;
		mc.view.scale = s;
		_vy = -4f * s;
		_ay = -(0.05f - MathUtils.Random() * 0.045f) * s;
		_vx = -2f * s;
		_ax = (-0.05f + MathUtils.Random() * 0.045f) * s;

		Vector2 size = CCDirector.sharedDirector.winSize;
		position = new Vector2(200f + MathUtils.Random() * CCDirector.sharedDirector.winSize.x, size.y + 50f);
	}

	public override void update(float dt)
	{
		_ay += 0.002f;
		if (FloatUtils.Big(_ay, 0.03f)) {
			_ay = -0.01f - MathUtils.Random() * 0.05f;
		}
		_vy += _ay;
		positionY += _vy;
		_vx += _ax;
		positionX += _vx;
	}
}
