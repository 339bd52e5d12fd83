/*
 * Assembles the battlefield node tree and owns the hero, the monster layer and both spell layers.
 * Children are added in draw order: land, bottom banner at z 2, ground spells, monsters, the touch
 * control, then the upper spell layer. The hero's view sits inside the monster layer, so the hero
 * and monsters share z ordering by line. The monster layer is raised by a resolution-dependent
 * content offset, which getLineY also uses.
 */
using System;

using UnityEngine;
using BBGamelib;

using game.model;

namespace game.minigame
{
    public class DEFMap : CCNodeRGBA
    {
        private DEFHero _hero;
        private DEFMonLayer _monstersLayer;
        private DEFSpellsLayer _spellsLayer;
        private CCNodeRGBA _spellsLayerOnGround;
        
        private float _contentOffsetY;
        
        public DEFMap (Theme theme)
        {
            cascadeColorEnabled = true;
            
            Vector2 wsize = CCDirector.sharedDirector.winSize;
            
            CCNode land = generateLand(theme);
            addChild(land);
            
            CCNode bottomBanner = generateBottomBanner(theme);
            addChild(bottomBanner, 2);
            
            _spellsLayerOnGround = new CCNodeRGBA();
            addChild(_spellsLayerOnGround);
            
            _monstersLayer = new DEFMonLayer(this);
            addChild(_monstersLayer);
            
            _hero = new DEFHero(this);
            _hero.wait();
            // Adding the view here lets zOrder 5 - line sort the hero among monsters.
            _monstersLayer.addChild(_hero.view);

            DEFHeroControl heroControl = new DEFHeroControl(_hero);
            addChild(heroControl);
            
            _spellsLayer = new DEFSpellsLayer(this);
            addChild(_spellsLayer);
            
            bottomBanner.position = new Vector2(wsize.x / 2, 0);
            bottomBanner.positionY = 15;
            // Offset of the monster layer from the map bottom: 65, or 155 on 1024x768, where the
            // banner sits at 100 instead of 15.
            _contentOffsetY = 65;
            if (Resolution.Type == kResolution.k1024x768) {
                bottomBanner.positionY = 100;
                _contentOffsetY = 155;
            }
            
            _monstersLayer.position = new Vector2(0, _contentOffsetY);
        }
        
        public DEFHero heroLayer {
            get { return _hero; }
        }

        public DEFMonLayer monstersLayer {
            get { return _monstersLayer; }
        }
        
        public CCNodeRGBA spellsLayerOnGround {
            get { return _spellsLayerOnGround; }
        }
        
        public DEFSpellsLayer spellsLayer {
            get { return _spellsLayer; }
        }
        
        protected CCNode generateLand (Theme theme)
        {
            Vector2 wsize = CCDirector.sharedDirector.winSize;
            
            CCNode rootNode = new DEFLandLayer();
            rootNode.nameInHierarchy = "Land";
            rootNode.position = wsize * 0.5f;
            
            // Background named by theme, scaled to the window width and anchored at its bottom
            // centre.
            CCSprite sp = new CCSprite(string.Format("warbg_{0}.png", theme.name));
            sp.anchorPoint = new Vector2(0.5f, 0);
            sp.scale = wsize.x / sp.contentSize.x;
            if (Resolution.Type == kResolution.k1024x768) {
                // The bottom edge is placed at window height minus the sprite's unscaled height
                // plus 20 on 1024x768; otherwise plus 10, with the whole land node lowered by 20.
                sp.position = rootNode.convertToNodeSpace(new Vector2(wsize.x / 2, wsize.y - sp.contentSize.y + 20));
            } else {
                rootNode.positionY -= 20;
                sp.position = rootNode.convertToNodeSpace(new Vector2(wsize.x / 2, wsize.y - sp.contentSize.y + 10));
            }
            rootNode.addChild(sp);
            
            return rootNode;
        }
        
        protected CCNode generateBottomBanner (Theme theme)
        {
            CCNode root = game.battle.Banner.BottomBanner(theme);
            root.nameInHierarchy = "BottomBanner";
            return root;
        }
        
        public float getLineY (int line)
        {
            float y = line * 100 + _contentOffsetY;
            return y;
        }
    }
}
