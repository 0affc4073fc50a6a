/*
 * Contract for running and resetting source selection: the three methods start a run or a reset,
 * and the events report its start, progress, completion and global resets.
 */
using System;
using System.ComponentModel;

namespace Welmelio.SimNet
{
    public interface ISourceSelection
    {
        event EventHandler AutoSourceSelectionStarted;
        event EventHandler<ProgressChangedEventArgs> AutoSourceSelectionProgressChanged;
        event EventHandler SourceSelectionCompleted;
        event EventHandler GlobalReset;

        bool NoSources { get; }

        void ClearAndResetLocalSourceSelections();

        void ClearGlobalSourceSelections();

        void StartAutoSourceSelection();
    }
}
