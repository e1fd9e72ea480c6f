using System;

namespace Evrimex.CPDT.UICore
{
    /// <summary>What the head hands in for sharing a session's files: the system's share sheet.</summary>
    public static class TestSessions
    {
        /// <summary>Called with the session as sender, or as the sender's BindingContext.</summary>
        public static EventHandler ShareHandler;
    }
}
