// Stand-in for EPiServer.Common.Data.DatabaseHandler of the common framework: calls the named
// stored procedure (a PostgreSQL function) with the given arguments in order, through Npgsql,
// on the connection string "EPiServerCommon". The transaction is kept per thread.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;

namespace EPiServer.Common.Data
{
    public class DatabaseHandler
    {
        private static readonly DatabaseHandler s_instance = new DatabaseHandler();

        [ThreadStatic]
        private static NpgsqlTransaction t_transaction;

        public static DatabaseHandler Instance
        {
            get { return s_instance; }
        }

        public bool InTransaction
        {
            get { return t_transaction != null; }
        }

        public void BeginTransaction()
        {
            if (t_transaction != null)
                throw new InvalidOperationException("A transaction is already open.");
            NpgsqlConnection connection = OpenConnection();
            t_transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            EndTransaction(true);
        }

        public void Rollback()
        {
            EndTransaction(false);
        }

        /// <summary>
        /// Runs the code inside the open transaction, or inside a new one that is committed when
        /// the code returns and rolled back when it throws.
        /// </summary>
        public void RunInTransaction(Action code)
        {
            if (InTransaction)
            {
                code();
                return;
            }
            BeginTransaction();
            try
            {
                code();
                Commit();
            }
            catch
            {
                Rollback();
                throw;
            }
        }

        public DbDataReader GetReader(string procedure, params object[] args)
        {
            return GetReader(false, procedure, args);
        }

        public DbDataReader GetReader(bool useTransaction, string procedure, params object[] args)
        {
            return Execute(useTransaction, procedure, args, command => command.ExecuteReader(command.Transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default), true);
        }

        public object GetScalar(string procedure, params object[] args)
        {
            return GetScalar(false, procedure, args);
        }

        public object GetScalar(bool useTransaction, string procedure, params object[] args)
        {
            return Execute(useTransaction, procedure, args, command => command.ExecuteScalar());
        }

        public int ExecuteNonQuery(string procedure, params object[] args)
        {
            return ExecuteNonQuery(false, procedure, args);
        }

        public int ExecuteNonQuery(bool useTransaction, string procedure, params object[] args)
        {
            return Execute(useTransaction, procedure, args, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the command; a connection of its own is closed afterwards, or, for a reader that
        /// keeps it open, only when the command fails.
        /// </summary>
        private T Execute<T>(bool useTransaction, string procedure, object[] args, Func<NpgsqlCommand, T> run, bool keepOpen = false)
        {
            NpgsqlCommand command = CreateCommand(useTransaction, procedure, args);
            bool failed = true;
            try
            {
                T result = run(command);
                failed = false;
                return result;
            }
            finally
            {
                if (command.Transaction == null && (failed || !keepOpen))
                    command.Connection.Dispose();
            }
        }

        /// <summary>
        /// With useTransaction the command joins the open transaction, and opens one when none is
        /// open (the caller commits or rolls back). Without it, the command joins an open
        /// transaction, or else runs on a connection of its own.
        /// </summary>
        private NpgsqlCommand CreateCommand(bool useTransaction, string procedure, object[] args)
        {
            if (useTransaction && t_transaction == null)
                BeginTransaction();

            args = args ?? new object[] { null };
            string placeholders = string.Join(", ", Enumerable.Range(1, args.Length).Select(i => "$" + i));
            NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM " + procedure + "(" + placeholders + ")");
            foreach (object arg in args)
                command.Parameters.Add(new NpgsqlParameter { Value = ToDbValue(arg) });

            if (t_transaction != null)
            {
                command.Connection = t_transaction.Connection;
                command.Transaction = t_transaction;
            }
            else
            {
                command.Connection = OpenConnection();
            }
            return command;
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ToInt32(value);
            return value;
        }

        private static NpgsqlConnection OpenConnection()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["EPiServerCommon"];
            if (settings == null)
                throw new ConfigurationErrorsException("The connection string \"EPiServerCommon\" is not configured.");
            NpgsqlConnection connection = new NpgsqlConnection(settings.ConnectionString);
            connection.Open();
            return connection;
        }

        private void EndTransaction(bool commit)
        {
            NpgsqlTransaction transaction = t_transaction;
            if (transaction == null)
                throw new InvalidOperationException("No transaction is open.");
            t_transaction = null;
            NpgsqlConnection connection = transaction.Connection;
            try
            {
                if (commit)
                    transaction.Commit();
                else
                    transaction.Rollback();
            }
            finally
            {
                connection.Dispose();
            }
        }
    }
}
