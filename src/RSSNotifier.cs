/*
 * Watches one RSS feed on a background thread and passes each fetched batch of items to a
 * subscribed handler. The thread waits on an auto-reset event between fetches. Each wait lasts as
 * long as the shared delay field says. The start, update, pause, resume and stop methods change
 * delay or the stopping flag, then set the event so the waiting thread rechecks them. With a
 * refresh of zero, the thread adapts the interval after each fetch, between one minute and
 * fourteen days. Call start after construction and before the other controls.
 */
using System;
using System.Collections.Generic;
using RssGears.Feeds.Rss;
using System.Threading;


namespace Up2Date
{
    /// <summary>
    /// Carries one feed item to the handler, tagged with the notifier's subject and the feed's text
    /// direction.
    /// </summary>
    public class RSSNotifierEventArgs : EventArgs
    {
        public String Subject;
        public String Title;
        public String Message;
        public Uri Link;
        public String Id;
        public bool RightToLeft;

        public RSSNotifierEventArgs(string subject, string title, string message, Uri link, string id, bool rightToLeft)
        {
            Subject = subject;
            Title = title;
            Message = message;
            Link = link;
            Id = id;
            RightToLeft = rightToLeft;
        }
    }
    public class RSSNotifier : INotificator
    {
        /// <summary>
        /// The list holds every item of one successful fetch, whether or not it was seen before.
        /// </summary>
        public delegate void RSSNotifierEventHandler(object sender, List<RSSNotifierEventArgs> e);
        public RSSNotifierEventHandler NotifierEventHandler;

        string subject;
        /// <summary>
        /// Read by the thread before each wait and written from other threads by the control
        /// methods; TimeSpan.MaxValue stands for paused.
        /// </summary>
        TimeSpan delay = TimeSpan.FromMinutes(5);
        TimeSpan refresh;
        /// <summary>
        /// Each Set releases at most one wait, after which the thread rereads delay and stopping.
        /// </summary>
        EventWaitHandle wh = new AutoResetEvent(false);
        bool stopping = false;
        Thread rssThread;
        String url;
        TimeSpan currentSmartRefresh;

        /// <summary>
        /// A zero refresh selects adaptive mode, starting at currentSmartRefresh; the thread is
        /// created here but only runs once start is called.
        /// </summary>
        public RSSNotifier(String subject, String url, TimeSpan refresh, TimeSpan currentSmartRefresh)
        {
            try
            {
                Logger.Log("RSSNotifier Start");
                this.subject = subject;
                this.refresh = refresh;
                this.currentSmartRefresh = currentSmartRefresh;

                if (refresh == TimeSpan.Zero)
                {
                    delay = currentSmartRefresh;
                }
                else
                {
                    delay = refresh;
                }
                this.url = url;
                rssThread = new Thread(RssThread);
            }
            finally
            {
                Logger.Log("RSSNotifier Done");
            }
        }

        public void start()
        {
            try
            {
                Logger.Log("RSSNotifier.start Start");
                // A Thread can be started only once, so a second call to start throws.
                rssThread.Start();
            }
            finally
            {
                Logger.Log("RSSNotifier.start Done");
            }
        }

        public void update() // force the notifier to over look the delay, and be urgent.
        {
            try
            {
                Logger.Log("RSSNotifier.update Start");
                // The zero delay plus the signal wakes a waiting thread to fetch now; after the
                // short sleep the fixed refresh is restored and the event set again.
                delay = TimeSpan.Zero;
                wh.Set();
                Thread.Sleep(100);  // this is to let the thread that UP date was called to be over with calling the web. 
                delay = refresh;
                wh.Set();
            }
            finally
            {
                Logger.Log("RSSNotifier.update Done");
            }
        }

        public void stop()
        {
            try {
                Logger.Log("RSSNotifier.stop Start");
                // The flag is set before the signal so the woken wait sees it at the exit check; a
                // fetch already running finishes first.
                stopping = true;
                wh.Set();
            }
            finally
            {
                Logger.Log("RSSNotifier.stop Done");
            }
       }

        public void pause()
        {
            try
            {
                Logger.Log("RSSNotifier.pause Start");
                // The thread's next wait becomes untimed and only ends on another signal.
                delay = TimeSpan.MaxValue;
                wh.Set();
            }
            finally
            {
                Logger.Log("RSSNotifier.pause Done");
            }
        }

        public void resume()
        {
            try
            {
                Logger.Log("RSSNotifier.resume Start");
                // Same choice as the constructor, so resuming in adaptive mode keeps the interval
                // learned so far.
                if (refresh == TimeSpan.Zero)
                {
                    delay = currentSmartRefresh;
                }
                else
                {
                    delay = refresh;
                }
                
                wh.Set();
            }
            finally
            {
                Logger.Log("RSSNotifier.resume Done");
            }
        }
        void RssThread()
        {
            try
            {
                try
                {
                    Logger.Log("RSSNotifier.RssThread Start");

                    // Without this setting, the first fetch comes only after one full delay or an
                    // early signal.
                    if (! Settings.instance.NotifyEventsOnStartup)
                    {
                        wh.WaitOne(delay);
                    }

                    while (!stopping)
                    {
                        // A failed fetch or report is logged here, and the next wait below still
                        // follows, so one error does not end the watch.
                        try
                        {
                        RssFeed feed = RssReader.GetFeed(url);
                        if (feed.ErrorMessage == null || feed.ErrorMessage == "")
                        {
                            Logger.Log("RSSNotifier.RssThread Got RSS Feed");
                            if (refresh == TimeSpan.Zero)
                            {
                                int unknown = 0; // we will consider unknown messages in the RSS 
                                
                                foreach (RssItem item in feed.Items)
                                {
                                    // One unseen Guid is enough, so the loop stops there and
                                    // unknown ends as 0 or 1.
                                    if(! MessgesCache.Instance.exists(item.Guid)) {
                                        unknown ++;
                                        break;
                                    }
                                }

                            
                                if(unknown > 0) {
                                    // With 10 minutes, an unseen item gives 5, all-known items
                                    // give 20; 1.5 minutes halves to 0.75 and is raised to 1.
                                    currentSmartRefresh = TimeSpan.FromMinutes(currentSmartRefresh.TotalMinutes / 2);
                                    if(currentSmartRefresh < TimeSpan.FromMinutes(1)) {
                                        currentSmartRefresh = TimeSpan.FromMinutes(1);
                                    }
                                } else {
                                    currentSmartRefresh = TimeSpan.FromMinutes(currentSmartRefresh.TotalMinutes * 2);
                                    if(currentSmartRefresh > TimeSpan.FromDays(14)) {
                                        currentSmartRefresh = TimeSpan.FromDays(14);
                                    }

                                }

                                delay = currentSmartRefresh;
                            }

                            if(NotifierEventHandler != null) {
                                List<RSSNotifierEventArgs> rssItems = new List<RSSNotifierEventArgs>();

                                foreach (RssItem item in feed.Items)
                                {
                                    // An empty or missing link becomes a null Uri rather than a
                                    // failed construction.
                                    rssItems.Add(new RSSNotifierEventArgs(subject, item.Title, item.Description, 
                                        string.IsNullOrEmpty(item.Link) ? null : new Uri(item.Link), 
                                        item.Guid, Utils.isRightToLeftLangaude(feed.Language)));
                                }
                            Logger.Log("RSSNotifier.RssThread Before Notification");
                            NotifierEventHandler(this, rssItems);
                            Logger.Log("RSSNotifier.RssThread Before Notification");
                            }
                        }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("RSSNotifier.RssThread Exception:" + ex.Message);
                        }
                    
                        // A wake-up while paused loops back into another wait, so only resume,
                        // update or stop lets the next fetch run. Stop ends the wait even while
                        // paused, and the outer loop then ends.
                        while (true)
                        {
                            if (delay == TimeSpan.MaxValue) // MaxValue means that the notifer on pause. Infenite wait until resumed.
                            {
                                wh.WaitOne();
                            }
                            else
                            {
                                wh.WaitOne(delay);
                            }
                            // A timeout or signal while not paused ends the wait, as does
                            // stopping; a signal that leaves delay at MaxValue waits again.
                            if (delay != TimeSpan.MaxValue || stopping) break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the per-fetch handler ends the loop and the thread.
                    Logger.Log("GMailNotifier.GmailThread Exception:" + ex.Message);
                }
            }
            finally
            {
                Logger.Log("RSSNotifier.RssThread Done");
            }

        }
    }
}
