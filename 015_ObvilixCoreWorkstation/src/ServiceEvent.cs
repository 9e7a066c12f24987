/*
 * Names an event by the full name of its declaring type plus the event name, joined in Id, which
 * drives equality, hashing and ToString. Instances come only from Create<T>, which checks the name
 * against ObvilixEvent attributes on T. That means only event names declared on contracts can be
 * built. The event service's Subscribe, Unsubscribe and Publish, and the subscriber's HandleEvent,
 * take these values.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace="http://www.vendor.example")]
    public sealed class ServiceEvent
    {
        public string Id
        {
            // For Create<IAsyncService>("OperationCompleted") this is
            // "Obvilix.CoreWorkstation.IAsyncService/OperationCompleted".
            get { return TypeName + "/" + Name; }
        }

        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Though private, TypeName is a data member, so it is serialized and Id stays complete on
        /// the receiving side.
        /// </summary>
        [DataMember]
        private string TypeName { get; set; }

        private ServiceEvent(string typeName, string eventName)
        {
            // Both parts are required because Id joins them; an empty part would give an Id like
            // "/X".
            if (string.IsNullOrEmpty(typeName))
                throw new ArgumentException("typeName cannot be null or empty");
            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentException("eventName cannot be null or empty");

            TypeName = typeName;
            Name = eventName;
        }

        /// <summary>
        /// Only names declared with a matching ObvilixEvent attribute on T or its bases can be
        /// created, so a typo fails here rather than at subscribe time.
        /// </summary>
        public static ServiceEvent Create<T>(string eventName)
        {
            Type typ = typeof(T);

            // inherit true also asks for attributes from base types; the == comparison is ordinal
            // and case-sensitive, so "operationCompleted" does not match.
            object[] attributes = typ.GetCustomAttributes(typeof(ObvilixEventAttribute), /* inherit */ true);
            foreach (var attribute in attributes)
            {
                ObvilixEventAttribute obvilixAttribute = (ObvilixEventAttribute)attribute;
                if (obvilixAttribute.EventName == eventName)
                {
                    return new ServiceEvent(typ.FullName, eventName);
                }
            }

            // The message shows typ.Name, the short name, while a created Id uses FullName.
            string msg = string.Format("Type {0} does not have a matching eventId {1}", typ.Name, eventName);
            throw new InvalidOperationException(msg);
        }

        #region Object overrides

        /// <summary>
        /// Distinct instances with the same Id are equal, and GetHashCode agrees, so they work as
        /// dictionary or set keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            ServiceEvent other = obj as ServiceEvent;
            if (other == null) return false;

            return Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id;
        }

        #endregion

        #region Operator overloads

        /// <summary>
        /// ReferenceEquals handles the both-null and same-object cases; the object casts test for
        /// null without re-entering this operator.
        /// </summary>
        public static bool operator == (ServiceEvent left, ServiceEvent right)
        {
            if (object.ReferenceEquals(left, right)) return true;
            if ((object)left == null || (object)right == null) return false;

            return left.Equals(right);
        }

        public static bool operator != (ServiceEvent left, ServiceEvent right)
        {
            // Mirrors == step by step, so != is always its negation.
            if (object.ReferenceEquals(left, right)) return false;
            if ((object)left == null || (object)right == null) return true;

            return !left.Equals(right);
        }

        #endregion
    }
}
