/*
 * Loads texts from the "taunts" XML resource into lists grouped by their type attribute and hands
 * them out in rotation. Start builds the lists, then restores each group's position from
 * StorageManager or picks a random one when nothing is stored; GetTaunt steps that position with
 * wraparound and saves it after every step. GetTaunt, GetTaunts and GetCountString need Start to
 * have run, as the dictionaries are created there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.SocialPlatforms;

using Name = Util.Id;

public class TauntManager : MonoBehaviour
{
    public struct Taunt
    {
        public string Text;
        public int Size;
        public bool Apple;

        /// <summary>
        /// 1-based position within its group, set in LoadXml; the rotation index in m_arrIndices is
        /// 0-based.
        /// </summary>
        public int Index;
    }

    private static TauntManager instance;


    private Dictionary<string, List<Taunt>> m_arrTaunts;
    /// <summary>
    /// Current 0-based position per group, given the same keys as m_arrTaunts by LoadXml.
    /// </summary>
    private Dictionary<string, int> m_arrIndices;



    public static TauntManager GetInstance()
    {
        return instance;
    }

    #region UNITY_CALLS

    void Start()
    {
        DebugManager.Print("TauntManager::Start()", instance);

        // A second instance returns without building anything and is not destroyed.
        if (instance == null)
            instance = this;
        else
            return;

        m_arrTaunts = new Dictionary<string, List<Taunt>>();
        m_arrIndices = new Dictionary<string, int>();

        LoadXml();

        // Keys are copied first because assigning through the indexer while enumerating Keys
        // invalidates the enumerator.
        List<string> arrKeyList = new List<string>();
        foreach (string key in m_arrIndices.Keys)
            arrKeyList.Add(key);

        foreach ( string key in arrKeyList )
            m_arrIndices[key] = StorageManager.GetInt("TAUNT" + key, Random.Range(0, m_arrTaunts[key].Count));

        DontDestroyOnLoad(this);
    }

    void LoadXml()
    {
        DebugManager.Print("TauntManager::LoadXml()");

        TextAsset xml = ((TextAsset)Resources.Load("taunts", typeof(TextAsset)));
        XmlDocument doc = new XmlDocument();
        // External entities and DTDs are not resolved while parsing.
        doc.XmlResolver = null;
        doc.LoadXml(xml.text);

        // Each element child of the root becomes one taunt; comments and text nodes are skipped.
        foreach (XmlNode node in doc.ChildNodes[0].ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            Taunt t = new Taunt();
            t.Text = node.InnerXml;
            // Layout whitespace is stripped, then | marks line breaks: "Hi|there" followed by a
            // newline becomes "Hi\nthere".
            t.Text = t.Text.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t", string.Empty).Replace("|", "\n");
            // Defaults are size 30, apple true and type "default"; int.Parse and bool.Parse throw
            // on malformed values.
            t.Size = node.Attributes["size"] != null ? int.Parse(node.Attributes["size"].Value) : 30;
            t.Apple = node.Attributes["apple"] != null ? bool.Parse(node.Attributes["apple"].Value) : true;
            string type = node.Attributes["type"] != null ? node.Attributes["type"].Value : "default";

            if (!m_arrTaunts.ContainsKey(type))
            {
                m_arrTaunts.Add(type, new List<Taunt>());
                m_arrIndices.Add(type, 0);
            }

            t.Index = m_arrTaunts[type].Count + 1;
            m_arrTaunts[type].Add(t);
        }
    }

    public Taunt[] GetTaunts()
    {
        // Throws KeyNotFoundException when the XML produced no "default" group.
        return m_arrTaunts["default"].ToArray();
    }

    public Taunt GetTaunt(string label)
    {
        return GetTaunt(label, 1);
    }

    /// <summary>
    /// Example with 5 taunts: at index 4, inc 1 gives 5, wrapped to 0; at index 0, inc -1 gives -1,
    /// wrapped to 4. Overshoot resets to an end rather than wrapping modulo Count, so index 3 with
    /// inc 3 gives 0.
    /// </summary>
    public Taunt GetTaunt(string label, int inc)
    {
        DebugManager.Print("TauntManager::GetTaunt()", label, inc);

        if (!m_arrTaunts.ContainsKey(label))
            return new Taunt();

        m_arrIndices[label] += inc;

        if (m_arrIndices[label] >= m_arrTaunts[label].Count)
            m_arrIndices[label] = 0;

        if (m_arrIndices[label] < 0)
            m_arrIndices[label] = m_arrTaunts[label].Count - 1;

        StorageManager.SetInt("TAUNT" + label, m_arrIndices[label]);

        return m_arrTaunts[label][m_arrIndices[label]];
    }

    public Taunt GetTaunt(int inc)
    {
        return GetTaunt("default", inc);
    }
    public Taunt GetTaunt()
    {
        return GetTaunt("default", 1);
    }

    public string GetCountString()
    {
        // Shows the 0-based position as 1-based: index 0 of 12 reads "1 / 12".
        return string.Empty + (m_arrIndices["default"] + 1) + " / " + m_arrTaunts["default"].Count;
    }
    #endregion
}
