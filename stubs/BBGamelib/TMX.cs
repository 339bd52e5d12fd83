// Stand-in for BBGamelib (not the real engine): the TMX map parser, standard Tiled XML read with System.Xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace BBGamelib {
public static class CCTMXParser {
	public static CCTMXMap Parse(string path, object unused) {
		string text = FileUtils.ReadTextFileFromResources(path);
		if (text == null)
			throw new FileNotFoundException("TMX map not found in Resources: " + path, path);
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return new CCTMXMap(doc.DocumentElement);
	}

	internal static int IntAttr(XmlElement e, string name) {
		return int.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
	}

	internal static float FloatAttr(XmlElement e, string name) {
		string s = e.GetAttribute(name);
		return s.Length == 0 ? 0 : float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	// The top bits of a gid are Tiled's flip flags.
	internal static int Gid(string s) {
		return (int)(uint.Parse(s.Trim(), CultureInfo.InvariantCulture) & 0x1FFFFFFF);
	}

	internal static Dictionary<string, string> ReadProperties(XmlElement owner) {
		Dictionary<string, string> properties = new Dictionary<string, string>();
		XmlElement list = owner["properties"];
		if (list == null)
			return properties;
		foreach (XmlElement p in list.SelectNodes("property")) {
			string value = p.HasAttribute("value") ? p.GetAttribute("value") : p.InnerText;
			properties[p.GetAttribute("name")] = value;
		}
		return properties;
	}

	internal static string Lookup(Dictionary<string, string> properties, string name) {
		string value = null;
		if (properties != null)
			properties.TryGetValue(name, out value);
		return value;
	}
}

public class CCTMXMap {
	private int _tileWidth;
	private int _tileHeight;
	private Dictionary<string, string> _properties;
	private Dictionary<int, string> _files = new Dictionary<int, string>();
	private Dictionary<string, CCTMXLayer> _layers = new Dictionary<string, CCTMXLayer>();
	private Dictionary<string, CCTMXObjectGroup> _groups = new Dictionary<string, CCTMXObjectGroup>();

	public int rows { get; private set; }
	public int cols { get; private set; }

	internal CCTMXMap(XmlElement map) {
		if (map.Name != "map")
			throw new FormatException("not a TMX map: the root is <" + map.Name + ">");
		cols = CCTMXParser.IntAttr(map, "width");
		rows = CCTMXParser.IntAttr(map, "height");
		_tileWidth = CCTMXParser.IntAttr(map, "tilewidth");
		_tileHeight = CCTMXParser.IntAttr(map, "tileheight");
		_properties = CCTMXParser.ReadProperties(map);
		foreach (XmlElement e in map.SelectNodes("tileset"))
			readTileset(e);
		foreach (XmlElement e in map.SelectNodes("layer"))
			readLayer(e);
		foreach (XmlElement e in map.SelectNodes("objectgroup"))
			readObjectGroup(e);
	}

	public string getProperty(string name) {
		return CCTMXParser.Lookup(_properties, name);
	}

	public CCTMXLayer getTiledLayer(string name) {
		CCTMXLayer layer;
		_layers.TryGetValue(name, out layer);
		return layer;
	}

	public CCTMXObjectGroup getObjectGroup(string name) {
		CCTMXObjectGroup group;
		_groups.TryGetValue(name, out group);
		return group;
	}

	void readTileset(XmlElement tileset) {
		if (tileset.HasAttribute("source"))
			throw new NotSupportedException("external tilesets are not supported: " + tileset.GetAttribute("source"));
		int firstgid = CCTMXParser.IntAttr(tileset, "firstgid");
		foreach (XmlElement tile in tileset.SelectNodes("tile")) {
			XmlElement image = tile["image"];
			if (image != null)
				_files[firstgid + CCTMXParser.IntAttr(tile, "id")] = Path.GetFileName(image.GetAttribute("source"));
		}
	}

	string fileOf(int gid) {
		string file;
		_files.TryGetValue(gid, out file);
		return file;
	}

	void readLayer(XmlElement layer) {
		XmlElement data = layer["data"];
		if (data == null || data.GetAttribute("encoding") != "csv")
			throw new NotSupportedException("layer " + layer.GetAttribute("name") + ": only <data encoding=\"csv\"> is supported");
		string[] cells = data.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		if (cells.Length != rows * cols)
			throw new FormatException("layer " + layer.GetAttribute("name") + ": " + cells.Length + " cells for a " + cols + "x" + rows + " map");
		CCTMXTile[][] tiles = new CCTMXTile[rows][];
		for (int r = 0; r < rows; r++) {
			tiles[r] = new CCTMXTile[cols];
			for (int c = 0; c < cols; c++) {
				int gid = CCTMXParser.Gid(cells[r * cols + c]);
				if (gid != 0)
					tiles[r][c] = new CCTMXTile(r, c, fileOf(gid), null);
			}
		}
		_layers[layer.GetAttribute("name")] = new CCTMXLayer(tiles);
	}

	// Only tile objects (with a gid) are kept; Tiled places them by their bottom-left corner.
	void readObjectGroup(XmlElement group) {
		List<CCTMXTile> objects = new List<CCTMXTile>();
		foreach (XmlElement o in group.SelectNodes("object")) {
			if (!o.HasAttribute("gid"))
				continue;
			int gid = CCTMXParser.Gid(o.GetAttribute("gid"));
			float x = CCTMXParser.FloatAttr(o, "x");
			float y = CCTMXParser.FloatAttr(o, "y");
			int col = (int)Math.Floor(x / _tileWidth);
			int row = (int)Math.Ceiling(y / _tileHeight) - 1;
			objects.Add(new CCTMXTile(row, col, fileOf(gid), CCTMXParser.ReadProperties(o)));
		}
		_groups[group.GetAttribute("name")] = new CCTMXObjectGroup(objects);
	}
}

public class CCTMXLayer {
	public CCTMXTile[][] tiles { get; private set; }

	internal CCTMXLayer(CCTMXTile[][] tiles) {
		this.tiles = tiles;
	}
}

public class CCTMXObjectGroup {
	public List<CCTMXTile> objects { get; private set; }

	internal CCTMXObjectGroup(List<CCTMXTile> objects) {
		this.objects = objects;
	}
}

public class CCTMXTile {
	private Dictionary<string, string> _properties;

	public int row { get; private set; }
	public int col { get; private set; }
	public string file { get; private set; }

	internal CCTMXTile(int row, int col, string file, Dictionary<string, string> properties) {
		this.row = row;
		this.col = col;
		this.file = file;
		_properties = properties;
	}

	public string getProperty(string name) {
		return CCTMXParser.Lookup(_properties, name);
	}
}

}
