/*
 * Draws a string as a row of sprites, one per character, whose frames are named
 * "<fontName>-<char>.png". Sprites are reused through a pool keyed by frame name. Changing text or
 * fontName recycles every current sprite into the pool, then lays the new characters out left to
 * right and sets contentSize to their total width and tallest height. Recycled sprites stay
 * children, hidden and reset.
 */
using System.Collections.Generic;
using UnityEngine;
using BBGamelib;

[AddComponentMenu("")]
public class BitmapLabel : CCNodeRGBA
{
	private string _fontName;
	private string _text;
	private List<CCSprite> _currentChars;
	
	private Dictionary<string, List<CCSprite>> _caches;
	
	public BitmapLabel(string aText, string fontName)
	{
		_fontName = fontName;

		// The pool and the character list must exist before text is assigned, because the setter
		// lays out immediately.
		_caches = new Dictionary<string, List<CCSprite>>();
		
		_currentChars = new List<CCSprite>();
		text = aText;
		anchorPoint = new Vector2(0.5f, 0.5f);
		cascadeColorEnabled = true;
		cascadeOpacityEnabled = true;
		opacityModifyRGB = true;
	}

	public string fontName
	{
		get { return _fontName; }
		set
		{
			if (_fontName != value) {
				_fontName = value;
				this.updateText();
			}
		}
	}

	public string text
	{
		get { return _text; }
		set
		{
			if (value != _text) {
				_text = value;
				updateText();
			}
		}
	}
	
	private void updateText()
	{
		foreach (var spt in _currentChars) {
			recycleChar(spt);
		}
		
		_currentChars.Clear();
		
		float width = 0f;
		float height = 0f;
		var chars = _text.ToCharArray();
		for (int i = 0, count = _text.Length; i < count; i++) {
			string charName;
			var ch = chars[i];
			// Punctuation maps to named frames. A space uses the "1" glyph for its width and is
			// then hidden. Example: "1:2" uses font-1.png, font-cln.png and font-2.png.
			switch (ch) {
			case ':':
				charName = "cln";
				break;
			case '-':
				charName = "minus";
				break;
			case '+':
				charName = "plus";
				break;
			case 'x':
				charName = "multiplication";
				break;
			case '/':
				charName = "slash";
				break;
			case '.':
				charName = "dot";
				break;
			case '%':
				charName = "percent";
				break;
			case ' ':
				charName = "1";
				break;
			default:
				charName = ch.ToString();
				break;
			}
			
			var spt = takeChar(charName);
			spt.position = new Vector2(width, 0);
			spt.opacity = this.opacity;
			height = Mathf.Max(spt.contentSize.y, height);
			// Each sprite is anchored at its bottom-left, so advancing by its width packs the
			// sprites edge to edge.
			width += spt.contentSize.x;
			if (ch == ' '){
				spt.visible = false;
			}
			_currentChars.Add(spt);
		}
		
		contentSize = new Vector2(width, height);
	}
	
	/// <summary>
	/// Takes the first pooled sprite for this frame, or creates one and adds it as a child. Tagging
	/// it with the frame name lets recycleChar file it back into the right pool.
	/// </summary>
	private CCSprite takeChar(string charName)
	{
		charName = string.Format("{0}-{1}.png", _fontName, charName);
		
		List<CCSprite> chars = null;
		if (_caches.TryGetValue(charName, out chars) && chars.Count > 0) {
			var spt = chars[0];
			spt.visible = true;
			spt.userTag = charName;
			spt.anchorPoint = Vector2.zero;
			chars.RemoveAt(0);
			return spt;
		}
		
		var newSpt = new CCSprite(charName);
		newSpt.visible = true;
		newSpt.userTag = charName;
		newSpt.anchorPoint = Vector2.zero;
		addChild(newSpt);
		return newSpt;
	}
	
	private void recycleChar(CCSprite spt)
	{
		string charName = spt.userTag;
		
		List<CCSprite> chars;
		if (!_caches.TryGetValue(charName, out chars)) {
			chars = new List<CCSprite>();
			_caches[charName] = chars;
		}
		
		spt.visible = false;
		spt.position = Vector2.zero;
		spt.scale = 1.0f;
		spt.opacity = 255;
		spt.rotation = 0.0f;
		chars.Add(spt);
	}

	public override bool opacityModifyRGB {
		get {
			return base.opacityModifyRGB;
		}
		set {
			base.opacityModifyRGB = value;
		}
	}
}
