/*
 * Declares one event, TaskProgressChanged, through which implementers publish task progress.
 */
using System;

namespace Sydera.Nepma {
    public interface IProgressReporter {
        event EventHandler<TaskProgressChangedEventArgs> TaskProgressChanged;
    }
}
