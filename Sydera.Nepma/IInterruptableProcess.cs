/*
 * Pairs a Paused notification with a Resume call to continue afterwards.
 */
using System;

namespace Sydera.Nepma {
    public interface IInterruptableProcess {
        event EventHandler<PausedEventArgs> Paused;
        void Resume();
    }
}
