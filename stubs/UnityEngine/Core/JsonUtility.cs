// Stand-in for Unity's JsonUtility, written for this project: System.Text.Json parses the text
// and the resources' JSON filler sets the object's serialized fields (public or [SerializeField]).
using System;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// A new T with the serialized fields that the JSON object names; the others keep their
        /// defaults. Throws ArgumentException, as Unity does, for text that is no JSON object.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object)
                        throw new ArgumentException("JSON must be an object for " + typeof(T).Name);
                    object obj = Activator.CreateInstance(typeof(T), true);
                    JsonFill.Fill(obj, doc.RootElement);
                    return (T)obj;
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
