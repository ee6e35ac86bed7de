/*
 * Wraps a TwitterAPI object with one account's user name and password to post status updates,
 * fetch the friends timeline and look up a friend's name and profile picture. Each public call
 * logs its start and end through Logger, catches every exception and logs its message, so failures
 * show up as a null result or no effect. Friend lookups fetch the whole friends list once, keep it
 * as an XmlDocument and search it on each call; the picture comes from a separate web request.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Xml;
using System.Reflection;
using System.Drawing;

namespace Up2Date
{
    /// <summary>
    /// This is a wrapper class for the methods provided by the TwitterAPI class
    /// </summary>
    public class TwitterManager
    {
        private TwitterAPI twitter;
        private string user;
        private string password;
        /// <summary>
        /// Cached friends list; null means it is not loaded yet or the last load failed.
        /// </summary>
        private XmlDocument friendsXmlDoc = null;

        public TwitterManager(string user, string password)
        {
            // ServicePointManager is process-wide, so this drops the Expect: 100-continue header
            // on every later HTTP request in the program, not only on this object's requests.
            System.Net.ServicePointManager.Expect100Continue = false; //Fix for Twit status updates

            this.twitter = new TwitterAPI();
            this.twitter.Source = Up2Date.Properties.Resources.ApplicationName; //This sets the name that will show up on the user's "source" variable
            this.twitter.TwitterClient = Up2Date.Properties.Resources.ApplicationName; //This sets the client name in the users Twitter settings
            Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            this.twitter.TwitterClientVersion = string.Format("{0}.{1}", AssemblyVersion.Major, AssemblyVersion.Minor); //This sets the client version in the users Twitter settings

            this.user = user;
            this.password = password;

        }

        /// <summary>
        /// This method sends a tweet back to the provided twitter credentials
        /// </summary>
        public void SendTwitter(string text)
        {
            try
            {
                Logger.Log("TwitterManager.SendTwitter Start");
                // Afterwards only a log entry shows whether the update failed; the caller is never
                // told.
                this.twitter.Update(this.user, this.password, text, TwitterAPI.OutputFormatType.XML);
            }
            catch (Exception e)
            {
                Logger.Log("TwitterManager.SendTwitter Exception:" + e.Message);
            }
            finally
            {
                Logger.Log("TwitterManager.SendTwitter Done");
            }
        }

        /// <summary>
        /// Retrieve the authenticating user's friends' timeline in RSS form
        /// </summary>
        public XmlDocument getFriendsTimeLine()
        {
            try
            {
                Logger.Log("TwitterManager.getFriendsTimeLine Start");
                return this.twitter.GetFriendsTimelineAsRSS(this.user, this.password);
            }
            catch (Exception e)
            {
                Logger.Log("TwitterManager.getFriendsTimeLine Exception:" + e.Message);
                // Null here stands for any failure, so callers must check it before reading the
                // document.
                return null;
            }
            finally
            {
                Logger.Log("TwitterManager.getFriendsTimeLine Done");
            }
        }

        /// <summary>
        /// Fetches the whole friends list once as XML and caches it for getFriendInfo; on failure
        /// the cache is left null, so the next lookup fetches again.
        /// </summary>
        public void loadFreindInfo()
        {
            try
            {
                Logger.Log("TwitterManager.loadFreindInfo Start");
                string allFriends = this.twitter.GetFriends(this.user, this.password, TwitterAPI.OutputFormatType.XML);
                this.friendsXmlDoc = new XmlDocument();
                this.friendsXmlDoc.LoadXml(allFriends);

            }
            catch (Exception e)
            {
                Logger.Log("TwitterManager.loadFreindInfo Exception:" + e.Message);
                // The new document is assigned before LoadXml, so this reset keeps a half-built
                // document from being used as the cache.
                this.friendsXmlDoc = null;
            }
            finally
            {
                Logger.Log("TwitterManager.loadFreindInfo Done");
            }
        }

        /// <summary>
        /// Finds a friend by exact, case-sensitive screen name in the cached list, loading the list
        /// first if needed. Returns null when there is no match or anything fails, including when
        /// the list could not be loaded.
        /// </summary>
        public TwitterFriendInfo getFriendInfo(string friendName)
        {
            try
            {
                Logger.Log("TwitterManager.getFriendInfo Start");
                if (this.friendsXmlDoc == null)
                {
                    loadFreindInfo();
                }
                XmlNode users = null;
                // Only the top level is searched; if several nodes are named "users", the last one
                // wins.
                for (int i = 0; i < this.friendsXmlDoc.ChildNodes.Count; i++)
                {
                    if (this.friendsXmlDoc.ChildNodes[i].Name == "users")
                    {
                        users = this.friendsXmlDoc.ChildNodes[i];
                    }
                }
                if (users != null)
                {
                    for (int i = 0; i < users.ChildNodes.Count; i++)
                    {
                        if (users.ChildNodes[i].Name == "user")
                        {
                            string friendNickName = null;
                            string friendScreenName = null;
                            string url = null;

                            for (int j = 0; j < users.ChildNodes[i].ChildNodes.Count; j++)
                            {
                                XmlNode node = users.ChildNodes[i].ChildNodes[j];
                                // Element names are compared in lower case, so "Screen_Name" also
                                // matches; all other elements are ignored.
                                switch (node.Name.ToLower())
                                {
                                    case "name":
                                        {
                                            friendNickName = node.InnerText;
                                        }
                                        break;
                                    case "screen_name":
                                        {
                                            friendScreenName = node.InnerText;
                                        }
                                        break;
                                    case "profile_image_url":
                                        {
                                            url = node.InnerText;
                                        }
                                        break;
                                }

                                // Once a user's screen name is known and differs, the rest of that
                                // user is skipped. For example, when looking for "bob", a user
                                // whose screen_name is "alice" is abandoned as soon as that
                                // element is read.
                                if ((friendScreenName != null) && (friendName != friendScreenName))
                                    break;

                            }

                            if (friendName == friendScreenName)
                            {
                                // If LoadPicture throws, for example when the user has no image
                                // URL and url is null, control ends in the catch block and the
                                // lookup returns null rather than a friend without a picture.
                                return new TwitterFriendInfo(friendScreenName, friendNickName, LoadPicture(url));
                            }
                        }
                    }
                }
                // Reached when no users element exists or no user has the requested screen name.
                return null;
            }
            catch (Exception e)
            {
                Logger.Log("TwitterManager.getFriendInfo Exception:" + e.Message);
                return null;
            }
            finally
            {
                Logger.Log("TwitterManager.getFriendInfo Done");
            }
        }

        /// <summary>
        /// Downloads the image at url with a GET request and returns it as a Bitmap, or null if the
        /// response has no stream. It has no catch, so network or image errors reach the caller
        /// after the finally block closes the streams.
        /// </summary>
        private Bitmap LoadPicture(string url)
        {
            HttpWebRequest wreq;
            HttpWebResponse wresp;
            Stream mystream;
            Bitmap bmp = null;

            mystream = null;
            wresp = null;

            try
            {
                wreq = (HttpWebRequest)WebRequest.Create(url);
                wreq.AllowWriteStreamBuffering = true;
                wresp = (HttpWebResponse)wreq.GetResponse();

                // GDI+ needs a Bitmap's source stream for the Bitmap's whole life, so the picture
                // is copied into a Bitmap of its own before the stream is closed below.
                if((mystream = wresp.GetResponseStream()) != null)
                    using (Bitmap source = new Bitmap(mystream))
                        bmp = new Bitmap(source);
            }
            finally
            {
                if (mystream != null)
                    mystream.Close();
                if (wresp != null)
                    wresp.Close();
            }
            return (bmp);
        }
    }
}
