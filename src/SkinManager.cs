/*
 * Loads a skin from a zip stored as a Resources text asset and serves its textures, color lists
 * and string variables through static lookups. LoadSkin creates a fresh Skin and walks the
 * archive. XML entries are parsed into Vars and Colors by Skin.Init, image entries become textures
 * keyed by the name before the first dot, and entries with no dot or with .wav or .mp3 in the name
 * are skipped. Skin.Write turns the vars and colors back into the same XML shape. One static field
 * holds the current skin, so every static getter reads whatever LoadSkin last built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

public class SkinManager : MonoBehaviour {

	/// <summary>
	/// Holds one loaded skin's data; textures are filled by SkinManager.ParseTexture, vars and
	/// colors by Init.
	/// </summary>
	public class Skin {
		public string Id;
		public string Path;       
		public PlatformType Platform;
		public Dictionary<string, Texture2D> Textures;
		public Dictionary<string, Color[]> Colors;
		public Dictionary<string, string> Vars;

		public Skin() {
			Textures = new Dictionary<string, Texture2D> ();
			Colors = new Dictionary<string, Color[]> ();
			Vars = new Dictionary<string, string> ();
		}

		/// <summary>
		/// Expects a root element whose children include colors and vars sections, and ignores any
		/// other child. A repeated colors ID makes Colors.Add throw, since that call isn't inside a
		/// try.
		/// </summary>
		public void Init(XmlDocument xmlDoc) {
			foreach (XmlNode childNode in xmlDoc.ChildNodes[0].ChildNodes) {
				if (childNode.Name == "colors") {
					string colorsId = childNode.Attributes["ID"].Value;
					DebugManager.Print ("SkinManager::ParseColors()", colorsId);
					List<Color> colors = new List<Color>();
					foreach (XmlNode colorNode in childNode.ChildNodes) {
						if (colorNode.Name == "color") {
							DebugManager.Print ("SkinManager::ParseColor()", colorNode.InnerText);
							try {
								// A color that fails to parse is reported and left out, so later
								// colors in that list shift down one index.
								Color color = Util.FromHex(colorNode.InnerText);
								colors.Add (color);
							} catch {
								DebugManager.Assert ("Couldn't load skin " + this.Id + " on color " + colorNode.InnerText, "ASSERT");
							}
						}
					}
					Colors.Add (colorsId, colors.ToArray ());
				}

				if (childNode.Name == "vars") {					
					DebugManager.Print ("SkinManager::ParseVars()");
					foreach (XmlNode varNode in childNode.ChildNodes) {
						if (varNode.Name == "var") {
							string varId = varNode.Attributes["ID"].Value;
							DebugManager.Print ("SkinManager::ParseVar()", varId, varNode.InnerText);
							try {
								// Dictionary.Add throws on a repeated ID, so the first value is
								// kept and the duplicate only reported.
								Vars.Add (varId, varNode.InnerText);							
							} catch {
								DebugManager.Assert ("Duplicate skin variable: " + varId, "ASSERT");
							}
						}
					}
				}
			}

			// Reads through the static accessors, which look at s_currentSkin; LoadSkin assigns it
			// before parsing, so this sees the vars just added. "console" maps to Console, "pc" to
			// PC and any other value to Mobile; without the var, Platform keeps its default
			// Undefined.
			if (SkinManager.HasVar ("Platform")) {
				Platform = SkinManager.GetVar ("Platform") == "console" ? PlatformType.Console : 
					SkinManager.GetVar ("Platform") == "pc" ? PlatformType.PC : PlatformType.Mobile;	
			}			
		}

		/// <summary>
		/// True when no character changes under ToUpper, so digits and underscores count as upper:
		/// "AB_1" passes, "AppName" does not.
		/// </summary>
		private static bool IsUpper(string s) {
			foreach (char c in s) {
				if ((string.Empty + c).ToUpper() != string.Empty + c)
					return false;
			}
			return true;
		}

		public XmlDocument Write() {
			XmlDocument xmlDoc = new XmlDocument();		
			XmlElement skinNode = xmlDoc.CreateElement(string.Empty, "skin", string.Empty);  
			xmlDoc.AppendChild (skinNode);

			XmlAttribute skinId = xmlDoc.CreateAttribute("ID");                
			// Needs an AppName var; without it the indexer throws KeyNotFoundException.
			skinId.Value = Vars["AppName"];          
			skinNode.Attributes.Append(skinId);

			string[] keys = new string[Vars.Count];
			Vars.Keys.CopyTo(keys, 0);
			List<string> sortedKeys = new List<string>(keys);
			// All-upper keys sort after the rest, and each group sorts by plain string comparison;
			// e.g. Platform, AppName, DRAW_SOCIAL_BUTTONS become AppName, Platform,
			// DRAW_SOCIAL_BUTTONS.
			sortedKeys.Sort((a, b) => {	
				if (IsUpper(a) && !IsUpper(b)) {
					return 1;
				}
				if (IsUpper(b) && !IsUpper(a)) {
					return -1;
				}
				return a.CompareTo(b);
			});

			XmlElement varsNode = xmlDoc.CreateElement(string.Empty, "vars", string.Empty);  
			skinNode.AppendChild (varsNode);
			foreach(string key in sortedKeys) {
				XmlElement varNode = xmlDoc.CreateElement(string.Empty, "var", string.Empty);           
				XmlAttribute varId = xmlDoc.CreateAttribute("ID");                
				varId.Value = key;       
				varNode.InnerText = Vars[key];
				varNode.Attributes.Append(varId);
				varsNode.AppendChild (varNode);
			}

			// Colors sections follow the vars section, one per ID, each color written with
			// Util.ToHex.
			foreach (KeyValuePair<string, Color[]> kv in Colors) {
				XmlElement colorsNode = xmlDoc.CreateElement(string.Empty, "colors", string.Empty);           
				XmlAttribute colorsId = xmlDoc.CreateAttribute("ID");                
				colorsId.Value = kv.Key;          
				colorsNode.Attributes.Append(colorsId);				
				skinNode.AppendChild (colorsNode);
				foreach (Color color in kv.Value) {
					XmlElement colorNode = xmlDoc.CreateElement(string.Empty, "color", string.Empty);           
					colorNode.InnerText = Util.ToHex (color);
					colorsNode.AppendChild (colorNode);
				}
			}
			return xmlDoc;
		}
	}

	/// <summary>
	/// Replaced wholesale on each LoadSkin; every static accessor reads it.
	/// </summary>
	private static Skin s_currentSkin = null;

	public enum PlatformType {
		Undefined,
		Mobile,
		PC,
		Console
	}

	/// <summary>
	/// Undefined until a skin is loaded.
	/// </summary>
	public static PlatformType Platform {
		get { return s_currentSkin == null ? PlatformType.Undefined : s_currentSkin.Platform; }
	}

	private static SkinManager instance = null;

	public static SkinManager GetInstance() {
		return SkinManager.instance;
	}

	public void Awake() {
		DebugManager.Print ("SkinManager::Awake()", instance);
		// Only the first instance registers and is kept across scene loads; a later one returns
		// early without becoming the singleton.
		if (instance == null) {			
			instance = this;			
		} else {					
			return;
		}

		DontDestroyOnLoad (this);
	}

	/// <summary>
	/// Loading is synchronous, so the callback runs after the skin is fully parsed.
	/// </summary>
	public void Init(Util.GenericCallback initCallback) {
		LoadSkin ("Skins/skin");
		initCallback ();
	}
		
	public void LoadSkin(string path) {		

		// Unpack skins.
		TextAsset skinRes = Resources.Load (path) as TextAsset;


		// Sets a process-wide SharpZipLib default for decoding entry names before the archive is
		// opened.
		ZipConstants.DefaultCodePage = 0;
		byte[] skinBytes = skinRes.bytes;
		MemoryStream memStream = new MemoryStream(skinBytes);
		memStream.Seek (0, SeekOrigin.Begin);
		// Assigned before entries are read, so ParseXml, ParseTexture and Skin.Init's static var
		// lookups all work on this new skin.
		s_currentSkin = new Skin();
		ZipFile file = new ZipFile (memStream);
		foreach (ZipEntry zipEntry in file) {			
			DebugManager.Print ("SkinManager::LoadSkin()", "FILE", zipEntry);
			// Matching uses Contains, so a name such as a.xml.png still goes to ParseXml.
			if (!zipEntry.Name.Contains ("."))
				continue;
			if (zipEntry.Name.Contains (".xml")) {
				ParseXml (file, zipEntry);
			}else  {
				if (zipEntry.Name.Contains(".wav") ||
					zipEntry.Name.Contains(".mp3")) {
					continue;
				}
				ParseTexture (file, zipEntry);
			}
		}		
	}

	public void ParseXml(ZipFile file, ZipEntry entry) {
		DebugManager.Print ("SkinManager::ParseXml()", file, entry);	
		Stream stream = file.GetInputStream(entry);                              
		XmlDocument xmlDoc = new XmlDocument ();
		// With no resolver, external entities and DTDs referenced by the XML are not fetched.
		xmlDoc.XmlResolver = null;
		xmlDoc.Load (stream);			
		s_currentSkin.Init (xmlDoc);
	}

	public void ParseTexture(ZipFile file, ZipEntry entry) {
		DebugManager.Print ("SkinManager::ParseTexture()", file, entry);		
		Stream stream = file.GetInputStream(entry);                              
		// Buffer sized from the entry's uncompressed size.
		byte[] bytes = new byte[entry.Size];
		stream.Read (bytes, 0, bytes.Length);		
		// The 4x4 size is replaced by the image's own size when LoadImage decodes the bytes; no
		// mipmaps, linear color space.
		Texture2D texture2D = new Texture2D (4, 4, TextureFormat.ARGB32, false, true);
		texture2D.LoadImage (bytes);
		// The ID is the name up to the first dot, folders included: ui/bg0.png becomes ui/bg0. Two
		// entries with the same prefix make Add throw.
		string textureId = entry.Name.Substring (0, entry.Name.IndexOf ("."));
		s_currentSkin.Textures.Add (textureId, texture2D);
	}

	public static bool IsLoaded() {
		return s_currentSkin != null;
	}

	public static bool HasVar(string name) {
		if (s_currentSkin == null)
			return false;       
		return s_currentSkin.Vars.ContainsKey (name);
	}

	public static string GetVar(string name) {	
		if (s_currentSkin == null || !s_currentSkin.Vars.ContainsKey (name))  {
			return null;
		}
		return s_currentSkin.Vars [name];
	}

	public static bool HasTexture(string texture) {
		if (s_currentSkin == null)
			return false;
		return s_currentSkin.Textures.ContainsKey(texture);
	}

	public static Texture2D GetTexture(string texture) {        
		// Expects LoadSkin to have run; an unknown name gives null.
		if (!s_currentSkin.Textures.ContainsKey(texture)) {                     
			return null;
		}
		return s_currentSkin.Textures[texture];
	}

	public static List<Sprite> GetAllSprites(string mask) {
		List<Sprite> sprites = new List<Sprite> ();

		int i = 0;
		// Collects numbered textures from 0 and stops at the first gap: coin0, coin1, coin3 yields
		// two sprites.
		while (HasTexture (mask + i)) {
			sprites.Add (GetTexture (mask + i).ToSprite ());
			++i;
		}				
		return sprites;
	}
	
	public static bool HasColor(string type, int index) {
		if (s_currentSkin == null || !s_currentSkin.Colors.ContainsKey (type))
			return false;
		Color[] colors = s_currentSkin.Colors[type];
		// True only when the index is below the list's length.
		if (colors.Length > index)
			return true;
		return false;
	}

	public static bool HasFeature(string feature) {		
		string features = GetVar ("Features");
		if (features == null)
			return false;
		// Substring match on the Features var, so asking for "coin" also matches a var containing
		// "coins".
		return features.Contains (feature);
	}
	public static Color GetColor(string type, int index) {		
		// Throws on an unknown type or index; HasColor checks both.
		return s_currentSkin.Colors [type] [index];
	}

	public static Color[] GetColors(string type) {
		// Any lookup failure, including no loaded skin, is logged and returns null.
		try {
			return s_currentSkin.Colors [type];			
		} catch {
		}

		Debug.LogError ("Couldn't find Skin Color: " + type);
		return null;
	}
}
