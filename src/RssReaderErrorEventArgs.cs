/*
 * Holds one error message text in a settable property, carried as event data.
 */
using System;
using RssGears.Feeds.Rss;

namespace Up2Date
{
    public class RssReaderErrorEventArgs : EventArgs
    {
        private String message;

        public String Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
