using System;
using System.IO;
using System.Security.Cryptography;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Up2Date.Tests
{
    public class SubscribersDataTests
    {
        private static string DataFile
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Up2Date\\" + SubscribersData.DATA_FILE_NAME; }
        }

        private static void Reset()
        {
            SubscribersData.Instance.getSubscribers().Clear();
            Settings.instance.PasswordProtection = false;
            Settings.instance.Password = null;
            if (File.Exists(DataFile))
                File.Delete(DataFile);
        }

        [Fact]
        public void EntriesAreAddedFoundRemovedSavedAndLoaded()
        {
            Reset();
            SubscribersData data = SubscribersData.Instance;
            data.addSubscriber(Subscriber.SubscribersType.enRSS, "News", "http://localhost/news.rss", TimeSpan.FromMinutes(10));
            data.addSubscriber(Subscriber.SubscribersType.enTwitter, "Friends", "alice", "secret", TimeSpan.FromMinutes(0));
            data.addSubscriber(Subscriber.SubscribersType.enRSS, "Gone", "http://localhost/gone.rss", TimeSpan.FromMinutes(5));
            data.removeSubscriber("Gone");
            Assert.Null(data.getSubscriber("Gone"));
            Assert.Equal("alice", data.getSubscriber("Friends").UserName);

            Assert.True(SubscribersData.Save());
            string saved = File.ReadAllText(DataFile);
            Assert.DoesNotContain("News", saved);
            // Not under the former built-in key, which every copy of the program holds.
            string plain = "";
            try { plain = Utils.Decrypt(saved, "YOUR_ENCRYPTION_KEY", true); } catch (CryptographicException) { }
            Assert.DoesNotContain("News", plain);
            data.getSubscribers().Clear();
            Assert.Equal(SubscribersData.LoadReasults.OK, SubscribersData.Load());

            Assert.Equal(2, data.getSubscribers().Count);
            Subscriber feed = data.getSubscriber("News");
            Assert.Equal(Subscriber.SubscribersType.enRSS, feed.Type);
            Assert.Equal("http://localhost/news.rss", feed.Url);
            Assert.Equal(TimeSpan.FromMinutes(10), feed.Refresh);
            Subscriber account = data.getSubscriber("Friends");
            Assert.Equal(Subscriber.SubscribersType.enTwitter, account.Type);
            Assert.Equal("alice", account.UserName);
            Assert.Equal("secret", account.Password);
            Assert.Equal(TimeSpan.Zero, account.Refresh);

            // A file saved under that key before still loads.
            File.WriteAllText(DataFile, Utils.Encrypt(Utils.Unprotect(saved), "YOUR_ENCRYPTION_KEY", true));
            data.getSubscribers().Clear();
            Assert.Equal(SubscribersData.LoadReasults.OK, SubscribersData.Load());
            Assert.Equal(2, data.getSubscribers().Count);
        }

        [Fact]
        public void ProtectedDataDoesNotLoadUnderAnotherPassword()
        {
            Reset();
            Settings.instance.PasswordProtection = true;
            Settings.instance.Password = "right password";
            SubscribersData.Instance.addSubscriber(Subscriber.SubscribersType.enRSS, "News", "http://localhost/news.rss", TimeSpan.FromMinutes(10));
            Assert.True(SubscribersData.Save());

            Settings.instance.Password = "wrong password";
            Assert.Equal(SubscribersData.LoadReasults.CRYPTERROR, SubscribersData.Load());

            Settings.instance.Password = "right password";
            Assert.Equal(SubscribersData.LoadReasults.OK, SubscribersData.Load());
            Assert.NotNull(SubscribersData.Instance.getSubscriber("News"));
            Reset();
        }

        [Fact]
        public void MissingDataFileIsAnIOError()
        {
            Reset();
            Assert.Equal(SubscribersData.LoadReasults.IOERROR, SubscribersData.Load());
        }
    }
}
