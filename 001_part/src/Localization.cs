/*
 * Loads translated phrases once in Awake from an XML resource chosen by the device's short locale,
 * using the English file when that one cannot be read. Plain strings fill phrases, and string
 * arrays fill phrasesArraysDict. Both are keyed by each element's first attribute and served
 * through static lookups on the singleton.
 */
using System.Collections.Generic;
using System.Xml;
using BraviNor.PlatformUtils;
using UnityEngine;

public class Localization : Singleton<Localization>
{
	private Dictionary<string, string> phrases = new Dictionary<string, string>();
	private Dictionary<string, List<string>> phrasesArraysDict = new Dictionary<string, List<string>>();
	
	public string this[string key]
	{
		get { return GetText(key); }
	}

	void Awake()
	{
		LoadLanguage();
	}

	private void LoadLanguage()
	{
		var localeLow = Common.GetDeviceShortLocale();
		phrases.Clear();
		phrasesArraysDict.Clear();
		
		string textAsset;
		var xmlDocument = new XmlDocument();
		// A null XmlResolver keeps the parser from fetching external resources named in the
		// document.
		xmlDocument.XmlResolver = null;
		try
		{
			textAsset = (Resources.Load("Languages/" + localeLow + "/strings", typeof(TextAsset)) as TextAsset).text;
		}
		catch (System.Exception)
		{
			// Resources.Load returns null for a missing file, so reading .text throws and
			// execution falls through to here.
			textAsset = (Resources.Load("Languages/en/strings", typeof(TextAsset)) as TextAsset).text;
		}
		
		xmlDocument.LoadXml(textAsset);
		var elementsByTagName = xmlDocument.GetElementsByTagName("string");
		foreach (XmlNode node in elementsByTagName)
		{
			// Literal backslash-n pairs become real newlines; a repeated key keeps its last value.
			phrases[node.Attributes[0].InnerText] = node.InnerText.Replace("\\n", "\n");
		}
		elementsByTagName = xmlDocument.GetElementsByTagName("string-array");
		foreach (XmlNode node in elementsByTagName)
		{
		    foreach (XmlNode child in node.ChildNodes)
			{
	            if (!phrasesArraysDict.ContainsKey(node.Attributes[0].InnerText))
				{
					phrasesArraysDict.Add(node.Attributes[0].InnerText, new List<string>());
				}
				// Items are appended in document order, so two arrays with the same name merge
				// into one list.
				phrasesArraysDict[node.Attributes[0].InnerText].Add(child.InnerText.Replace("\\n", "\n"));
			}
		}
	}
	
	public static string GetText(string key_name)
	{
		// A missing key logs an error and returns the key itself.
		if (!Singleton<Localization>.inst.phrases.ContainsKey(key_name))
		{
			Debug.LogError("phrase not found in translation list: " + key_name);
			return key_name;
		}
		return Singleton<Localization>.inst.phrases[key_name];
	}

	public static List<string> GetStringsList(string key)
	{
		if (!Singleton<Localization>.inst.phrasesArraysDict.ContainsKey(key))
		{
			Debug.LogError("phrase array not found in translation list: " + key);
			return null;
		}
		return Singleton<Localization>.inst.phrasesArraysDict[key];
	}
}
