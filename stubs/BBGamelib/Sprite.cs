// Stand-in for BBGamelib (not the real engine): sprites and text labels; nothing is drawn, but each has a size so it can be laid out and touched.
using UnityEngine;

namespace BBGamelib
{
	public enum CCTextAlignment
	{
		Left,
		Center,
		Right,
	}

	public enum CCVerticalTextAlignment
	{
		Top,
		Center,
		Bottom,
	}

	public class CCSprite : CCNodeRGBA
	{
		public bool flipX;

		// the name is a sprite frame or an image file; both are missing art, so it gets the placeholder frame's size
		public CCSprite(string name)
		{
			nameInHierarchy = name;
			anchorPoint = new Vector2(0.5f, 0.5f);
			contentSize = CCSpriteFrameCache.sharedSpriteFrameCache.spriteFrameByName(name).size;
		}
	}

	public class CCLabelTTF : CCNodeRGBA
	{
		string _text;
		float _fontSize;
		Vector2 _dimensions;

		public CCTextAlignment horizontalAlignment;
		public CCVerticalTextAlignment verticalAlignment;

		public CCLabelTTF(string text, string fontName, float fontSize)
		{
			_fontSize = fontSize;
			anchorPoint = new Vector2(0.5f, 0.5f);
			this.text = text;
		}

		public string text {
			get { return _text; }
			set {
				_text = value ?? "";
				measure();
			}
		}

		public Vector2 dimensions {
			get { return _dimensions; }
			set {
				_dimensions = value;
				measure();
			}
		}

		// no font is rendered: the size is that of a plain monospaced text, or the wrap box when one is set
		void measure()
		{
			if (_dimensions.x > 0 && _dimensions.y > 0) {
				contentSize = _dimensions;
				return;
			}
			var lines = _text.Split('\n');
			int longest = 0;
			foreach (var line in lines) {
				longest = Mathf.Max(longest, line.Length);
			}
			contentSize = new Vector2(longest * _fontSize * 0.6f, lines.Length * _fontSize * 1.2f);
		}
	}
}
