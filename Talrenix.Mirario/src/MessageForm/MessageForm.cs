/*
 * A WinForms message window that sizes itself to its longest line of text, runs on its own thread
 * and closes itself after a set number of seconds. Show measures the text with a throwaway
 * RichTextBox, builds the form, starts a thread that calls ShowDialog, and logs the text when a
 * logger is reachable. The constructor adds each form to a static list under a lock, and the timer
 * tick, shutDownThisForm and shutdownInProgress take it out again. All closing goes through
 * MessageFormClosureRequest, which calls itself through Invoke when it is reached from a timer or
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace Talrenix.Mirario.MessageForm
{
    public class MessageForm : Form
    {
        #region static support variable

        /// <summary>
        /// A form stays listed here from construction until it is closed; asset_MessageList guards
        /// each add and remove.
        /// </summary>
        public static List<MessageForm> MessageList = new List<MessageForm>();
        private static Object asset_MessageList = new Object();

        #endregion

        #region instance support variables

        private System.Threading.Timer timer;

        private static readonly int secondsToMS = 1000;
        private static readonly char[] NL_and_CR = { '\n', '\r' };
        /// <summary>
        /// Only its length and text matter: it is appended to a long caption while measuring, so
        /// the form is wide enough for the title and the title-bar buttons.
        /// </summary>
        private static String accountForButtons = "account for all the buttons";

        #endregion

        #region cross-threading support

        private delegate void closure();
        private closure ClosureProcedure_crossThreadingPrevention ;
        private ASX_7000 UI_Layer;

        #endregion

        private MessageForm(Size guesstimatedSize, String[] strings, String NullEmptyOrCaption, int displayTimeInSECS, ASX_7000 UI_ptr)
        {
            // Created disarmed, with a due time of -1, so it cannot fire before the form appears;
            // the Shown handler arms it.
            timer = new System.Threading.Timer(timer_Tick, null, -1, -1);
            
            InitializeComponent();
            UI_Layer = UI_ptr; // this object is EXPLICITLY used in threaded context -- so the contents cannot change while this object
                        // may be invoked (the form Owner, by comparison, actually posts the message onto the new screen context and thus
                        // cannot be trusted to surviving in a threaded context).
            
            this.Size = new Size(guesstimatedSize.Width + guesstimatedSize.Width / 4, (guesstimatedSize.Height + guesstimatedSize.Height / 4) * strings.Length + 50);
            // The size set above adds a quarter to the measured width and to the per-line height,
            // then multiplies by the line count and adds 50; a 200x20 measure with 3 lines gives
            // 250 x 125.
            richTextBox1.Lines = strings;
            Text = string.IsNullOrEmpty(NullEmptyOrCaption) ?
                /* Caption Nonsense */
                "FYI ..."
                :
                NullEmptyOrCaption;

            // Held so MessageFormClosureRequest can hand itself to Invoke and run again on the
            // form's own thread.
            ClosureProcedure_crossThreadingPrevention = new closure(MessageFormClosureRequest);

            // One-shot, since the period is -1: 5 seconds becomes 5000 ms. Zero closes as soon as
            // the form is shown; a negative time makes Timer.Change throw.
            Shown += (sender, e) => timer.Change(displayTimeInSECS * secondsToMS, -1);

            lock (asset_MessageList)
            {
                MessageList.Add(this);
            }
        }

        private void shutDownThisForm()
        {
            lock (asset_MessageList)
            {
                int indexOfEntry;
                // IndexOf is checked first because timer_Tick or shutdownInProgress may already
                // have removed this form.
                if ((indexOfEntry = MessageList.IndexOf(this)) >= 0)
                    MessageList.RemoveAt(indexOfEntry);

                timer.Dispose();
                timer = null;
                richTextBox1 = null;
                Text = null;
            }
        }

        private static Size sizeGuesstimate(Graphics g, Control control, int textPadding)
        {
            // Only the measuring control gets the padded ClientSize; the caller receives the bare
            // text size.
            var sgSize = g.MeasureString(control.Text, control.Font).ToSize();
            control.ClientSize = new Size(sgSize.Width + textPadding * 2, sgSize.Height + textPadding * 2);
            return sgSize;
        }

        // static method as required by language
        public static void Show(String singleStgMayContainEmbeddedSlashNs, String NullEmptyOrCaption, int displayTimeInSECS, ASX_7000 UI_ptr__OR__NULL)
        {
            Font controlBoxTest = new Font("Microsoft Sans Serif", 12);
            PointF controlLoc_relTo_Form = new PointF(50, 50);

            MessageForm mf;
            Size guesstimatedSize;
            
            RichTextBox measuringTextBox = new RichTextBox();
            int longestLength = 0;

            // Text with "\r\n" splits into an extra empty entry between lines, and each empty
            // entry shows as a blank line in the form.
            String[] Stgs = singleStgMayContainEmbeddedSlashNs.Split(NL_and_CR);
            String longestStg = String.Empty;
            foreach (String stg in Stgs )
            {
                if (stg.Length > longestLength)
                {
                    longestLength = stg.Length;
                    longestStg = stg;
                }
            }
            // Example: the caption "Status" is 6 characters and the padding string is 27, so 33
            // exceeds a longest line of 20, and the caption plus padding is measured instead.
            if (!string.IsNullOrEmpty(NullEmptyOrCaption) && NullEmptyOrCaption.Length + accountForButtons.Length > longestLength)
                longestStg = NullEmptyOrCaption + accountForButtons;

            measuringTextBox.Text = longestStg;

            var g = measuringTextBox.CreateGraphics();

            guesstimatedSize = MessageForm.sizeGuesstimate(g, measuringTextBox, 12);
            
            g.Dispose();
            measuringTextBox = null;
            mf = new MessageForm(guesstimatedSize, Stgs, NullEmptyOrCaption ,displayTimeInSECS, UI_ptr__OR__NULL);

            // must be threaded in order to prevent parent form from being affected or "hanging"
            new System.Threading.Thread(threadedDisplayRoutine).Start(mf);

            // Every link down to the logger is checked, because the UI layer may be null.
            if (UI_ptr__OR__NULL != null && UI_ptr__OR__NULL.p7x00_DLL != null &&
                UI_ptr__OR__NULL.p7x00_DLL.events != null && UI_ptr__OR__NULL.p7x00_DLL.events.logger != null)
            {
                UI_ptr__OR__NULL.p7x00_DLL.events.sequesterCallToLogger("MSGFORM: " + singleStgMayContainEmbeddedSlashNs);
            }

        }

        /// <summary>
        /// ShowDialog blocks this thread until the form closes, which gives the form a message loop
        /// of its own.
        /// </summary>
        private static void threadedDisplayRoutine(object MessageFormDisguisedAsObject)
        {
            (MessageFormDisguisedAsObject as MessageForm).ShowDialog();
        }

        private void MessageFormClosureRequest()
        {
            try
            {
                // Timer callbacks arrive on a thread-pool thread; Invoke sends the same request to
                // the form's thread, and that thread does the shutdown and Close.
                if (InvokeRequired)
                {
                    Invoke(ClosureProcedure_crossThreadingPrevention);
                    return;
                }

                shutDownThisForm();
                Close();
            }
            catch (Exception e)
            {
                // Failures here are only logged, and only when a UI layer with a logger was
                // supplied.
                if (UI_Layer != null && UI_Layer.p7x00_DLL.events.logger != null)
                    UI_Layer.p7x00_DLL.events.sequesterCallToLogger("MSG_FORM: EXCEPTION THROWN during Closure request: " + e.Message);
            }
        }

        public static void shutdownInProgress()
        {
            // Each pass closes the first listed form and then removes it; List.Remove does nothing
            // if shutDownThisForm already removed the form.
            while(MessageList.Count > 0)
            {
                MessageForm closable;

                lock (asset_MessageList)
                {
                    closable = MessageList[0];
                }

                closable.MessageFormClosureRequest();

                lock (asset_MessageList)
                {
                    MessageList.Remove(closable);
                }
            }
        }

        /// <summary>
        /// The period is -1, so this runs once, on a thread-pool thread.
        /// </summary>
        private void timer_Tick(object notUsed)
        {
            timer.Dispose();
            MessageFormClosureRequest();
            lock (asset_MessageList)
            {
                MessageList.Remove(this);
            }
        }

        #region Windows Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private RichTextBox richTextBox1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here; the timer is disposed in
            // shutDownThisForm and timer_Tick.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            richTextBox1 = new RichTextBox();
            SuspendLayout();
            // 
            // richTextBox1
            // 
            richTextBox1.Dock = DockStyle.Fill;
            richTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            richTextBox1.Location = new System.Drawing.Point(0, 0);
            richTextBox1.Margin = new Padding(2, 2, 2, 2);
            richTextBox1.Name = "richTextBox1";
            richTextBox1.ReadOnly = true;
            richTextBox1.Size = new System.Drawing.Size(212, 67);
            richTextBox1.TabIndex = 0;
            richTextBox1.Text = "";
            // 
            // MessageForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new System.Drawing.Size(212, 67);
            Controls.Add(richTextBox1);
            Margin = new Padding(2, 2, 2, 2);
            Name = "MessageForm";
            Text = "MessageForm";
            ResumeLayout(false);

        }

        #endregion
        #endregion


    }
}
