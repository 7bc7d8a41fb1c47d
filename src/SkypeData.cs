/*
 * Reads one intro's description from an XML config. FromConfig loads the document and takes its
 * "intro" element, and the private constructor reads the scene name, an optional background,
 * movie, sequence of sound items and slideshow images. Assets are loaded through AssetBundles.
 * Optional nodes that are missing leave null, zero or an empty list. Duration is filled last, from
 * the loaded item sounds.
 */
using System.Collections.Generic;
using System.Xml;
using Zenmetor.AssetBundles;

using UnityEngine;


public class SkypeData
{
	/// <summary>
	/// One sequence entry: the clip named by the "sound" attribute and the subtitle text from
	/// "sub".
	/// </summary>
	private class Item
	{
		public AudioClip _sound;
		public string _text;

		public Item(XmlNode node)
		{
			_sound = (AssetBundles.Load(XmlHelper.GetStringAttribute(node, "sound"))) as AudioClip;
			_text = XmlHelper.GetStringAttribute(node, "sub");
		}
	}

	private string _scene;
	private float _duration;

	private float _slideShowPeriod;
	private Texture2D _background;
	private string _movieFilename;
	private List<Item> _items = new List<Item>();
	private List<Texture2D> _images = new List<Texture2D>();

	private SkypeData(XmlNode root)
	{
		_scene = XmlHelper.GetStringAttribute(root["scene"], "name");

		LoadBackgroundNode(root);
		LoadMovieNode(root);
		LoadSequence(root);

		XmlNode imagesNode = root["images"];
		if (imagesNode != null)
		{
			_slideShowPeriod = XmlHelper.GetFloatAttribute(imagesNode, "period");
			XmlNodeList imageNodeList = imagesNode.SelectNodes("image");
			foreach (XmlNode imageNode in imageNodeList)
			{
				string src = XmlHelper.GetStringAttribute(imageNode, "src");
				// A source that does not load as a Texture2D adds a null entry to the list.
				_images.Add(AssetBundles.Load(src) as Texture2D);
			}
		}
		// Must follow LoadSequence, because it sums the sounds of the items loaded there.
		CalcDuration();
	}

	public string SceneName
	{
		get
		{
			return _scene;
		}
	}

	public float Duration
	{
		get
		{
			return _duration;
		}
	}
	public int ItemsCount
	{
		get
		{
			return _items.Count;
		}
	}
	/// <summary>
	/// id must lie between 0 and ItemsCount - 1, or the List indexer throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public AudioClip ItemSound(int id)
	{
		return _items[id]._sound;
	}
	public string ItemText(int id)
	{
		return _items[id]._text;
	}
	public Texture2D Background
	{
		get
		{
			return _background;
		}
	}
	public string MovieFilename
	{
		get
		{
			return _movieFilename;
		}
	}
	public static SkypeData FromConfig(string configFilename)
	{
		XmlDocument doc = Utils.LoadXMLConfigFromAssetBundleAsXML(configFilename);
		// Only the top-level element named "intro" is read.
		XmlNode rootNode = doc["intro"];
		return new SkypeData(rootNode);
	}

	/// <summary>
	/// Returns the internal list itself, so callers see and share the same instance.
	/// </summary>
	public List<Texture2D> Images
	{
		get { return _images; }
	}

	public float SlideShowPeriod
	{
		get { return _slideShowPeriod; }
	}
	private void LoadBackgroundNode(XmlNode root)
	{
		XmlNode background = root["background"];
		if (background != null)
		{
			string src = XmlHelper.GetStringAttribute(background, "src");
			_background = AssetBundles.Load(src) as Texture2D;
		}
	}

	private void LoadMovieNode(XmlNode root)
	{
		XmlNode movie = root["movie"];
		if (movie != null)
		{
			_movieFilename = XmlHelper.GetStringAttribute(movie, "src");
		}
	}

	private void LoadSequence(XmlNode root)
	{
		XmlNode sequence = root["sequence"];
		if (sequence != null)
		{
			XmlNodeList itemList = sequence.SelectNodes("item");
			foreach (XmlNode item in itemList)
			{
				_items.Add(new Item(item));
			}
		}
	}

	private void CalcDuration()
	{
		_duration = 0f;
		foreach (Item item in _items)
		{
			// Clips of 2.5 s and 4 s give a duration of 6.5 s.
			_duration += item._sound.length;
		}
	}
}
