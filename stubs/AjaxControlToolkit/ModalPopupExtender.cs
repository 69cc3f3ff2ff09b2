// Stand-in for AjaxControlToolkit's ModalPopupExtender: the popup shows when its target is clicked or Show() is called, and hides on cancel.
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ModalPopupExtender : Control
    {
        private bool shown;
        public string TargetControlID { get; set; }
        public string PopupControlID { get; set; }
        public string CancelControlID { get; set; }

        public void Show()
        {
            shown = true;
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Only toggles the popup's display style; the real extender also draws a modal
            // background over the page, which this stub does not.
            writer.Write("<script>(function(){{var p=document.getElementById('{0}');p.style.display='{1}';", FindControl(PopupControlID).ClientID, shown ? "" : "none");
            Wire(writer, TargetControlID, "");
            Wire(writer, CancelControlID, "none");
            writer.Write("})();</script>");
        }
        private void Wire(HtmlTextWriter writer, string id, string display)
        {
            if (!string.IsNullOrEmpty(id))
                writer.Write("document.getElementById('{0}').onclick=function(){{p.style.display='{1}';return false;}};", FindControl(id).ClientID, display);
        }
    }
}
