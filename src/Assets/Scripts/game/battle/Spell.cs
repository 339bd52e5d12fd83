/*
 * Holds one castable spell, read once from the spells table of the loaded game data, and plays its
 * effect on a monster. castOnMonster runs one effect per spell, in a fixed order: a buff, else a
 * resurrection, else a damaging shot. The overload that takes a grid serves only the teleport
 * spell. The movie-based paths put a non-looping movie on the map's effects layer and move it with
 * the target every frame. They act when the movie reaches the frame labelled "ac". Sound names and
 * effect strength both derive from the spell id and the caster's power.
 */
using UnityEngine;
using BBGamelib;
using SimpleJSON;
using BBGamelib.net.sf_http;
using game.model;

namespace game.battle
{
	public class Spell
	{
		private string _id;
		private JSONNode _asset;
		private string _name;
		private int _manaCost;
		private bool _mustHasDead;
		private bool _mustAlive;
		private bool _applyableToHeroMonster;
		private bool _applyableToEnemyMonster;
		private bool _needChooseEmptyGrid;
		private bool _shake;//震动地图
		private string _icoMc;
		private string _buffOnTarget;
		private int _power;//魔法攻击力
		private string _shootOnTarget;
		private string _resurrectOnTarget;
		private float _delay;
		/// <summary>
		/// An empty buff, resurrectOnTarget or shootOnTarget value means the spell has no such
		/// effect. castOnMonster chooses its path by which of these are non-empty.
		/// </summary>
		public Spell (string spellId)
		{
			this._id = spellId;
			JSONNode spell = DataManager.Instance.asset ["spells"] [spellId];
			this._name = spell ["name"].Value;
			this._manaCost = spell ["mana"].AsInt;
			this._mustHasDead = spell ["mustHasDead"].AsBool;
			this._mustAlive = spell ["mustAlive"].AsBool;
			this._applyableToHeroMonster = spell ["applyableToHeroMonster"].AsBool;
			this._applyableToEnemyMonster = spell ["applyableToEnemyMonster"].AsBool;
			this._needChooseEmptyGrid = spell ["needChooseEmptyGrid"].AsBool;
			this._shake = spell ["shake"].AsBool;
			this._icoMc = spell ["ico"].Value;
			this._buffOnTarget = spell ["buff"].Value;
			this._power = spell ["power"].AsInt;
			this._shootOnTarget = spell ["shootOnTarget"].Value;
			this._resurrectOnTarget = spell ["resurrectOnTarget"].Value;
			// The delay is the mana cost as a float, so a spell costing 5 mana reports a delay of
			// 5.0.
			this._delay = (float)this._manaCost;
			this._asset = spell;
		}
		
		public string id{
			get{ return _id;}
		}
		public string name{
			get{return _name;}
		}
		public int manaCost{
			get{return _manaCost;}
		}
		public bool mustHasDead{
			get{return _mustHasDead;}
		}
		public bool mustAlive{
			get{return _mustAlive;}
		}
		public bool applyableToHeroMonster{
			get{return _applyableToHeroMonster;}
		}
		public bool applyableToEnemyMonster{
			get{return _applyableToEnemyMonster;}
		}
		public bool needChooseEmptyGrid{
			get{return _needChooseEmptyGrid;}
		}
		public float delay{
			get{ return _delay;}
		}
		
		public JSONNode asset{
			get{ return _asset;}
		}
		
		/// <summary>
		/// The icon is frozen on its first frame and carries this Spell and its id on its view.
		/// This lets a touch handler on the icon recover which spell was picked.
		/// </summary>
		public BBFlashMovie createIco()
		{
			BBFlashMovie as_sample = Flash.GetMovie (Flash.UI_SAMPLE, _icoMc);
			as_sample.gotoAndStop(0);
			as_sample.view.userObject = this;
			as_sample.view.userTag = _id;
			return as_sample;
		}
		
		/// <summary>
		/// Only one effect runs even if the data sets several. A spell with both a buff and
		/// shootOnTarget goes through addBuffOnTarget, which uses the shot only as the carrier
		/// movie. With none of them set, the call does nothing.
		/// </summary>
		public void castOnMonster(Map map, int heroPower, Monster mon)
		{
			if(!string.IsNullOrEmpty(_buffOnTarget)){
				addBuffOnTarget(map, heroPower, mon);
				return;
			}
			
			if(!string.IsNullOrEmpty(_resurrectOnTarget)){
				resurrectOnMonster(map, heroPower, mon);
				return;
			}
			
			if(!string.IsNullOrEmpty(_shootOnTarget)){
				shootOnMonster(map, heroPower, mon);
				return;
			}
		}
		
		/// <summary>
		/// Any id other than "teleport" is ignored. The monster fades out over 0.3 s while the
		/// first movie plays at its old spot. The monster is moved and faded back in only when that
		/// movie ends. The map is resumed only after the second movie ends.
		/// </summary>
		public void castOnMonster(Map map, int heroPower, Monster mon, Grid emptyGrid)
		{
			if(_id == "teleport"){
				soundA();
				BBFlashMovie teleportA = Flash.GetMovie(Flash.SPELLS, "chuansongA");
				teleportA.loop = false;
				teleportA.view.position = mon.view.position;
				map.sfxLayer.addChild(teleportA.view);
				teleportA.play((a)=>{
					soundB();
					teleportA.view.removeFromParent();
					// The old tiles are cleared before placing on emptyGrid. mon.view.position is
					// read after placement, so the second movie appears at the new spot.
					map.placementLayer.clearMonsterTiles(mon);
					map.placementLayer.placeMonster(mon, emptyGrid);
					mon.resetTarget();
				
					BBFlashMovie teleportB = Flash.GetMovie(Flash.SPELLS, "chuansongB");
					teleportB.loop = false;
					teleportB.view.position = mon.view.position;
					map.sfxLayer.addChild(teleportB.view);
					teleportB.play((b)=>{
						teleportB.view.removeFromParent();
						map.resume();
					});
					mon.view.runAction(new CCFadeIn(0.3f));
					return;
				});
				
				mon.view.runAction(new CCFadeOut(0.3f));
			}
		}
		
		private void resurrectOnMonster(Map map, int heroPower, Monster mon)
		{
			soundA();
			BBFlashMovie bullet = Flash.GetMovie(Flash.SPELLS, _resurrectOnTarget);
			bullet.loop = false;
			// A monster with isEvil gets a horizontally mirrored movie.
			if(mon.isEvil){
				bullet.view.scaleX = -1;
			}
			bullet.view.position = getBulletPosition(mon);
			map.sfxLayer.addChild(bullet.view);
			
			bullet.frameEventMode = kFrameEventMode.EveryFrame;
			// This per-frame listener keeps the movie pinned to the monster's current position, so
			// it tracks a monster that moves during playback.
			bullet.addFrameEventListener(this, (obj)=>{
				if(bullet == obj){
					bullet.view.position = getBulletPosition(mon);
				}
				return;
			});
			
			bullet.play((a)=>{
				bullet.removeFrameEventListener(this);
				bullet.view.removeFromParent();
				return;
			});
			
			bullet.tweenMode = kTweenMode.SkipNoLabelFrames;
			bullet.addFrameEventListener(this, (obj)=>{
				if(obj == bullet && bullet.currentLabel == "ac"){
					soundB();
					// All operands are int, so the division truncates before RoundToInt sees it.
					// For example, _power 100 and heroPower 50 give 5000 / 60 = 83.
					int power = Mathf.RoundToInt(_power * heroPower / 60);
					mon.resurrect(power);
				}
				return;
			});
		}
		
		private void shootOnMonster(Map map, int heroPower, Monster mon)
		{
			soundA();
			BBFlashMovie bullet = Flash.GetMovie(Flash.SPELLS, _shootOnTarget);
			bullet.loop = false;
			if(mon.isEvil){
				bullet.view.scaleX = -1;
			}
			bullet.view.position = getBulletPosition(mon);
			map.sfxLayer.addChild(bullet.view);
			
			bullet.frameEventMode = kFrameEventMode.EveryFrame;
			bullet.addFrameEventListener(this, (obj)=>{
				if(bullet == obj){
					bullet.view.position = getBulletPosition(mon);
					// The hit, the optional shake and the crater all happen on the frame labelled
					// "ac". They use the same integer power scaling as resurrectOnMonster.
					if(bullet.currentLabel == "ac"){
						soundB();
						int power = Mathf.RoundToInt(_power * heroPower / 60);
						mon.takeDamage(this, power);
						mon.playAttackedMovie();
						if(_shake){
							map.runAction(new CCShake(0.3f, new Vector2(40, 0)));
						}
						// Only the two fireball ids leave a crater movie on the ground layer. It
						// is placed where the bullet is on that frame and removed by onMcEnd when
						// it finishes.
						if(_id == "fireball" || _id == "boss-fireball"){
							BBFlashMovie fireGround = Flash.GetMovie(Flash.SPELLS, "huoqiukeng");
							fireGround.loop = false;
							fireGround.play(onMcEnd);
							fireGround.view.position = bullet.view.position;
							map.sfxOnGroudLayer.addChild(fireGround.view);
						}
					}
				}
				return;
			});
			
			bullet.play((a)=>{
				bullet.removeFrameEventListener(this);
				bullet.view.removeFromParent();
				return;
			});
		}
		
		private void addBuffOnTarget(Map map, int heroPower, Monster mon)
		{
			//没有子弹类型的技能直接加buff就好
			if(string.IsNullOrEmpty(_shootOnTarget)){
				sound();
				addBuff(mon, heroPower);
				return;
			}
			
			soundA();
			BBFlashMovie bullet = Flash.GetMovie(Flash.SPELLS, _shootOnTarget);
			bullet.loop = false;
			if(mon.isEvil){
				bullet.view.scaleX = -1;
			}
			bullet.view.position = getBulletPosition(mon);
			map.sfxLayer.addChild(bullet.view);
			
			bullet.frameEventMode = kFrameEventMode.EveryFrame;
			bullet.addFrameEventListener(this, (obj)=>{
				if(bullet == obj){
					bullet.view.position = getBulletPosition(mon);
				}
				return;
			});
			
			bullet.play((a)=>{
				bullet.removeFrameEventListener(this);
				bullet.view.removeFromParent();
				return;
			});
			
			// A carrier movie with no "ac" label would never trigger the listener below. So the
			// buff is applied at once while the movie still plays out.
			if(bullet.getFrame("ac") == -1){
				addBuff(mon, heroPower);
				return;
			}
			
			bullet.addFrameEventListener(this, (obj)=>{
				if(obj == bullet && bullet.currentLabel == "ac"){
					soundB();
					addBuff(mon, heroPower);
					if(_shake){
						map.runAction(new CCShake(0.3f, new Vector2(40, 0)));
					}
				}
				return;
			});
		}
			
		
		private void sound()
		{
			// The id is normalised by dropping "boss-" and "Ex", so boss and Ex variants share
			// sounds. For example, "boss-fireballEx" plays "spell-fireball".
			string soundId = _id.Replace("boss-", string.Empty);
			soundId = soundId.Replace("Ex", string.Empty);
			PPSound.Sound(string.Format ("spell-{0}", soundId));
		}
		
		private void soundA()
		{
			string soundId = _id.Replace("boss-", string.Empty);
			soundId = soundId.Replace("Ex", string.Empty);
			PPSound.Sound(string.Format ("spell-{0}A", soundId));
		}
		
		private void soundB()
		{
			// Any id containing "lightning" plays only its A sound and skips this one.
			if(_id.Contains("lightning")){return;}
			string soundId = _id.Replace("boss-", string.Empty);
			soundId = soundId.Replace("Ex", string.Empty);
			PPSound.Sound(string.Format ("spell-{0}B", soundId));
		}
		
		private void addBuff(Monster mon, int heroPower){
			//添加buff
			if(mon.isDragonScales || mon.isImmune){
				BBFlashMovie sfx = null;
				if(mon.isDragonScales){
					sfx = Flash.GetMovie(Flash.BATTLE, "long_ilA");
				}
				else{
					sfx = Flash.GetMovie(Flash.SPELLS, "mofadun");
				}
				
				sfx.loop = false;
				sfx.play((a)=>{
					sfx.view.removeFromParent();
				});
				// The effect is scaled so its height is the monster's height plus 70; a 130-high
				// monster and a 100-high movie give scale 2.0. It is then mirrored by movieScaleX
				// and raised to about mid-height.
				float scaleY = (mon.viewBounds.size.y + 70) / sfx.bounds.size.y;
				sfx.view.scale = scaleY;
				sfx.view.scaleX *= mon.movieScaleX;
				sfx.view.positionY += mon.viewBounds.size.y / 2 - 10;
				mon.view.addChild(sfx.view, Monster.Z_TEMP);
			}
			else{
				// Recasting a buff the monster already carries resets that buff with the new
				// heroPower instead of adding a second copy.
				foreach(Buff b in mon.buffs){
					if(b.buffId == _buffOnTarget){
						b.reset(heroPower);
						return;
					}
				}
				Buff buff = new Buff(_buffOnTarget, heroPower, mon);
				mon.addBuff(buff);
			}
		}

		private bool chooseEmptyGrid(Map map, Grid grid, Monster mon)
		{
			return false;
		}

		private Vector2 getBulletPosition(Monster mon)
		{
			Vector2 p = mon.view.position;
			// Berserk movies sit at mid-height minus 20, and resurrect movies sit 30 above
			// mid-height. Every other id uses the monster's position unchanged.
			if(_id == "berserk" || _id == "boss-berserk"){
				p.y += mon.viewBounds.size.y / 2 - 20;
			}
			else if(_id == "resurrect" || _id == "boss-resurrect"){
				p.y += mon.viewBounds.size.y / 2 + 30;
			}
			return p;
		}
		
		private void onMcEnd(BBFlashMovie mc)
		{
			mc.view.removeFromParent();
		}
	}
}
