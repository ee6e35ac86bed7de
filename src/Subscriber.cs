/*
 * Describes one subscription (e-mail, RSS or Twitter) with its subject, its address or
 * credentials, and its refresh interval, in a shape XmlSerializer can handle. Type and Refresh are
 * hidden from the serializer, which stores them through the XmlType and XmlRefresh surrogates as
 * an int and as whole minutes.
 */
using System;

namespace Up2Date
{
    public class Subscriber
    {
        public enum SubscribersType
        {
            /// <summary>
            /// The numbers are explicit because XmlType stores these values as ints, so renumbering
            /// would change the meaning of saved files.
            /// </summary>
            enGMail = 0,
            enRSS = 1,
            enTwitter = 2
        };

        private SubscribersType type;
        private string subject;
        private string url;
        private string userName;
        private string password;
        private TimeSpan refresh;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances when
        /// loading.
        /// </summary>
        public Subscriber()
        {

        }

        public Subscriber(SubscribersType type, string subject, string userName, string password, TimeSpan refresh)
        {
            this.type = type;
            this.subject = subject;
            this.userName = userName;
            this.password = password;
            this.refresh = refresh;
        }

        /// <summary>
        /// In the feed form the credentials become empty strings, while the credentials form above
        /// leaves Url null.
        /// </summary>
        public Subscriber(SubscribersType type, string subject, string url, TimeSpan refresh)
        {
            this.type = type;
            this.subject = subject;
            this.url = url;
            this.userName = "";
            this.password = "";
            this.refresh = refresh;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public SubscribersType Type
        {
            get { return type; }
            set { type = value; }
        }

        [System.Xml.Serialization.XmlElement("Type")]
        public int XmlType
        {
            get { return (int)type; }
            set { type = (SubscribersType)value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public TimeSpan Refresh
        {
            get { return refresh; }
            set { refresh = value; }
        }

        [System.Xml.Serialization.XmlElement("Refresh")]
        public long XmlRefresh
        {
            // The cast truncates: a 90-second interval has TotalMinutes 1.5, is stored as 1 and
            // reloads as one minute.
            get { return (long)refresh.TotalMinutes; }
            set { refresh = TimeSpan.FromMinutes(value); }
        }
    }
}
