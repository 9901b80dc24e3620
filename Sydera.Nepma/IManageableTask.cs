/*
 * Contract for a named task: Run and Stop control it, and Finished and Aborted events report its
 * outcome.
 */
using System;
namespace Sydera.Nepma {
    public interface IManageableTask {
        //properties
        string Name { get; set; }

        //methods
        void Run();
        void Stop();

        //events
        event EventHandler<ManageableTaskEventArgs> Finished;
        event EventHandler<ManageableTaskEventArgs> Aborted;
    }
}
