// Stand-in for the update engine's core assembly, which no package registry serves. It holds only
// the types and members that the update window and the example use; the engine itself is not here.
using System;

namespace Kjs.AppLife.Update.Engine.Core
{
    /// <summary>
    /// The window that the engine creates and calls while it applies an update.
    /// </summary>
    public interface IUpdateUI
    {
        void Open(UpdateUIContext context);

        void Update(UpdateUIState uiState, UpdateState updateState, string description, int progressValue, int progressMaximum);

        YesNoResponse ShowYesNoPrompt(string message);

        void Finish(UpdateResult result, string description, Exception updateError);

        void Close();

        event EventHandler RequestCancel;

        event EventHandler RequestPause;

        event EventHandler RequestResume;

        event EventHandler Closed;
    }

    public class UpdateUIContext
    {
        public UpdateUIContext(int chainedUpdateIndex, int chainedUpdateCount)
        {
            ChainedUpdateIndex = chainedUpdateIndex;
            ChainedUpdateCount = chainedUpdateCount;
        }

        /// <summary>
        /// Zero-based position of this update in a chain.
        /// </summary>
        public int ChainedUpdateIndex { get; private set; }

        public int ChainedUpdateCount { get; private set; }
    }

    public enum UpdateUIState { Extracting, Updating, ShuttingDown }

    public enum UpdateState { Extracting, Updating }

    public enum YesNoResponse { Yes, No }

    public enum UpdateResult { Success, Cancelled, Failed }
}
