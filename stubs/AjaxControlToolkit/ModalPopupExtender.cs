// AjaxControlToolkit stand-in (the toolkit is not served): the ModalPopupExtender as the licence portal's Pending page uses
// it, shown from the server. Its popup control is hidden, except in the answer to the request in which Show() is called.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class ModalPopupExtender : Control
    {
        private bool m_Shown;

        /// <summary>The control that opens the popup on the client (the stand-in opens it from the server only).</summary>
        public string TargetControlID { get; set; }

        /// <summary>The popup: a panel of the same naming container.</summary>
        public string PopupControlID { get; set; }

        /// <summary>The control that closes the popup: any postback does.</summary>
        public string CancelControlID { get; set; }

        public void Show()
        {
            m_Shown = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            WebControl popup = (WebControl)NamingContainer.FindControl(PopupControlID);
            if (m_Shown)
                popup.Style.Remove("display");
            else
                popup.Style["display"] = "none";
        }
    }
}
