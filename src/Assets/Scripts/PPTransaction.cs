using System.Collections.Generic;
using UnityEngine;
using BBGamelib;

public delegate void GoSceneCallback();

public static class PPTransaction {
	private const float DURATION = 0.4f;
	// lower than every priority the game uses (0 and up), so nothing under the curtain is touched
	private const int TOUCH_PRIORITY = -1000;

	// curtains closed over a scene that may come back (pushScene); the next EndTransaction in that scene removes them
	private static List<Curtain> _closedCurtains = new List<Curtain>();

	/// <summary>
	/// Fades a black curtain in over the running scene, then calls cb. With no running scene, cb
	/// runs at once and no curtain is made.
	/// </summary>
	public static void StartTransaction(GoSceneCallback cb) {
		CCNode scene = CCDirector.sharedDirector.runningScene;
		if (scene == null) {
			if (cb != null) {
				cb();
			}
			return;
		}

		PPSound.Sound("ui-tran-close");

		Curtain curtain = new Curtain();
		curtain.opacity = 0;
		// The int.MaxValue z-order keeps the curtain above every other child of the scene.
		scene.addChild(curtain, int.MaxValue);
		curtain.runAction(CCSequence.Actions(
			new CCFadeIn(DURATION),
			new CCCallBlock(() => {
				// The curtain is recorded only once it is fully opaque, so the next EndTransaction
				// in the scene it covers can take it away.
				_closedCurtains.Add(curtain);
				if (cb != null) {
					cb();
				}
			})
			));
	}

	/// <summary>
	/// Takes away every closed curtain under node's root, then fades a fresh opaque curtain out
	/// over node.
	/// </summary>
	public static void EndTransaction(CCNode node, GoSceneCallback cb = null) {
		CCNode root = Curtain.RootOf(node);
		// This loops over a copy because removing a curtain can run its cleanup, which takes it
		// out of _closedCurtains.
		foreach (Curtain closed in _closedCurtains.ToArray()) {
			if (Curtain.RootOf(closed) == root) {
				closed.removeFromParent();
			}
		}

		Curtain curtain = new Curtain();
		// It starts fully opaque so the fade-out picks up where the closing curtain left off.
		curtain.opacity = 255;
		node.addChild(curtain, int.MaxValue);
		curtain.runAction(CCSequence.Actions(
			new CCFadeOut(DURATION),
			new CCCallBlock(() => {
				curtain.removeFromParent();
				if (cb != null) {
					cb();
				}
			})
			));
	}

	class Curtain : CCLayerRGBA {
		public Curtain() {
			nameInHierarchy = "transaction";
			contentSize = CCDirector.sharedDirector.winSize;
			color = Color.black;

			isTouchEnabled = true;
			touchMode = kCCTouchesMode.OneByOne;
			touchPriority = TOUCH_PRIORITY;
		}

		/// <summary>
		/// Walks up the parents to the topmost node. For a node on stage, that is its scene.
		/// </summary>
		public static CCNode RootOf(CCNode node) {
			while (node.parent != null) {
				node = node.parent;
			}
			return node;
		}

		public override bool ccTouchBegan(UITouch touch) {
			// a curtain left on a scene that another scene was pushed over holds no touch
			return RootOf(this) == CCDirector.sharedDirector.runningScene;
		}

		public override void cleanup() {
			_closedCurtains.Remove(this);
			base.cleanup();
		}
	}
}
