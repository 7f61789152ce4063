using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class LocalizationManager : MonoBehaviour 
{	
	public static List<SystemLanguage> SUPPORTED_LANGUAGES = new List<SystemLanguage> {SystemLanguage.English};

	
	
	//===========================
	// Member Variables
	//===========================
	private static LocalizationManager instance = null;
	
	private Dictionary<string, string> m_arrTexts;
	
	private string m_strCurrentLanguage;
	
	//===========================
	// Member Actions
	//===========================
	
	//SINGLETON
	public static LocalizationManager GetInstance()
	{
		return instance;
	}
	
	//UNITY	FUNCTIONS
	private void Awake()
	{		
		DebugManager.Print("LocalizationManager::Awake()", instance);
			
		if(instance == null){ instance = this; }		
		else {DestroyImmediate(this); }
		
		SystemLanguage systemLanguage = Application.systemLanguage;
		
		m_strCurrentLanguage = SUPPORTED_LANGUAGES.Contains(systemLanguage) ? systemLanguage.ToString().Substring(0, 2).ToLower() : "en";
		
		m_arrTexts = new Dictionary<string, string>();
		
		
		LoadXml();
	}
	
	private void LoadXml()
	{
		DebugManager.Print("LocalizationManager::LoadXml()");
		
		TextAsset txt = (TextAsset) Resources.Load("locale", typeof(TextAsset));
		
		XmlDocument xmldoc = new XmlDocument();
		xmldoc.LoadXml(txt.text);
		
		foreach (XmlNode node in xmldoc.ChildNodes[0].ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			
			string strKey = string.Empty;
			
			string strText = string.Empty;

			if (node.Name == "element")
			{
				strKey = node.Attributes["id"].Value;
	 			{ 	
					foreach (XmlNode textNode in node.ChildNodes)
					{
						if (textNode.Name == m_strCurrentLanguage)
						{	
							strText = textNode.InnerText;
							strText = strText.Replace("\\n", "\n");
						}
					}
				}
			}
			
			if(!m_arrTexts.ContainsKey(strKey))
			{
				m_arrTexts.Add(strKey, strText);
			}		
		}	
	}
	
	public string LocalizeString(string original)
	{
		string strText = null;
		if (DebugManager.LocShowTags)
		{
			strText = "^" + original;
		}
		else if (m_arrTexts.ContainsKey(original))
		{
			strText = m_arrTexts[original];
		}
		else
		{
			if (original == string.Empty)
			{
				return original;
			}
			strText = "?[" + original + "]";
		}
		
		return strText;
	}
}
