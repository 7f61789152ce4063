/*
 * Stores an XML-serializable object as a string under a key through StorageManager and reads it
 * back. SetObject serializes using the object's runtime type, so obj must be non-null. GetObject
 * deserializes as T and returns default(T) when nothing is stored.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class PlayerPrefsSerializer
{
	public PlayerPrefsSerializer()
	{
	
	}

	public static void SetObject(string key, object obj)
	{
		DebugManager.Print("PlayerPrefsSerializer::SetObject()"+key+" "+obj);
		XmlSerializer serializer = new XmlSerializer(obj.GetType());
		StringWriter writer = new StringWriter();
		serializer.Serialize(writer, obj);
		writer.Flush();
		
		StorageManager.SetString(key, writer.ToString());

		writer.Close();
	}
	
	public static T GetObject<T>(string key)
	{
		DebugManager.Print("PlayerPrefsSerializer::GetObject()"+key);
		XmlSerializer serializer = new XmlSerializer(typeof(T));

		string xml = StorageManager.GetString(key, string.Empty);

		if (string.IsNullOrEmpty(xml)) {
			return default(T);
		}
		
		StringReader reader = new StringReader(xml);

		XmlReaderSettings settings = new XmlReaderSettings();
		// With no resolver, the reader does not fetch external resources referenced from the
		// stored XML.
		settings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create(reader, settings);

		return (T)serializer.Deserialize(xmlReader);
	}
}
