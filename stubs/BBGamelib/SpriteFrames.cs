// Stand-in for BBGamelib (not the real engine): the sprite-frame cache; the atlases are missing art, so every frame is a blank placeholder.
using System.Collections.Generic;
using UnityEngine;

namespace BBGamelib {
public class CCSpriteFrameCache {
	private static readonly CCSpriteFrameCache _shared = new CCSpriteFrameCache();

	public static CCSpriteFrameCache sharedSpriteFrameCache {
		get { return _shared; }
	}

	private HashSet<string> _atlases = new HashSet<string>();
	private Dictionary<string, CCSpriteFrame> _frames = new Dictionary<string, CCSpriteFrame>();

	public void addSpriteFramesWithFile(string atlasPath) {
		_atlases.Add(atlasPath);
	}

	public void removeSpriteFramesFromFile(string atlasPath) {
		_atlases.Remove(atlasPath);
	}

	public CCSpriteFrame spriteFrameByName(string name) {
		CCSpriteFrame frame;
		// Any name gives a frame here, made once and kept per name; cocos2d gives null for a name
		// that no loaded atlas holds.
		if (!_frames.TryGetValue(name, out frame)) {
			frame = new CCSpriteFrame(name);
			_frames[name] = frame;
		}
		return frame;
	}
}

public class CCSpriteFrame {
	public string name { get; private set; }
	public Vector2 size { get; private set; }
	public Sprite sprite { get; private set; }
	public bool rotated { get { return false; } }

	internal CCSpriteFrame(string name) {
		this.name = name;
		size = Placeholder.Size;
		sprite = new Sprite(new Rect(0, 0, Placeholder.Size.x, Placeholder.Size.y));
	}
}

}
