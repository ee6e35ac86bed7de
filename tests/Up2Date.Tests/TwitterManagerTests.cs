using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

namespace Up2Date.Tests
{
    /// <summary>
    /// Against the stand-in server (stubs/twitter/server.py) on a free loopback port.
    /// </summary>
    public class TwitterManagerTests : IDisposable
    {
        private readonly Process server;

        public TwitterManagerTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string accounts = Path.GetTempFileName();
            File.WriteAllText(accounts, "[{\"screen_name\": \"alice\", \"password\": \"a-secret\", \"name\": \"Alice\", \"follows\": [\"bob\"]}," +
                " {\"screen_name\": \"bob\", \"password\": \"b-secret\", \"name\": \"Bob the Builder\", \"follows\": []}]");
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.py");
            server = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" {1} \"{2}\"", script, port, accounts)) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Environment.SetEnvironmentVariable("TWITTER_API_URL", "http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }

        [Fact]
        public void PostsReadsTimelineAndLooksUpFriends()
        {
            TwitterManager alice = new TwitterManager("alice", "a-secret");
            new TwitterManager("bob", "b-secret").SendTwitter("Can we fix it?");
            alice.SendTwitter("Hello & welcome");

            XmlDocument timeline = alice.getFriendsTimeLine();
            Assert.Equal(new[] { "alice: Hello & welcome", "bob: Can we fix it?" },
                timeline.SelectNodes("/rss/channel/item/title").Cast<XmlNode>().Select(n => n.InnerText).ToArray());

            TwitterFriendInfo bob = alice.getFriendInfo("bob");
            Assert.Equal("Bob the Builder", bob.Name);
            Assert.Equal(new Size(48, 48), bob.Image.Size);
            Assert.Equal(Color.FromArgb(70, 130, 180), bob.Image.GetPixel(10, 10));
            Assert.Null(alice.getFriendInfo("nobody"));

            Assert.Null(new TwitterManager("alice", "wrong").getFriendsTimeLine());
        }
    }
}
