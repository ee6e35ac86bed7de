/*
 * Holds the values for one notification: the owning form, the message text, a label and an image,
 * each stored exactly as passed in.
 */
namespace Up2Date
{
    class NotifierData
    {
        public System.Windows.Forms.Form parent;
        public string strMessage;
        public string strLabel;
        public System.Drawing.Image icon;

        public NotifierData(System.Windows.Forms.Form parent, string strMessage, string strLabel, System.Drawing.Image icon)
        {
            this.parent = parent;
            this.strMessage = strMessage;
            this.strLabel = strLabel;
            this.icon = icon;
        }
    }
}
