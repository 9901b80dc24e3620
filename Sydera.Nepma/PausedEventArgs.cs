/*
 * Tells TaskManager's Paused subscribers why the run paused. Reason separates a milestone from an
 * error, and Details holds either "Milestone" or the caught exception's ToString text.
 */
using System;

namespace Sydera.Nepma
{
    public class PausedEventArgs : EventArgs
    {
        private string _details;

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        private PausedReasonType _reason;

        public PausedReasonType Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }
        
        /// <summary>
        /// Leaves both members at their defaults, so Details is null until it is set.
        /// </summary>
        public PausedEventArgs() { }

        public PausedEventArgs(PausedReasonType reason, string details)
        {
            _details = details;
            _reason = reason;
        }
        
    }
}
