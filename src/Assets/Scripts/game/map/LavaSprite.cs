/*
 * Wraps a one-shot movie that replays after random pauses until hidden. playWithDelay queues a
 * wait followed by play, the movie's end callback queues the next wait, and hide cancels any
 * pending wait and stops the movie.
 */
using System;

using UnityEngine;

using BBGamelib;

namespace game.map
{
	public class LavaSprite : CCNode
	{
		private BBFlashMovie _mc;
		private CCAction _playDelayAction;
		private float _delay;

		public LavaSprite (string flash,string mc)
		{
			_mc = Flash.GetMovie(flash,mc);
			_mc.loop = false;
			addChild(_mc.view);
		}
		
		public void playWithDelay(){
			// This guard allows at most one pending wait, so repeated calls do not stack.
			if(_playDelayAction == null){
				_playDelayAction = CCSequence.Actions(new CCDelayTime(UnityEngine.Random.Range(0,50)),new CCCallBlock(play));
				runAction(_playDelayAction);
			}
		}
		
		public void play(){
			_mc.play(onLavaMcEnd);
			_mc.view.visible = true;
			_playDelayAction = null;
		}
		
		private void onLavaMcEnd (BBFlashMovie mc)
		{
			playWithDelay();
		}
		
		public void hide(){
			stopAction(_playDelayAction);
			_playDelayAction = null;
			
			_mc.stop();
			_mc.view.visible = false;
		}
		
	}
}
