using Obvilix.CoreWorkstation.Hosting;
using System.Collections.Generic;

namespace Obvilix.CoreWorkstation
{
    public abstract class CorePlatformFactory
    {
        /// <summary>
        /// Creates a cross-platform, custom tracer
        /// </summary>
        /// <param name="name">name of the tracer output</param>
        public abstract CoreTracer CreateTracer(string name);
        /// <summary>
        /// Creates a cross-platform, custom tracer
        /// </summary>
        /// <param name="module">name of the core module the output is traced to</param>
        /// <param name="name">name of the output file for the tracer </param>
        public abstract CoreTracer CreateTracer(string module, string name); 

        public abstract WcfServiceConfig CreateServiceConfiguration();

        public virtual IEnumerable<IPCProvider> CreateProviders()
        {
            var wcfConfig = CreateServiceConfiguration();

            return new List<IPCProvider>() { new WcfProvider(this, wcfConfig) };
        }
    }
}
