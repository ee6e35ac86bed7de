using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Up2Date.Tests
{
    public class RSSNotifierTests
    {
        private const string Feed =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>News</title><language>he</language>" +
            "<item><title>First</title><description>One</description><link>http://localhost/1</link><guid>id-1</guid></item>" +
            "<item><title>Second</title><description>Two</description><guid>id-2</guid></item>" +
            "</channel></rss>";

        private static string WriteFeed()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Feed);
            return path;
        }

        private readonly BlockingCollection<List<RSSNotifierEventArgs>> calls = new BlockingCollection<List<RSSNotifierEventArgs>>();

        /// <summary>
        /// Starts a notifier on a ten-minute interval whose listener puts each call into calls.
        /// </summary>
        private RSSNotifier Watch(string url, bool notifyOnStartup)
        {
            Settings.instance.NotifyEventsOnStartup = notifyOnStartup;
            RSSNotifier notifier = new RSSNotifier("News", url, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(5));
            notifier.NotifierEventHandler = delegate(object sender, List<RSSNotifierEventArgs> e) { calls.Add(e); };
            notifier.start();
            return notifier;
        }

        [Fact]
        public void FeedItemsReachTheListener()
        {
            RSSNotifier notifier = Watch(WriteFeed(), true);
            List<RSSNotifierEventArgs> items;
            Assert.True(calls.TryTake(out items, 10000));
            notifier.stop();

            Assert.Equal(2, items.Count);
            Assert.Equal("News", items[0].Subject);
            Assert.Equal("First", items[0].Title);
            Assert.Equal("One", items[0].Message);
            Assert.Equal(new Uri("http://localhost/1"), items[0].Link);
            Assert.Equal("id-1", items[0].Id);
            Assert.True(items[0].RightToLeft);
            Assert.Equal("Second", items[1].Title);
            Assert.Null(items[1].Link);
            Assert.Equal("id-2", items[1].Id);
        }

        [Fact]
        public void UnreadableFeedNeverCallsTheListener()
        {
            RSSNotifier notifier = Watch(Path.Combine(Path.GetTempPath(), "no-such-feed.rss"), true);
            notifier.update();
            List<RSSNotifierEventArgs> items;
            Assert.False(calls.TryTake(out items, 1000));
            notifier.stop();
        }

        [Fact]
        public void WithoutStartupNotificationNothingArrivesUntilUpdateAndStopEndsTheThread()
        {
            RSSNotifier notifier = Watch(WriteFeed(), false);
            List<RSSNotifierEventArgs> items;
            Assert.False(calls.TryTake(out items, 1000));

            notifier.update();
            Assert.True(calls.TryTake(out items, 10000));
            Assert.Equal(2, items.Count);
            while (calls.TryTake(out items, 1000)) { }

            notifier.stop();
            notifier.update();
            Assert.False(calls.TryTake(out items, 1000));
        }

        [Fact]
        public void ALinkThatIsNotAnAddressDoesNotEndTheWatch()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Feed.Replace("http://localhost/1", "news/1"));
            RSSNotifier notifier = Watch(path, true);
            List<RSSNotifierEventArgs> items;
            Assert.False(calls.TryTake(out items, 1000));

            File.WriteAllText(path, Feed);
            notifier.update();
            Assert.True(calls.TryTake(out items, 10000));
            notifier.stop();
        }

        [Fact]
        public void PausedNotifierFetchesAgainOnlyWhenResumedAndStopsWhilePaused()
        {
            RSSNotifier notifier = Watch(WriteFeed(), true);
            List<RSSNotifierEventArgs> items;
            Assert.True(calls.TryTake(out items, 10000));

            notifier.pause();
            Assert.False(calls.TryTake(out items, 1000));
            notifier.resume();
            Assert.True(calls.TryTake(out items, 10000));

            notifier.pause();
            notifier.stop();
            Thread thread = (Thread)typeof(RSSNotifier).GetField("rssThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notifier);
            Assert.True(thread.Join(5000));
        }
    }
}
