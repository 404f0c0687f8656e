/*
 * Adds the embedded publisher certificate to the local machine's TrustedPublisher store unless a
 * certificate with the same thumbprint is already there, and records in _inserted whether it added
 * one. Rollback removes it only when this object added it, so a certificate trusted before setup
 * ran stays. Both paths open the store read-write, which needs administrator rights, and close it
 * in finally, even on an early return or an exception.
 */
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using EPiServer.Business.Overlook.SetupBootstrapper.Properties;

namespace Setup.Installers
{
    /// <summary>
    /// Puts the publisher's certificate among the machine's trusted publishers, so the signed
    /// packages and scripts that follow are trusted; Rollback takes it out again if this step
    /// put it there.
    /// </summary>
    public class InsertCertificate : InstallerBase
    {
        /// <summary>
        /// Set only after a successful Add and cleared after Remove; it lives in memory, not in the
        /// state dictionary, so only this same object's Rollback can undo the insert.
        /// </summary>
        private bool _inserted;

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            var certificate = new X509Certificate2(Resources.PublisherCertificate);
            X509Store store = OpenStore();
            try
            {
                // With validOnly false, the thumbprint match finds the certificate whatever its
                // validity, so an expired one already in the store still counts as present and is
                // left alone.
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
                {
                    Context.LogMessage("Certificate " + certificate.Subject + " is already trusted.");
                    return;
                }
                Context.LogMessage("Adding certificate " + certificate.Subject + " (" + certificate.Thumbprint + ") to the trusted publishers.");
                store.Add(certificate);
                _inserted = true;
            }
            finally
            {
                store.Close();
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            if (!_inserted)
                return;
            var certificate = new X509Certificate2(Resources.PublisherCertificate);
            X509Store store = OpenStore();
            try
            {
                Context.LogMessage("Removing certificate " + certificate.Subject + " from the trusted publishers.");
                store.Remove(certificate);
                _inserted = false;
            }
            finally
            {
                store.Close();
            }
        }

        private static X509Store OpenStore()
        {
            var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            return store;
        }

        public override string ToString()
        {
            return "Installing certificate";
        }
    }
}
