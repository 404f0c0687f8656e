// Stand-in for the installer framework's InstallationManager: keeps the transactions that the
// connection factories of one installation open, and commits them when the installation ends.
using System.Collections.Generic;
using System.Data;

namespace EPiServer.Install.Common.SubCommands
{
    public class InstallationManager
    {
        private readonly List<IDbTransaction> _transactions = new List<IDbTransaction>();

        public void Enlist(IDbTransaction transaction)
        {
            _transactions.Add(transaction);
        }

        public void Commit()
        {
            foreach (IDbTransaction transaction in _transactions)
            {
                IDbConnection connection = transaction.Connection;
                transaction.Commit();
                connection.Dispose();
            }
            _transactions.Clear();
        }
    }
}
