namespace Up2Date
{
    /// <summary>
    /// The application's settings; the caller sets them.
    /// </summary>
    public class Settings
    {
        public static Settings instance = new Settings();

        private string skin;
        private bool notifyEventsOnStartup;
        private bool passwordProtection;
        private string password;

        public string Skin
        {
            get { return skin; }
            set { skin = value; }
        }

        public bool NotifyEventsOnStartup
        {
            get { return notifyEventsOnStartup; }
            set { notifyEventsOnStartup = value; }
        }

        public bool PasswordProtection
        {
            get { return passwordProtection; }
            set { passwordProtection = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }
}
