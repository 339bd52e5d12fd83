/*
 * Replaces falling snow with drifting fire sprites by reusing SnowLayer's spawn-and-update loop
 * and only changing which sprite gets built. Each FireSprite plays its movie once and then removes
 * itself from its parent, so the layer must also drop it from its tracked list.
 */
using System.Collections.Generic;
using UnityEngine;

using BBGamelib;

public class FireGreyLayer : SnowLayer
{
	public FireGreyLayer()
	{
	}

	protected override CCNode buildSnowSprite()
	{
		return new FireSprite();
	}

	public override void removeChildAndCleanup(CCNode child, bool cleanup)
	{
		if (child is FireSprite) {
			// Keeps _sprites in step with the children whenever removal goes through this method,
			// so update never steps a removed sprite.
			_sprites.Remove(child);
		}
		
		base.removeChildAndCleanup(child, cleanup);
	}
}

class FireSprite : CCNode
{
	float _vy, _ay;
	float _vx, _ax;
		
	public FireSprite()
	{
		BBFlashMovie mc = Flash.GetMovie(Flash.WAVE_FIRE, "SNOW");
		mc.play(remove);
		addChild(mc.view);
		
		float s = 0.3f + MathUtils.Random() * 0.7f;
		mc.view.scale = s;
		_vy = -4f * s;
		_ay = -(0.05f - MathUtils.Random() * 0.045f) * s;
		_vx = (-2f + MathUtils.Random() * 4f) * s;
		_ax = (-0.05f + MathUtils.Random() * 0.045f) * s;
		
		Vector2 size = CCDirector.sharedDirector.winSize;
		position = new Vector2(100f + MathUtils.Random() * CCDirector.sharedDirector.winSize.x, size.y + 200f - MathUtils.Random() * size.y);
	}

	void remove(BBFlashMovie mv)
	{
		removeFromParent();
	}

	public override void update(float dt)
	{
		_ay += 0.002f;
		// The vertical acceleration rises by 0.002 each frame. Past 0.06 it resets to a random
		// value between -0.06 and -0.01, so the drift keeps swinging back.
		if (FloatUtils.Big(_ay, 0.06f)) {
			_ay = -0.01f - MathUtils.Random() * 0.05f;
		}
		_ax -= 0.002f;
		if (FloatUtils.Small(_ax, -0.06f)) {
			_ax = 0.01f + MathUtils.Random() * 0.05f;
		}
		_vy += _ay;
		positionY += _vy;
		_vx += _ax;
		positionX += _vx;
	}
}
