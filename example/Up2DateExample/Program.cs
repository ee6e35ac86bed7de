using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Up2Date;

namespace Up2DateExample
{
    /// <summary>
    /// Plays the program that uses the library. Arguments add subscriptions that are not saved yet:
    ///   feed SUBJECT URL
    ///   twitter SUBJECT USER PASSWORD [STATUS]   (the status is posted at start)
    /// </summary>
    static class Program
    {
        static Form mainForm;
        static List<INotificator> notifiers = new List<INotificator>();
        static Dictionary<string, string> statuses = new Dictionary<string, string>();

        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("Load: " + SubscribersData.Load());
            SubscribersData data = SubscribersData.Instance;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "feed" && i + 2 < args.Length)
                {
                    if (data.getSubscriber(args[i + 1]) == null)
                        data.addSubscriber(Subscriber.SubscribersType.enRSS, args[i + 1], args[i + 2], TimeSpan.Zero);
                    i += 2;
                }
                else if (args[i] == "twitter" && i + 3 < args.Length)
                {
                    string subject = args[i + 1];
                    if (data.getSubscriber(subject) == null)
                        data.addSubscriber(Subscriber.SubscribersType.enTwitter, subject, args[i + 2], args[i + 3], TimeSpan.Zero);
                    i += 3;
                    if (i + 1 < args.Length && args[i + 1] != "feed" && args[i + 1] != "twitter")
                        statuses[subject] = args[++i];
                }
            }
            Console.WriteLine("Save: " + SubscribersData.Save());

            Settings.instance.NotifyEventsOnStartup = true;
            mainForm = new Form();
            mainForm.Text = "Up2Date";
            mainForm.Shown += delegate { Start(); };
            // Before the form's handle goes, so that no notice is handed to it afterwards.
            mainForm.FormClosing += delegate
            {
                foreach (INotificator notifier in notifiers)
                    notifier.stop();
                Notifier.Stop();
            };
            Application.Run(mainForm);
        }

        static void Start()
        {
            foreach (Subscriber subscriber in SubscribersData.Instance.getSubscribers())
            {
                Console.WriteLine("Subscription: " + subscriber.Type + " " + subscriber.Subject);
                if (subscriber.Type == Subscriber.SubscribersType.enRSS)
                {
                    RSSNotifier notifier = new RSSNotifier(subscriber.Subject, subscriber.Url, subscriber.Refresh, TimeSpan.FromMinutes(5));
                    notifier.NotifierEventHandler = ShowFeedItems;
                    notifiers.Add(notifier);
                    notifier.start();
                }
                else if (subscriber.Type == Subscriber.SubscribersType.enTwitter)
                {
                    Subscriber account = subscriber;
                    ThreadPool.QueueUserWorkItem(delegate { ShowTimeline(account); });
                }
            }
        }

        static void ShowFeedItems(object sender, List<RSSNotifierEventArgs> items)
        {
            foreach (RSSNotifierEventArgs item in items)
            {
                if (MessgesCache.Instance.exists(item.Id))
                    continue;
                Notifier.show(mainForm, item.Title + "\n" + item.Message, item.Subject, null);
                MessgesCache.Instance.add(item.Id);
            }
        }

        static void ShowTimeline(Subscriber account)
        {
            TwitterManager twitter = new TwitterManager(account.UserName, account.Password);
            string status;
            if (statuses.TryGetValue(account.Subject, out status))
                twitter.SendTwitter(status);
            XmlDocument timeline = twitter.getFriendsTimeLine();
            if (timeline == null)
                return;
            foreach (XmlNode item in timeline.SelectNodes("/rss/channel/item"))
            {
                string text = item.SelectSingleNode("description").InnerText;
                // An item reads "screen_name: text".
                TwitterFriendInfo author = twitter.getFriendInfo(text.Split(':')[0]);
                Notifier.show(mainForm, text, account.Subject, author == null ? null : author.Image);
            }
        }
    }
}
