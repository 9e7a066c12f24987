using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A page a loadin adds to the console's property sheet. The privileges say who may see the
    /// page and who may change what it shows.
    /// </summary>
    public abstract class CorePropertyPage : Microsoft.ManagementConsole.PropertyPage
    {
        protected List<Privilege> m_requiredViewPrivileges = new List<Privilege>();
        protected List<Privilege> m_requiredEditPrivileges = new List<Privilege>();
    }
}
