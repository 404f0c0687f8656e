using System;

namespace Setup
{
    /// <summary>
    /// Thrown by a step to end the installation, after a "no" from the user or a step that
    /// cannot go on; its message is the text the splash screen shows.
    /// </summary>
    public class CancelInstallationException : Exception
    {
        public CancelInstallationException(string message) : base(message) { }
    }
}
