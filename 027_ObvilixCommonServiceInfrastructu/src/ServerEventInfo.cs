using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// One published server event: named values (numbers, strings, times, ids, lists and nested
    /// ServerEventInfo), stamped with the time it was made and, once the event server has
    /// published it, with its Id. Enums travel as ints and are read back by Get as the enum type.
    /// </summary>
    [DataContract(Namespace = "Obvilix.Services.Events")]
    [KnownType(typeof(ServerEventInfo))]
    [KnownType(typeof(Guid[]))]
    [KnownType(typeof(string[]))]
    [KnownType(typeof(int[]))]
    [KnownType(typeof(long[]))]
    public class ServerEventInfo {
        [DataMember]
        private Dictionary<string, object> m_Values;

        public ServerEventInfo() {
            m_Values = new Dictionary<string, object>();
            Time = DateTime.Now;
        }

        /// <summary>
        /// Copies the id, the time and the values; nested values are shared, not copied.
        /// </summary>
        public ServerEventInfo(ServerEventInfo source) {
            m_Values = new Dictionary<string, object>(source.m_Values);
            Id = source.Id;
            Time = source.Time;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        public object this[string name] {
            get { return m_Values[name]; }
            set { m_Values[name] = value; }
        }

        public bool Has(string name) {
            return m_Values.ContainsKey(name);
        }

        /// <summary>
        /// The value under name as T; a missing name throws KeyNotFoundException.
        /// </summary>
        public T Get<T>(string name) {
            object value = m_Values[name];
            if (value == null || value is T)
                return (T)value;
            if (typeof(T).IsEnum)
                return (T)Enum.ToObject(typeof(T), value);
            if (typeof(T) == typeof(Guid))
                return (T)(object)new Guid(value.ToString());
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Stores the values as an array under name, read back by GetList.
        /// </summary>
        public void Put<T>(IEnumerable<T> values, string name) {
            m_Values[name] = values.ToArray();
        }

        public List<T> GetList<T>(string name) {
            return ((IEnumerable<T>)m_Values[name]).ToList();
        }
    }
}
