using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using UnityEngine;
using SimpleJSON;

public class Wyvern : MonoBehaviour
{
    private static Wyvern instance;

    public enum BuildType
    {
        ANYTHING,
        ANDROID,
        IOS,
        WP8,
        WEB_PLAYER,
        UNITY_EDITOR
    }

    public bool UseServerPath = false;
    public string LocalPath = "config";
    public string ServerRequest = string.Empty;
    public string RootElementName = "scroller";

    private string m_strVersion = string.Empty;
    private string m_strCurrentScenario = string.Empty;
    private Dictionary<string, string> m_arrValues;
    private BuildType m_currentBuild = BuildType.ANYTHING;
    // the build this runs as, whose platform blocks apply beside the ANYTHING ones
#if UNITY_EDITOR
    private const BuildType DEVICE_BUILD = BuildType.UNITY_EDITOR;
#elif UNITY_ANDROID
    private const BuildType DEVICE_BUILD = BuildType.ANDROID;
#elif UNITY_IOS
    private const BuildType DEVICE_BUILD = BuildType.IOS;
#elif UNITY_WP8
    private const BuildType DEVICE_BUILD = BuildType.WP8;
#elif UNITY_WEBPLAYER
    private const BuildType DEVICE_BUILD = BuildType.WEB_PLAYER;
#else
    private const BuildType DEVICE_BUILD = BuildType.ANYTHING;
#endif
    private XmlDocument m_xmlDoc;
    private Util.GenericCallback m_cbInit;

    public static Wyvern GetInstance()
    {
        return instance;
    }

    public void Awake()
    {
        DebugManager.Print("Wyvern::Awake()", instance);
        // check to see if we're the only instance
        if (instance != null)
        {
            DestroyImmediate(this);
            return;
        }

        instance = this;
    }

    public void Init(Util.GenericCallback callback)
    {
        DebugManager.Print("Wyvern::Init()", callback);
        ServerRequest = GenerateRequest();
        m_cbInit = callback;
        m_arrValues = new Dictionary<string, string>();
        LoadXml();
        SetVersion();
    }

    private string GenerateRequest()
    {
        DebugManager.Print("Wyvern::GenerateRequest " + "https://game-config.example/config/pathfinder/config.xml");
        string req = "https://game-config.example/config/pathfinder/config.xml";
        req += "?total_score=" + StorageManager.GetInt("TOTAL_SCORE", 0);
        req += "&max_score=" + StorageManager.GetInt("MAX_SCORE", 0);
        req += "&size=" + Screen.width + "x" + Screen.height;
        req += "&device_name=" + WWW.EscapeURL(SystemInfo.deviceName);
        req += "&device_model=" + WWW.EscapeURL(SystemInfo.deviceModel);
        req += "&device_os=" + WWW.EscapeURL(SystemInfo.operatingSystem);
        req += "&platform=" + WWW.EscapeURL(string.Empty + Application.platform);
        return req;
    }

    public string GetVersion()
    {
        return "2.1 " + m_strCurrentScenario;
    }

    private void LoadXml()
    {
        DebugManager.Print("Wyvern::LoadXml()", UseServerPath, (UseServerPath ? "https://game-config.example/config/pathfinder/config.xml" : LocalPath));
        m_xmlDoc = new XmlDocument();
        m_xmlDoc.XmlResolver = null;

        if (UseServerPath)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                ConnectionManager.GetInstance().GetFile(ServerRequest, delegate(WWW webRequest)
                        {
                            if (webRequest != null)
                            {
                                m_xmlDoc.LoadXml(webRequest.text);
                                ParseXml();

                                if (m_cbInit != null)
                                {
                                    m_cbInit();
                                }
                            }
                            else
                            {
                                if (m_cbInit != null)
                                {
                                    m_cbInit();
                                }
                            }
                        });
            }
            else
            {
                if (m_cbInit != null)
                {
                    m_cbInit();
                }
            }
        }
        else
        {
            TextAsset txtAsset = (TextAsset)Resources.Load(LocalPath, typeof(TextAsset));
            m_xmlDoc.LoadXml(txtAsset.text);
            ParseXml();

            if (m_cbInit != null)
            {
                m_cbInit();
            }
        }
    }

    private void ParseXml()
    {
        DebugManager.Print("Wyvern::ParseXml()");
        XmlNode rootNode = m_xmlDoc.DocumentElement;
        if (rootNode.Name != RootElementName)
        {
            Debug.LogError("XMLERROR: Wrong format! Expected " + RootElementName + ", received " + rootNode.Name);
            return;
        }

        m_strVersion = rootNode.Attributes["VER"].Value;

        foreach (XmlNode childNode in rootNode.ChildNodes)
        {
            if (childNode.Name == "scenarios")
            {
                ChooseScenario(childNode);
            }
            else if (childNode.Name == "scenario")
            {
                if (childNode.Attributes["NAME"].Value == "default" ||
                     childNode.Attributes["NAME"].Value == m_strCurrentScenario)
                {
                    ProcessScenario(childNode);
                }
            }
        }

        SetVersion();
    }

    private void ChooseScenario(XmlNode childNode)
    {
        DebugManager.Print("Wyvern::ChooseScenario()", childNode.Name);
        List<int> arrWeights = new List<int>();
        List<string> arrNames = new List<string>();
        foreach (XmlNode scenarioNode in childNode.ChildNodes)
        {
            arrWeights.Add(int.Parse(scenarioNode.Attributes["WEIGHT"].Value));
            arrNames.Add(scenarioNode.Attributes["NAME"].Value);
        }

        int roll = UnityEngine.Random.Range(0, 100);
        int cw = 0, i = 0;

        for (; roll >= cw && i < arrWeights.Count; cw += arrWeights[i], i++) ;

        m_strCurrentScenario = arrNames[i - 1];
    }

    private void ProcessScenario(XmlNode scenarioNode)
    {
        DebugManager.Print("Wyvern::ProcessScenario()", scenarioNode.Name);
        foreach (XmlNode childNode in scenarioNode.ChildNodes)
        {
            if (childNode.Name == "var")
            {
                ProcessVariable(childNode);
            }
            // if this is platform information, process it
            else if (childNode.Name == "platform")
            {
                string platform = childNode.Attributes["NAME"].Value;

                try
                {
                    m_currentBuild = (BuildType)Enum.Parse(typeof(BuildType), platform);
                }
                catch
                {

                }
            }
        }
    }

    private void ProcessVariable(XmlNode childNode)
    {
        DebugManager.Print("Wyvern::ProcessVariable()", childNode.Name);
        if (m_currentBuild != BuildType.ANYTHING && m_currentBuild != DEVICE_BUILD)
            return;

        string key = childNode.Attributes["NAME"].Value;
        string data = childNode.Attributes["VALUE"].Value;

        if (m_arrValues.ContainsKey(key))
            m_arrValues.Remove(key);

        m_arrValues.Add(key, data);
    }

    private void SetVersion()
    {
        DebugManager.Print("Wyvern::SetVersion()", m_strCurrentScenario);
        TrackingManager.GetInstance().SetAppVersion(m_strCurrentScenario);
    }

    public void SetStatics(Type constantType)
    {
        DebugManager.Print("Wyvern::SetStatics()", constantType.Name);
        System.Reflection.FieldInfo[] fields = constantType.GetFields();

        foreach (System.Reflection.FieldInfo field in fields)
        {
            if (m_arrValues.ContainsKey(field.Name))
            {
                switch (Type.GetTypeCode(field.FieldType))
                {
                    case TypeCode.Int32:

                        field.SetValue(null, GetInt(field.Name));
                        break;

                    case TypeCode.Single:

                        field.SetValue(null, GetFloat(field.Name));
                        break;

                    case TypeCode.Boolean:

                        field.SetValue(null, GetBool(field.Name));
                        break;

                    default:
                        field.SetValue(null, Get(field.Name));
                        break;
                }
            }
        }
    }

    public Dictionary<string, string>.KeyCollection GetKeys()
    {
        DebugManager.Print("Wyvern::GetKeys()", m_arrValues.Count);
        return m_arrValues.Keys;
    }

    public string Get(string name)
    {
        return m_arrValues.ContainsKey(name) ? m_arrValues[name] : null;
    }

    public float? GetFloat(string name)
    {
        if (!m_arrValues.ContainsKey(name))
            return null;

        float var;
        return float.TryParse(m_arrValues[name], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var) ? var : (float?)null;
    }

    public int? GetInt(string name)
    {
        if (!m_arrValues.ContainsKey(name))
            return null;

        int var;
        return int.TryParse(m_arrValues[name], out var) ? var : (int?)null;
    }

    public bool? GetBool(string name)
    {
        if (!m_arrValues.ContainsKey(name))
            return null;

        bool var;
        return bool.TryParse(m_arrValues[name], out var) ? var : (bool?)null;
    }
}
