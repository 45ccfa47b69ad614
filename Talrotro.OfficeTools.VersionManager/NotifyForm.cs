/*
 * A borderless popup with no taskbar button that slides up into the bottom-right corner of the
 * primary screen's working area to show a message, optionally tagged with a caller-supplied
 * Context object. Clicking the message raises labelClicked with the form itself as sender, so a
 * handler can read Context; clicking the close image calls Dismiss. Dismiss only hides the form,
 * so the same instance can be shown again.
 */
namespace Talrotro.OfficeTools.VersionManager
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class NotifyForm : Form
    {
        private PictureBox closeNotify;
        private IContainer components = null;
        private Label labelMsg;
        /// <summary>
        /// Backing delegate for labelClicked; labelMsg_MouseClick invokes it.
        /// </summary>
        private EventHandler labelClickedHandler;
        /// <summary>
        /// Fixed left edge: the working area's right edge minus the form width minus a 5 px margin.
        /// </summary>
        private readonly int startX;
        private object context;

        public event EventHandler labelClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.labelClickedHandler = (EventHandler)Delegate.Combine(this.labelClickedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.labelClickedHandler = 
                    (EventHandler)Delegate.Remove(this.labelClickedHandler, value);
            }
        }

        public NotifyForm()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, because Width only gets its designed value there.
            startX = 
                Screen.PrimaryScreen.WorkingArea.Right - Width - 5;
        }

        public void DisplayTrayMessage(string message)
        {
            DisplayTrayMessage(message, null);
        }

        public void DisplayTrayMessage(string message, object context)
        {
            // Set before the form appears, so a click handler never sees the previous message's
            // context.
            this.Context = context;
            Show();
            labelMsg.Text = message;
            
            int startingY =
                Size.Height - 1;
            // Slide-in: with a Height of 144 the offsets below the final position run 143, 139,
            // 135 and so on down by 4. Refresh repaints each step while this loop holds the UI
            // thread.
            for (int yValue = startingY; yValue >= 0; yValue -= 4)
            {
                Location = new System.Drawing.Point(startX,
                    Screen.PrimaryScreen.WorkingArea.Bottom - Height + yValue);
                Refresh();
            }
        }

        public void Dismiss()
        {
            Hide();
            // Parks the form just below the working area, so the next slide-in starts off-screen.
            Location = new System.Drawing.Point(startX,
                Screen.PrimaryScreen.WorkingArea.Bottom);
        }

        public object Context
        {
            get
            {
                return context;
            }
            set
            {
                this.context = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = 
                new ComponentResourceManager(typeof(NotifyForm));
            this.closeNotify = new PictureBox();
            this.labelMsg = new Label();
            ((ISupportInitialize)this.closeNotify).BeginInit();
            base.SuspendLayout();
            this.closeNotify.Image = (System.Drawing.Image)
                (resources.GetObject("closeNotify.Image"));
            this.closeNotify.Location = new System.Drawing.Point(0xd0, 2);
            this.closeNotify.Name = "closeNotify";
            this.closeNotify.Size = new System.Drawing.Size(13, 12);
            this.closeNotify.SizeMode = PictureBoxSizeMode.AutoSize;
            this.closeNotify.TabIndex = 3;
            this.closeNotify.TabStop = false;
            this.closeNotify.MouseLeave += 
                new EventHandler(this.closeNotify_MouseLeave);
            this.closeNotify.MouseClick += 
                new MouseEventHandler(this.closeNotify_MouseClick);
            this.closeNotify.MouseEnter += 
                new EventHandler(this.closeNotify_MouseEnter);
            this.labelMsg.BackColor = 
                System.Drawing.Color.Transparent;
            this.labelMsg.ForeColor = 
                System.Drawing.SystemColors.GrayText;
            this.labelMsg.Location = new System.Drawing.Point(12, 0x18);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new System.Drawing.Size(190, 0x5b);
            this.labelMsg.TabIndex = 4;
            this.labelMsg.Text = "label1";
            this.labelMsg.TextAlign = 
                System.Drawing.ContentAlignment.MiddleCenter;
            this.labelMsg.MouseLeave += new EventHandler(this.labelMsg_MouseLeave);
            this.labelMsg.MouseClick += 
                new MouseEventHandler(this.labelMsg_MouseClick);
            this.labelMsg.MouseEnter += new EventHandler(this.labelMsg_MouseEnter);
            base.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackgroundImage = 
                (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
            base.ClientSize = new System.Drawing.Size(0xe0, 0x90);
            base.Controls.Add(this.labelMsg);
            base.Controls.Add(this.closeNotify);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "NotifyForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "NotifyForm";
            ((ISupportInitialize)this.closeNotify).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void labelMsg_MouseClick(object sender, MouseEventArgs e)
        {
            // The form is passed as sender instead of the label, so handlers can reach Context.
            if(labelClickedHandler != null)
                labelClickedHandler(this, e);
        }

        private void labelMsg_MouseEnter(object sender, EventArgs e)
        {
            labelMsg.ForeColor = System.Drawing.Color.Black;
            this.Cursor = Cursors.Hand;
        }

        private void labelMsg_MouseLeave(object sender, EventArgs e)
        {
            labelMsg.ForeColor = System.Drawing.Color.Gray;
            this.Cursor = Cursors.Default;
        }

        private void closeNotify_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void closeNotify_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void closeNotify_MouseClick(object sender, MouseEventArgs e)
        {
            Dismiss();
        }
    }
}
