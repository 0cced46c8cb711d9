/*
 * Shows the progress of an update run as a WinForms window that the update engine drives through
 * IUpdateUI. Open shows the form. Update pushes titles, progress and an HTML summary into it.
 * ShowYesNoPrompt asks the user a question. Finish switches the window to a closable end state.
 * While _canClose is false, OnClosing refuses to close the window, so Close only works after
 * Finish has run. During the run the bottom button raises RequestCancel back to the engine; after
 * Finish the same button closes the window.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.ComponentModel;
using Kjs.AppLife.Update.Engine.Core;

namespace AppLife_Update_Test
{
    public class UpdateUIForm : Form, IUpdateUI
    {
        #region designerwindow code
        private System.Windows.Forms.WebBrowser detailHtmlBrowser;
        private System.Windows.Forms.ProgressBar updateProgressBarControl;
        private Button saveSimpleButton;
        private Button printSimpleButton;
        private Button cancelSimpleButton;
        private SaveFileDialog saveFileDialog1;
        #endregion

        /// <summary>
        /// Set only by Finish. While it is false, OnClosing cancels every close attempt, including
        /// one made through IUpdateUI.Close.
        /// </summary>
        private bool _canClose;

        public UpdateUIForm()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Called only from Finish when the result is Failed. It overwrites any earlier
        /// updatefailed.updx in the startup directory with the current local time as text, and it
        /// does not catch file errors.
        /// </summary>
        private void LeaveUpdateFailedNotice()
        {
            //leave the time stamp in local directory
            File.WriteAllText(Application.StartupPath + "\\updatefailed.updx", DateTime.Now.ToString());
        }


        /// <summary>
        /// call initial method to open and setup any necesary windows before calling Update()
        /// </summary>
        public void Open(UpdateUIContext context)
        {
            // The count in the title starts at 1: with index 0 and count 3 it reads "Applying
            // Update 1 of 3". A single update keeps the designer title.
            if (context.ChainedUpdateCount > 1)
            {
                this.Text = string.Format("Applying Update {0} of {1}", context.ChainedUpdateIndex + 1, context.ChainedUpdateCount);
            }
            cancelSimpleButton.Visible = true;
            this.Show();
        }


        /// <summary>
        /// Call when visual information has changed to update it
        /// </summary>
        public void Update(UpdateUIState uiState, UpdateState updateState, string description, int progressValue, int progressMaximum)
        {
            // The summary HTML arrives as a description that starts with "SummaryText:".
            // Substring(12) removes exactly that 12-character prefix.
            if (updateState == UpdateState.Extracting && description != null && description.StartsWith("SummaryText:"))
            {
                this.detailHtmlBrowser.DocumentText = description.Substring(12);
                // Pumps pending messages so the browser can load the new document before the
                // method continues.
                Application.DoEvents();
            }

            int percent;
            // Integer arithmetic truncates: 45 of 120 gives 4500 / 120 = 37. A maximum of zero or
            // less gives 0 instead of dividing by zero.
            if (progressMaximum > 0)
                percent = progressValue * 100 / progressMaximum;
            else
                percent = 0;

            // Only ShuttingDown and Updating move the bar. Extracting changes only the title, and
            // any other state leaves both unchanged.
            switch (uiState)
            {
                case UpdateUIState.Extracting:
                    this.Text = "Extracting...";
                    break;
                case UpdateUIState.ShuttingDown:

                    updateProgressBarControl.Value = percent;
                    break;
                case UpdateUIState.Updating:
                    updateProgressBarControl.Value = percent;
                    break;
            }

            // A non-empty description replaces any title set above, such as "Extracting...".
            if (string.IsNullOrEmpty(description) == false)
            {
                this.Text = description;
            }

            Application.DoEvents();
        }


        /// <summary>
        /// Prompt user to continue or stop the update
        /// </summary>
        public YesNoResponse ShowYesNoPrompt(string message)
        {
            // The dialog is owned by this form. Any result other than Yes is reported as No.
            if (MessageBox.Show(this, message, "Update", MessageBoxButtons.YesNo) == DialogResult.Yes)
                return YesNoResponse.Yes;
            else
                return YesNoResponse.No;
        }


        /// <summary>
        /// Called at the end of all updating or error handling
        /// </summary>
        public void Finish(UpdateResult result, string description, Exception updateError)
        {
            // Set before anything else so the window can be closed from this point on.
            _canClose = true;
            printSimpleButton.Enabled = true;
            saveSimpleButton.Enabled = true;

            cancelSimpleButton.Visible = false;
            switch (result)
            {
                case UpdateResult.Success:
                    this.Text = "Update Finished";
                    break;
                case UpdateResult.Cancelled:
                    this.Text = "Update Cancelled";
                    break;
                case UpdateResult.Failed:
                    this.Text = "Update Failed";
                    LeaveUpdateFailedNotice();
                    break;
            }
            // cancelSimpleButton_Click decides what to do by comparing this text with "Cancel", so
            // from now on the button closes the window instead of requesting a cancel.
            cancelSimpleButton.Text = "Close";
            cancelSimpleButton.Visible = true;
            printSimpleButton.Visible = true;
            saveSimpleButton.Visible = true;

        }


        public event EventHandler RequestCancel;

        public event EventHandler RequestPause;

        public event EventHandler RequestResume;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Checked after base.OnClosing raises Closing, so this override decides last, whatever
            // the Closing handlers set.
            if (_canClose == false)
            {
                e.Cancel = true;
                return;
            }
        }



        protected virtual void OnRequestCancel(EventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from leaving a null handler.
            EventHandler handler = this.RequestCancel;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnRequestPause(EventArgs e)
        {
            EventHandler handler = this.RequestPause;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnRequestResume(EventArgs e)
        {
            EventHandler handler = this.RequestResume;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        private void printSimpleButton_Click(object sender, EventArgs e)
        {
            detailHtmlBrowser.ShowPrintDialog();
        }

        private void saveSimpleButton_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Body.Parent is the root html element, so the whole page is saved in the browser
                // document's own encoding.
                File.WriteAllText(saveFileDialog1.FileName, detailHtmlBrowser.Document.Body.Parent.OuterHtml, Encoding.GetEncoding(detailHtmlBrowser.Document.Encoding));
            }
        }

        private void cancelSimpleButton_Click(object sender, EventArgs e)
        {
            if (cancelSimpleButton.Text == "Cancel")
            {
                OnRequestCancel(EventArgs.Empty);
            }
            else
            {
                this.Close();
            }
        }


        #region windows form desinger code

        private System.ComponentModel.IContainer components = null;


        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);

        }

        private void InitializeComponent()
        {
            this.detailHtmlBrowser = new System.Windows.Forms.WebBrowser();
            this.updateProgressBarControl = new System.Windows.Forms.ProgressBar();
            this.saveSimpleButton = new System.Windows.Forms.Button();
            this.printSimpleButton = new System.Windows.Forms.Button();
            this.cancelSimpleButton = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // detailHtmlBrowser
            // 
            this.detailHtmlBrowser.Location = new System.Drawing.Point(0, 46);
            this.detailHtmlBrowser.Name = "detailHtmlBrowser";
            this.detailHtmlBrowser.Size = new System.Drawing.Size(784, 375);
            this.detailHtmlBrowser.TabIndex = 0;
            //
            // updateProgressBarControl
            // 
            //If you want to ways show, set Docking. In this case, I select the top.
            //If you want to set manually, ignore setting Docking.
            this.updateProgressBarControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.updateProgressBarControl.Location = new System.Drawing.Point(0, 0);
            this.updateProgressBarControl.Name = "updateProgressBarControl";
            this.updateProgressBarControl.Size = new System.Drawing.Size(784, 42);
            this.updateProgressBarControl.TabIndex = 6;
            // 
            // saveSimpleButton
            // 
            this.saveSimpleButton.Location = new System.Drawing.Point(535, 427);
            this.saveSimpleButton.Name = "saveSimpleButton";
            this.saveSimpleButton.Size = new System.Drawing.Size(118, 29);
            this.saveSimpleButton.TabIndex = 10;
            this.saveSimpleButton.Text = "Save Update Info...";
            this.saveSimpleButton.Visible = false;
            this.saveSimpleButton.Click += new System.EventHandler(this.saveSimpleButton_Click);
            // 
            // printSimpleButton
            // 
            this.printSimpleButton.Location = new System.Drawing.Point(423, 427);
            this.printSimpleButton.Name = "printSimpleButton";
            this.printSimpleButton.Size = new System.Drawing.Size(108, 29);
            this.printSimpleButton.TabIndex = 7;
            this.printSimpleButton.Text = "Print Update Info...";
            this.printSimpleButton.Visible = false;
            this.printSimpleButton.Click += new System.EventHandler(this.printSimpleButton_Click);
            // 
            // cancelSimpleButton
            // 
            this.cancelSimpleButton.Location = new System.Drawing.Point(657, 427);
            this.cancelSimpleButton.Name = "cancelSimpleButton";
            this.cancelSimpleButton.Size = new System.Drawing.Size(115, 29);
            this.cancelSimpleButton.TabIndex = 8;
            this.cancelSimpleButton.Text = "Cancel";
            this.cancelSimpleButton.Visible = false;
            this.cancelSimpleButton.Click += new System.EventHandler(this.cancelSimpleButton_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "html";
            this.saveFileDialog1.Filter = "html files (*.html)|*.html";
            this.saveFileDialog1.Title = "Save Update to File";
            // 
            // UpdateUIForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 465);
            this.Controls.Add(this.detailHtmlBrowser);
            this.Controls.Add(this.updateProgressBarControl);
            this.Controls.Add(this.saveSimpleButton);
            this.Controls.Add(this.printSimpleButton);
            this.Controls.Add(this.cancelSimpleButton);
            this.Name = "UpdateUIForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Update Form";
            this.ResumeLayout(false);

        }


        #endregion

        #region IUpdateUI Members

        /// <summary>
        /// Goes through Form.Close, so the engine's close request is also blocked by OnClosing
        /// until Finish has run.
        /// </summary>
        void IUpdateUI.Close()
        {
            this.Close();
        }

        /// <summary>
        /// Forwards subscriptions to the form's own Closed event.
        /// </summary>
        event EventHandler IUpdateUI.Closed
        {
            add { this.Closed += value; }
            remove { this.Closed -= value; }
        }

        #endregion
    }
}
