/*
 * Declares the single TaskExceptionThrown event that implementers expose to subscribers.
 */
using System;

namespace Sydera.Nepma {
    public interface IExceptionReporter {
        event EventHandler<TaskExceptionThrownEventArgs> TaskExceptionThrown;
    }
}
