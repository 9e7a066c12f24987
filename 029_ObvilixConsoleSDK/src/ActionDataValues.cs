using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The named values of a TaskActionData or TaskActionLogEntry. Serialized one entry per
    /// value, so that each value keeps its type through the WCF serializers as well as the binary
    /// formatter (Mono's NetDataContractSerializer cannot read back a Dictionary of objects).
    /// </summary>
    [Serializable]
    internal sealed class ActionDataValues : IActionDataMap, ISerializable
    {
        private readonly ActionDataMap m_map;

        public ActionDataValues()
        {
            m_map = new ActionDataMap();
        }

        public ActionDataValues(ActionDataValues src)
        {
            m_map = new ActionDataMap(src.m_map);
        }

        private ActionDataValues(SerializationInfo info, StreamingContext context)
        {
            m_map = new ActionDataMap();
            foreach (SerializationEntry entry in info)
                m_map[entry.Name] = entry.Value;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (KeyValuePair<string, object> item in (IEnumerable<KeyValuePair<string, object>>)m_map)
                info.AddValue(item.Key, item.Value);
        }

        public object this[string key]
        {
            get { return m_map[key]; }
            set { m_map[key] = value; }
        }

        public T Get<T>(string key)
        {
            return m_map.Get<T>(key);
        }

        public void Set<T>(string key, T value)
        {
            m_map.Set(key, value);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            return m_map.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, object>>)m_map).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
