// Stand-in for the mail core's settings (EPiServerMailModule.Settings), read from the appSettings
// keys "EPiServerMail.<name>"; and the crypto service that encrypts for the mail service (RSA with
// the service's public key, appSettings "EPiServerMail.BrokerPublicKey").
using System;
using System.Configuration;
using System.Security.Cryptography;

namespace EPiServer.Mail.Core
{
    public class MailSettings
    {
        public bool SaaSMode
        {
            get { return Flag("SaaSMode"); }
        }

        public string BrokerName
        {
            get { return Value("BrokerName"); }
        }

        public string BrokerAddress
        {
            get { return Value("BrokerAddress"); }
        }

        public string BrokerHostName
        {
            get { return Value("BrokerHostName"); }
        }

        public bool UsingTemporaryConfiguration
        {
            get { return Flag("UsingTemporaryConfiguration"); }
        }

        public bool IsConfigurationCompleted
        {
            get { return Flag("IsConfigurationCompleted"); }
        }

        public string DefaultFromAddress
        {
            get { return Value("DefaultFromAddress"); }
        }

        public string DefaultFromName
        {
            get { return Value("DefaultFromName"); }
        }

        /// <summary>Null when no public key of the mail service is set.</summary>
        public CryptoService CryptoService
        {
            get
            {
                string key = Value("BrokerPublicKey");
                return string.IsNullOrEmpty(key) ? null : new CryptoService(key);
            }
        }

        private static string Value(string name)
        {
            return ConfigurationManager.AppSettings["EPiServerMail." + name];
        }

        private static bool Flag(string name)
        {
            bool value;
            return bool.TryParse(Value(name), out value) && value;
        }
    }

    public class CryptoService
    {
        private readonly string m_publicKeyXml;

        public CryptoService(string publicKeyXml)
        {
            m_publicKeyXml = publicKeyXml;
        }

        public byte[] Encrypt(byte[] data, bool useOaepPadding)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(m_publicKeyXml);
                return rsa.Encrypt(data, useOaepPadding);
            }
        }
    }
}
