using System.Collections.Generic;

namespace Sydera.Nepma.Stats {
    /// <summary>
    /// A list of sessions
    /// </summary>
    public class SessionCollection : List<Session> {
    }
}
