/*
 * Describes where an incoming IPC message came from. In this base form it is never local and never
 * from the core server, and its source stays Anonymous until a subclass sets it.
 */
using System;

namespace Obvilix.CoreWorkstation
{
    public class IPCMessageInfo
    {
        public virtual bool IsLocal { get { return false; } }

        /// <summary>
        /// Source equality is by name, so any source named Anonymous counts as having no source.
        /// </summary>
        public virtual bool HasSource { get { return !IPCServiceInfo.Anonymous.Equals(Source); } }
        public virtual IPCServiceInfo Source { get; protected set; }

        protected internal IPCMessageInfo()
        {
            Source = IPCServiceInfo.Anonymous;
        }

        public virtual bool HasCoreServerOrigin()
        {
            return false;
        }

        #region Operators
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this)) return true;

            var other = obj as IPCMessageInfo;

            if (other == null)
                return false;

            bool result = (other.IsLocal == this.IsLocal) && other.Source.Equals(this.Source)
                && other.HasCoreServerOrigin() == HasCoreServerOrigin();

            return result;
        }

        public override int GetHashCode()
        {
            // Hash codes follow the same order as ToString: 1 for core server origin, 2 for local,
            // and otherwise the hash of the source name.
            if (HasCoreServerOrigin())
                return 1;

            if (IsLocal)
                return 2;

            return Source.Name.GetHashCode();
        }

        public override string ToString()
        {
            if (HasCoreServerOrigin())
                return "CoreServer";

            if (IsLocal)
                return "Local";

            return Source.Name;
        }
        #endregion
    }
}
