using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A property page that shows and edits the loadin's configuration kept on the server.
    /// </summary>
    public abstract class CoreServerPropertyPage : CorePropertyPage
    {
        protected CoreServerPropertyPage(ServerLoadinConfiguration configurationData)
        {
            ConfigurationData = configurationData;
        }

        protected ServerLoadinConfiguration ConfigurationData { get; private set; }

        /// <summary>
        /// The console calls this when the server's copy of the configuration changed, after it
        /// updated the loadin's configuration.
        /// </summary>
        public void OnConfigChanged()
        {
            ConfigChanged();
        }

        protected virtual void ConfigChanged()
        {
        }
    }
}
