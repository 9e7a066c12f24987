using System;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Used to detail an event that will send to Core
    /// 
    /// Multiple attributes allowed
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = true)]
    public class ObvilixEventAttribute : Attribute
    {
        /// <summary>
        /// Name that Core will use to associate target(s) will respond to the event.
        /// </summary>
        public string EventName { get; set; }

        public ObvilixEventAttribute(string eventName)
        {
            EventName = eventName;
        }
    }

    /// <summary>
    /// Used to detail a property 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ObvilixPropertyAttribute : Attribute
    {
        /// <summary>
        /// If true the property will be reported to Core when supported.
        /// 
        /// Defaults to false if not specified
        /// </summary>
        public bool ReportToCore { get; set; }

        public ObvilixPropertyAttribute()
        {
            ReportToCore = false;
        }
    }

    /// <summary>
    /// Used to detail a service interface and it's IPC/IPC address
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ObvilixServiceAttribute : Attribute
    {
        /// <summary>
        /// Service provider address in URI format
        /// </summary>
        public Uri Address { get; private set; }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="address">Must contain the string format of uri that is in valid format for the IPC Provider being consumed</param>
        public ObvilixServiceAttribute(string address)
        {
            Address = new Uri(address);
        }
    }
}
