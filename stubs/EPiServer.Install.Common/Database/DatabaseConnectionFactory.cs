// Stand-in for the installer framework's database connection factory: opens connections, and
// gives commands that share one transaction, which the InstallationManager (when there is one)
// commits at the end of the installation.
using System.Data;
using EPiServer.Install.Common.SubCommands;

namespace EPiServer.Install.Database
{
    public abstract class DatabaseConnectionFactory
    {
        private IDbTransaction _transaction;

        protected DatabaseConnectionFactory()
        {
        }

        protected DatabaseConnectionFactory(InstallationManager installationManager)
        {
            InstallationManager = installationManager;
        }

        public InstallationManager InstallationManager { get; private set; }

        /// <summary>Builds a new, unopened connection from the factory's settings.</summary>
        protected abstract IDbConnection NewConnection();

        /// <summary>Returns a new open connection.</summary>
        public IDbConnection CreateConnection()
        {
            IDbConnection connection = NewConnection();
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Returns a command on a new open connection, or with useTransaction, a command in the
        /// factory's transaction, opened on first use.
        /// </summary>
        public IDbCommand CreateCommand(bool useTransaction)
        {
            if (!useTransaction)
                return CreateConnection().CreateCommand();

            if (_transaction == null)
            {
                IDbConnection connection = CreateConnection();
                _transaction = connection.BeginTransaction();
                if (InstallationManager != null)
                    InstallationManager.Enlist(_transaction);
            }
            IDbCommand command = _transaction.Connection.CreateCommand();
            command.Transaction = _transaction;
            return command;
        }
    }
}
