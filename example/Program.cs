using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AppLife_Update_Test;
using Kjs.AppLife.Update.Engine.Core;

namespace UpdateExample
{
    /// <summary>
    /// Plays the update engine's part: creates the update window and drives it through IUpdateUI.
    /// Arguments: the HTML summary file, then optionally the chained update's index and count.
    /// </summary>
    static class Program
    {
        private static bool _cancelRequested;

        [STAThread]
        static void Main(string[] args)
        {
            int index = args.Length > 1 ? int.Parse(args[1]) : 0;
            int count = args.Length > 2 ? int.Parse(args[2]) : 1;

            IUpdateUI ui = new UpdateUIForm();
            ui.RequestCancel += delegate { _cancelRequested = true; };
            ui.Closed += delegate { Application.ExitThread(); };
            ui.Open(new UpdateUIContext(index, count));
            ApplyUpdate(ui, args.Length > 0 ? args[0] : "");

            // The window closes only after Finish; the program ends with it.
            Application.Run();
        }

        private static void ApplyUpdate(IUpdateUI ui, string summaryPath)
        {
            string summary;
            try
            {
                summary = File.ReadAllText(summaryPath);
            }
            catch (Exception error)
            {
                ui.Finish(UpdateResult.Failed, error.Message, error);
                return;
            }
            ui.Update(UpdateUIState.Extracting, UpdateState.Extracting, "SummaryText:" + summary, 0, 0);

            if (ui.ShowYesNoPrompt("Apply the update now?") == YesNoResponse.No)
            {
                ui.Finish(UpdateResult.Cancelled, "The update was declined.", null);
                return;
            }

            ui.Update(UpdateUIState.ShuttingDown, UpdateState.Updating, "Shutting down the application...", 1, 1);
            string[] steps = { "Backing up files...", "Replacing files...", "Updating settings...", "Cleaning up..." };
            for (int i = 0; i <= steps.Length; i++)
            {
                // Lets the window be watched, and its Cancel button clicked, between steps.
                for (int wait = 0; wait < 20; wait++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                if (_cancelRequested)
                {
                    ui.Finish(UpdateResult.Cancelled, "The update was cancelled.", null);
                    return;
                }
                if (i < steps.Length)
                {
                    ui.Update(UpdateUIState.Updating, UpdateState.Updating, steps[i], i + 1, steps.Length);
                }
            }
            ui.Finish(UpdateResult.Success, "The update was applied.", null);
        }
    }
}
