/*
 * A CancelInstallationException subtype that only passes its message through.
 */
using Setup.Installers;

namespace Setup {
    public class ExclamationException : CancelInstallationException {
        public ExclamationException(string message) : base(message) {}
    }
}
