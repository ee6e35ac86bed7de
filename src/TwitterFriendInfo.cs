using System.Drawing;

namespace Up2Date
{
    /// <summary>
    /// Screen name, display name and profile picture of one followed account.
    /// </summary>
    public class TwitterFriendInfo
    {
        private string screenName;
        private string name;
        private Bitmap image;

        /// <summary>
        /// Goes through the Image property rather than the field; both are the same plain
        /// assignment.
        /// </summary>
        public TwitterFriendInfo(string screenName, string name, Bitmap image)
        {
            this.screenName = screenName;
            this.name = name;
            this.Image = image;
        }
        /// <summary>
        /// The user's Twitter screen name
        /// </summary>
        public string ScreenName
        {
            get { return screenName; }
            set { screenName = value; }
        }

        /// <summary>
        /// The user's display name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The user's profile image
        /// </summary>
        public Bitmap Image
        {
            get { return image; }
            set { image = value; }
        }
    }
}
