/*
 * Classifies the window's aspect ratio. Ratios of about 1.765 or more are k1136x640 (1920×1080 is
 * 1.778). Ratios within 0.01 of 4:3 are k1024x768. Everything else is k960x640.
 */
using UnityEngine;
using BBGamelib;

public enum kResolution {
	k960x640,
	k1136x640,
	k1024x768,
}

public static class Resolution {
	public static kResolution Type {
		get {
			Vector2 size = CCDirector.sharedDirector.winSize;
			float aspect = size.x / size.y;
			if (aspect >= 1136f / 640f - 0.01f) {
				return kResolution.k1136x640;
			}
			if (Mathf.Abs(aspect - 4f / 3f) < 0.01f) {
				return kResolution.k1024x768;
			}
			return kResolution.k960x640;
		}
	}
}
