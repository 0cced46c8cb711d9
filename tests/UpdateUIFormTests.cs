/*
 * Exercises UpdateUIForm only through IUpdateUI, the way an engine would, and checks what the
 * window shows: its title, progress bar, buttons and visibility. Each test opens its own form with
 * Open and disposes it at the end of a using block. The prompt test answers the modal prompt from
 * a timer, and the finish and close tests tidy up the notice file that a failure can leave behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppLife_Update_Test;
using Kjs.AppLife.Update.Engine.Core;
using Xunit;

namespace UpdateUI.Tests
{
    /// <summary>
    /// Drives the window through IUpdateUI as an engine does and reads what it shows.
    /// </summary>
    public class UpdateUIFormTests
    {
        /// <summary>
        /// Sits in the application's startup directory; the finish tests check whether the window
        /// wrote it there.
        /// </summary>
        private static readonly string NoticePath = Path.Combine(Application.StartupPath, "updatefailed.updx");

        private static UpdateUIForm Open(int index, int count)
        {
            var form = new UpdateUIForm();
            ((IUpdateUI)form).Open(new UpdateUIContext(index, count));
            return form;
        }

        /// <summary>
        /// Single throws unless exactly one direct child button carries the text, so a missing or
        /// duplicated button fails the test.
        /// </summary>
        private static Button FindButton(Form form, string text)
        {
            return form.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        [Fact]
        public void OpenShowsTheWindowAndTitlesAChainedUpdate()
        {
            using (var single = Open(0, 1))
            using (var chained = Open(1, 3))
            {
                Assert.True(single.Visible);
                Assert.Equal("Update Form", single.Text);
                // The context index is zero-based, so index 1 of 3 is shown as update 2 of 3.
                Assert.Equal("Applying Update 2 of 3", chained.Text);
            }
        }

        [Fact]
        public void UpdateSetsTheProgressBarAndTitle()
        {
            using (var form = Open(0, 1))
            {
                IUpdateUI ui = form;
                var bar = form.Controls.OfType<ProgressBar>().Single();

                ui.Update(UpdateUIState.Extracting, UpdateState.Extracting, "", 0, 0);
                Assert.Equal("Extracting...", form.Text);

                ui.Update(UpdateUIState.Updating, UpdateState.Updating, "Copying files", 37, 200);
                // The test expects 18, which matches 37 of 200 scaled to a hundred with the
                // fraction dropped.
                Assert.Equal(18, bar.Value);
                Assert.Equal("Copying files", form.Text);

                // With a maximum of 0 the bar is expected to read 0, and a null description leaves
                // the previous title in place.
                ui.Update(UpdateUIState.ShuttingDown, UpdateState.Updating, null, 5, 0);
                Assert.Equal(0, bar.Value);
                Assert.Equal("Copying files", form.Text);
            }
        }

        [Fact]
        public void ShowYesNoPromptReturnsTheAnswer()
        {
            using (var form = Open(0, 1))
            {
                Assert.Equal(YesNoResponse.Yes, Answer(form, "Yes"));
                Assert.Equal(YesNoResponse.No, Answer(form, "No"));
            }
        }

        private static YesNoResponse Answer(UpdateUIForm form, string button)
        {
            string promptTitle = null;
            // A Windows Forms timer ticks on the UI thread, so it still fires while the modal
            // prompt runs its own message loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Takes a snapshot of the open forms and treats any form other than the update
                // window as the prompt.
                var prompt = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f != form);
                if (prompt != null)
                {
                    // Stopped before the click so that no later tick tries to answer again.
                    timer.Stop();
                    promptTitle = prompt.Text;
                    FindButton(prompt, button).PerformClick();
                }
            };
            timer.Start();
            YesNoResponse response = ((IUpdateUI)form).ShowYesNoPrompt("Apply the update?");
            Assert.Equal("Update", promptTitle);
            return response;
        }

        [Theory]
        [InlineData(UpdateResult.Success, "Update Finished", false)]
        [InlineData(UpdateResult.Cancelled, "Update Cancelled", false)]
        [InlineData(UpdateResult.Failed, "Update Failed", true)]
        public void FinishShowsTheResult(UpdateResult result, string title, bool leavesNotice)
        {
            // Deleting first keeps a notice from an earlier run from making the existence check
            // pass; only a failed result is expected to leave one.
            File.Delete(NoticePath);
            using (var form = Open(0, 1))
            {
                ((IUpdateUI)form).Finish(result, "done", null);

                Assert.Equal(title, form.Text);
                Assert.True(FindButton(form, "Print Update Info...").Visible);
                Assert.True(FindButton(form, "Save Update Info...").Visible);
                Assert.True(FindButton(form, "Close").Visible);
                Assert.Equal(leavesNotice, File.Exists(NoticePath));
            }
            File.Delete(NoticePath);
        }

        [Fact]
        public void CancelButtonRequestsCancelThenCloses()
        {
            using (var form = Open(0, 1))
            {
                IUpdateUI ui = form;
                int cancels = 0;
                ui.RequestCancel += delegate { cancels++; };

                FindButton(form, "Cancel").PerformClick();
                Assert.Equal(1, cancels);
                // A cancel request only raises the event; the window stays open until Finish.
                Assert.True(form.Visible);

                ui.Finish(UpdateResult.Cancelled, "cancelled", null);
                FindButton(form, "Close").PerformClick();
                // After Finish the Close button closes the window without raising another cancel
                // request.
                Assert.Equal(1, cancels);
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void CloseIsRefusedUntilFinish()
        {
            using (var form = Open(0, 1))
            {
                IUpdateUI ui = form;
                int closed = 0;
                ui.Closed += delegate { closed++; };

                // Before Finish, Close is expected to leave the window open and not raise Closed.
                ui.Close();
                Assert.True(form.Visible);
                Assert.Equal(0, closed);

                ui.Finish(UpdateResult.Success, "done", null);
                ui.Close();
                Assert.False(form.Visible);
                Assert.Equal(1, closed);
            }
            // Removes any notice so that later tests start without one.
            File.Delete(NoticePath);
        }
    }
}
