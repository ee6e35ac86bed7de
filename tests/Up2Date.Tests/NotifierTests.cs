using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Up2Date.Tests
{
    /// <summary>
    /// Runs on an X display (xvfb-run): notices are real forms, closed by a real click (xdotool).
    /// </summary>
    public class NotifierTests
    {
        private Form parent;

        private class Shown
        {
            public Rectangle Bounds;
            public string Label;
            public string[] Lines;
            public bool Rounded;
        }

        private Shown[] OnScreen()
        {
            return (Shown[])parent.Invoke(new Func<Shown[]>(() => Application.OpenForms.OfType<Notifier>().Where(n => n.Visible).Select(n => new Shown
            {
                Bounds = n.Bounds,
                Label = n.Controls.Find("label", true)[0].Text,
                Lines = ((TextBox)n.Controls.Find("txtMessage", true)[0]).Lines,
                Rounded = n.Region != null,
            }).ToArray()));
        }

        /// <summary>
        /// Waits until the notice with this label is the only one on screen, or with null, none.
        /// </summary>
        private Shown WaitFor(string label)
        {
            for (int i = 0; i < 100; i++)
            {
                Shown[] shown = OnScreen();
                if (label == null ? shown.Length == 0 : shown.Length == 1 && shown[0].Label == label)
                    return shown.FirstOrDefault();
                Thread.Sleep(100);
            }
            throw new TimeoutException("No notice " + label);
        }

        /// <summary>
        /// Clicks a notice a moment after it shows, as a person would; a click at the instant a
        /// window maps is lost.
        /// </summary>
        private static void Click(Shown notice)
        {
            Thread.Sleep(1000);
            Process xdotool = Process.Start("xdotool", string.Format("mousemove {0} {1} click 1 mousemove 0 0", notice.Bounds.X + 20, notice.Bounds.Y + 75));
            xdotool.WaitForExit();
        }

        [Fact]
        public void NoticesShowOneAtATimeAndObeyPauseResumeClear()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                parent = new Form();
                parent.Shown += delegate { ready.Set(); };
                Application.Run(parent);
            });
            ui.Start();
            Assert.True(ready.WaitOne(10000));
            try
            {
                Notifier.show(parent, "line one\nline two", "First", null);
                Notifier.show(parent, "next", "Second", null);
                Shown first = WaitFor("First");
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                Assert.Equal(new Rectangle(screen.Width - 374, screen.Height - 85 - 50, 374, 85), first.Bounds);
                Assert.Equal(new[] { "line one", "line two" }, first.Lines);
                Assert.True(first.Rounded);
                Thread.Sleep(1000);
                Assert.Equal("First", OnScreen().Single().Label);

                Click(first);
                Click(WaitFor("Second"));

                Notifier.show(parent, "1\n2\n3\n4", "Long", null);
                Shown tall = WaitFor("Long");
                Assert.Equal(185, tall.Bounds.Height);
                Click(tall);
                WaitFor(null);

                Notifier.Pause();
                Notifier.show(parent, "held", "Held", null);
                Thread.Sleep(1500);
                Assert.Empty(OnScreen());
                Notifier.Resume();
                Shown held = WaitFor("Held");

                Notifier.show(parent, "dropped", "Dropped", null);
                Notifier.Clear();
                Click(held);
                Thread.Sleep(1500);
                Assert.Empty(OnScreen());
            }
            finally
            {
                Notifier.Stop();
                parent.Invoke(new Action(parent.Close));
                ui.Join();
            }
        }
    }
}
