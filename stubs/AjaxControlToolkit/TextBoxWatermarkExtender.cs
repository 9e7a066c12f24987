// Stand-in for the AJAX Control Toolkit (AjaxControlToolkit): only what the Wake-on-LAN page
// uses. The toolkit's extender shows a hint text in an empty text box until the user types.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class TextBoxWatermarkExtender : Control
    {
        /// <summary>
        /// The hint shown while the target text box is empty; kept in view state across postbacks.
        /// </summary>
        public string WatermarkText
        {
            get { return (string)ViewState["WatermarkText"] ?? string.Empty; }
            set { ViewState["WatermarkText"] = value; }
        }
    }
}
