namespace Sydera.Nepma.Stats {
    /// <summary>
    /// A session is a group to task manager executed who fire Started event and complete with Completed event
    /// </summary>
    public class Session {
    }
}
