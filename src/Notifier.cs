using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;


namespace Up2Date
{
    public class Notifier : Form
    {
        private const int SW_SHOWNOACTIVATE = 4;
        private const int HWND_TOPMOST = -1;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SND_NODEFAULT = 0x0002;
        private const uint SND_ALIAS = 0x00010000;

        private IContainer components;
        private TextBox txtMessage;
        private System.Windows.Forms.Timer tmrHide;
        private System.Windows.Forms.Timer tmrShow;
        private PictureBox icon;
        private Label label1;
        private Panel panel1;
        private PictureBox pictureBox2;
        private ToolTip toolTip1;
        private Label label;

        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,      // x-coordinate of upper-left corner
            int nTopRect,       // y-coordinate of upper-left corner
            int nRightRect,     // x-coordinate of lower-right corner
            int nBottomRect,    // y-coordinate of lower-right corner
            int nWidthEllipse,  // width of ellipse
            int nHeightEllipse  // height of ellipse
        );




        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(int
               hWnd,
         int hWndInsertAfter,
         int X,
         int Y,
         int cx,
         int cy,
         uint uFlags);

        private static Queue<NotifierData> messageQueue = new Queue<NotifierData>();

        #region static vars
        private static Thread notifierThread = null;
        private static EventWaitHandle notifierThreadWaitHandler = new AutoResetEvent(false);
        private static int m_nShowTime = 50;
        private static int m_nHideTime = 100;
        private bool m_bFirst;
        #endregion

        #region static methods

        private delegate void doShowInvoker(NotifierData nd);

        private static bool stop = false;
        private static bool pause = false;
        private static int notifiersCount = 0;
        private static List<Notifier> activeNotifiers = new List<Notifier>();
        #endregion

        public Notifier()
        {
            InitializeComponent();
        }

        public void Initialize(bool bLarge)
        {
            // uygulamaya özel süreyi atýyoruz...
            tmrHide.Interval = m_nHideTime;
            tmrShow.Interval = m_nShowTime;
            if (bLarge)
            {
                Height = Height + 100; // uygulamaya özel olarak, default olarak bu deðeri kullanýyoruz...
            }
            try
            {
                // Rounded 20-pixel corners apply only when no skin is set.
                if (string.IsNullOrEmpty(Settings.instance.Skin))
                {
                    // Standart Up2Date...
                    Region = System.Drawing.Region.FromHrgn(CreateRoundRectRgn(0, 0, Width, Height, 20, 20));
                    panel1.Region = System.Drawing.Region.FromHrgn(CreateRoundRectRgn(0, 0, panel1.Width,
                        panel1.Height, 20, 20));
                }

                // count is the number of other active notices; each stacks one (toolHeight + 5)
                // step higher. With a 1080-high screen, 374x85 form and none other: X = 1920 - 374
                // = 1546, Y = 1080 - 85 - 50 = 945.
                int count = activeNotifiers.Count - 1;
                int toolHeight = this.Height;
                if (count > 0)
                {
                    toolHeight = activeNotifiers[count - 1].Height;
                }

                Location = new Point(Screen.PrimaryScreen.Bounds.Width - Width, Screen.PrimaryScreen.Bounds.Height -
                  Height - (50 + ((toolHeight + 5) * (count))));
            }
            catch (Exception e)
            {

            }


        }

        private static void ShowInactiveTopmost(Form frm)
        {
            // Shows the window without activating it, and SetWindowPos makes it topmost at its
            // current bounds, so the notice never takes focus.
            ShowWindow(frm.Handle, SW_SHOWNOACTIVATE);
            SetWindowPos(frm.Handle.ToInt32(), HWND_TOPMOST, frm.Left, frm.Top, frm.Width, frm.Height, SWP_NOACTIVATE);



        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
       
        #region notifying


        public static void Stop()
        {
            stop = true;

            notifierThreadWaitHandler.Set();
        }

        /// <summary>
        /// Drops only queued notices; ones already on screen stay.
        /// </summary>
        public static void Clear()
        {
            messageQueue.Clear();
            notifierThreadWaitHandler.Set();
        }

        public static void Pause()
        {
            pause = true;
            notifierThreadWaitHandler.Set();
        }

        public static void Resume()
        {
            pause = false;
            notifierThreadWaitHandler.Set();
        }

        public static void show(Form parent, string strMessage, string strLabel, Image icon)
        {
            NotifierData nd = new NotifierData(parent, strMessage, strLabel, icon);

            lock (messageQueue)
            {
                messageQueue.Enqueue(nd);
            }

            // The worker thread starts lazily on the first notice.
            if (notifierThread == null)
            {
                notifierThread = new Thread(new ThreadStart(NotifierThread));
                notifierThread.Start();
            }

            notifierThreadWaitHandler.Set();
        }



        /// <summary>
        /// Worker loop: shows at most one notice at a time (notifiersCount &lt; 1) and then blocks
        /// on the AutoResetEvent; every state change calls Set so the loop re-checks stop, pause
        /// and the queue.
        /// </summary>
        private static void NotifierThread()
        {
            while (!stop)
            {
                if (!pause)
                {
                    NotifierData nd;

                    lock (activeNotifiers)
                    {
                        if (notifiersCount < 1)
                        {
                            lock (messageQueue)
                            {
                                if (messageQueue.Count > 0)
                                {
                                    nd = messageQueue.Dequeue();
                                    notifiersCount++;
                                    doShow(nd);
                                    // SND_ALIAS plays the named system sound; SND_NODEFAULT keeps
                                    // silent rather than playing the default sound if the alias
                                    // has none.
                                    NativeMethods.sndPlaySoundW("MailBeep", SND_ALIAS | SND_NODEFAULT);
                                }
                            }
                        }
                    }
                }
                notifierThreadWaitHandler.WaitOne();
            }
        }

        private static void doShow(NotifierData nd)
        {
            // Forms must be created on the parent's UI thread; BeginInvoke returns at once, so the
            // worker releases its locks before this runs.
            if (nd.parent.InvokeRequired)
            {
                nd.parent.BeginInvoke(new doShowInvoker(doShow), nd);
                return;
            }

            try
            {
                lock (activeNotifiers)
                {
                    string[] lines = nd.strMessage.Split('\n');

                    Notifier notifierForm = new Notifier();

                    // The form is added before Initialize, so Initialize's count excludes this
                    // form when stacking.
                    activeNotifiers.Add(notifierForm);

                    // A message of more than three '\n'-separated lines gets the taller form.
                    notifierForm.Initialize(lines.Length > 3); // eðer mesaj 3. satýrdan daha fazla ise...

                    notifierForm.txtMessage.Lines = lines;
                    notifierForm.label.Text = nd.strLabel;
                    notifierForm.icon.Image = nd.icon;

                    notifierForm.panel1.Focus();
                    ShowInactiveTopmost(notifierForm);
                }
                notifierThreadWaitHandler.Set();
            }
            catch (Exception ex)
            {

            }
        }


        #endregion

        private void tmrHide_Tick(object sender, EventArgs e)
        {
            if (Opacity > 0)
            {
                // At 0.01 per 100 ms tick, fading from 1.0 to 0 takes about 10 seconds.
                Opacity -= 0.01; // scale...
            }
            else
            {
                tmrHide.Stop();
                CloseWnd();
            }
        }

        private void tmrShow_Tick(object sender, EventArgs e)
        {
            if (Opacity < 0.99)
            {
                // At 0.05 per 50 ms tick, fading in from 0 takes about 20 ticks, roughly one
                // second.
                Opacity += 0.05; // scale...

            }
            else
            {
                Opacity = 1.0f;
                tmrShow.Stop();
                tmrHide.Start(); // mesaj gösterim zamanýný baþlatýyoruz...
            }
        }

        private void label2_Click(object sender, EventArgs e)
        {
            CloseWnd();
        }

        private void panel1_MouseEnter(object sender, EventArgs e)
        {
            // Setting 0.99 restores near-full visibility during fade-out; during fade-in it ends
            // the fade-in on the next tick, since 0.99 is not below 0.99.
            m_bFirst = true;
            Opacity = 0.99;
        }

        private void panel1_MouseClick(object sender, MouseEventArgs e)
        {
            CloseWnd();
        }

        private void CloseWnd()
        {
            try
            {
                tmrHide.Stop();
                tmrShow.Stop();
                Close(); // hemen kapanmýyormuþ siz bak...
                Close();

                lock (activeNotifiers)
                {
                    // The count drops only when this form was still listed, so repeated closes
                    // from clicks and timers decrement once.
                    if (activeNotifiers.Remove(this))
                    {
                        notifiersCount--;
                    }
                }
                // Wakes the worker so the next queued notice can appear.
                notifierThreadWaitHandler.Set();
            }
            catch (Exception ex)
            {

            }
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            CloseWnd();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            txtMessage = new TextBox();
            tmrHide = new System.Windows.Forms.Timer(components);
            tmrShow = new System.Windows.Forms.Timer(components);
            label1 = new Label();
            panel1 = new Panel();
            label = new Label();
            pictureBox2 = new PictureBox();
            icon = new PictureBox();
            toolTip1 = new ToolTip(components);
            panel1.SuspendLayout();
            ((ISupportInitialize)pictureBox2).BeginInit();
            ((ISupportInitialize)icon).BeginInit();
            SuspendLayout();
            // 
            // txtMessage
            // 
            txtMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtMessage.BackColor = Color.FromArgb(222, 227, 244);
            txtMessage.BorderStyle = BorderStyle.None;
            txtMessage.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtMessage.ForeColor = Color.Black;
            txtMessage.ImeMode = ImeMode.On;
            txtMessage.Location = new Point(55, 24);
            txtMessage.Multiline = true;
            txtMessage.Name = "txtMessage";
            txtMessage.ReadOnly = true;
            txtMessage.ScrollBars = ScrollBars.Vertical;
            txtMessage.ShortcutsEnabled = false;
            txtMessage.Size = new Size(309, 49);
            txtMessage.TabIndex = 2;
            txtMessage.Text = "message";
            // 
            // tmrHide
            // 
            tmrHide.Interval = 50;
            tmrHide.Tick += new EventHandler(tmrHide_Tick);
            // 
            // tmrShow
            // 
            tmrShow.Enabled = true;
            tmrShow.Interval = 50;
            tmrShow.Tick += new EventHandler(tmrShow_Tick);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(69, 56);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 2;
            label1.Click += new EventHandler(label2_Click);
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.FromArgb(222, 227, 244);
            panel1.Controls.Add(label);
            panel1.Controls.Add(txtMessage);
            panel1.Controls.Add(pictureBox2);
            panel1.Controls.Add(icon);
            panel1.Location = new Point(1, 1);
            panel1.Name = "panel1";
            panel1.Size = new Size(372, 83);
            panel1.TabIndex = 1;
            panel1.Paint += new PaintEventHandler(panel1_Paint);
            panel1.Click += new EventHandler(label2_Click);
            panel1.MouseClick += new MouseEventHandler(panel1_MouseClick);
            panel1.MouseEnter += new EventHandler(panel1_MouseEnter);
            // 
            // label
            // 
            label.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label.Location = new Point(55, 4);
            label.Name = "label";
            label.Size = new Size(274, 14);
            label.TabIndex = 7;
            label.Text = "label";
            // 
            // pictureBox2
            // 
            pictureBox2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox2.BackColor = Color.FromArgb(222, 227, 244);
            pictureBox2.Image = Up2Date.Properties.Resources.X;
            pictureBox2.Location = new Point(346, 5);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(16, 16);
            pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 6;
            pictureBox2.TabStop = false;
            pictureBox2.Click += new EventHandler(pictureBox2_Click);
            // 
            // icon
            // 
            icon.BackColor = Color.FromArgb(222, 227, 244);
            icon.Location = new Point(7, 13);
            icon.Name = "icon";
            icon.Size = new Size(48, 48);
            icon.TabIndex = 2;
            icon.TabStop = false;
            icon.Click += new EventHandler(label2_Click);
            // 
            // Notifier
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoValidate = AutoValidate.EnableAllowFocusChange;
            BackColor = Color.Black;
            BackgroundImageLayout = ImageLayout.None;
            ClientSize = new Size(374, 85);
            Controls.Add(label1);
            Controls.Add(panel1);
            DoubleBuffered = true;
            Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Notifier";
            Opacity = 0D;
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            Click += new EventHandler(label2_Click);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)pictureBox2).EndInit();
            ((ISupportInitialize)icon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
