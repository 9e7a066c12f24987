// Stand-in for the AJAX Control Toolkit (AjaxControlToolkit): only what the Wake-on-LAN page
// uses. The toolkit's script manager is ASP.NET AJAX's ScriptManager that also serves the
// toolkit's own scripts; the page uses it as the ScriptManager its update panels need.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ToolkitScriptManager : ScriptManager
    {
    }
}
