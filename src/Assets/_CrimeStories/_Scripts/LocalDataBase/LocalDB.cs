/*
 * Opens a SQLite file under the app's persistent data folder and keeps a registry of table objects
 * keyed by row type T. Subclasses register tables with AddTable, each built around one shared
 * command object, and callers fetch them with GetTable; Close, also run by the finalizer, releases
 * the command and connection.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using Mono.Data.SqliteClient;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    abstract class LocalDB
    {
        private IDbConnection Connection { get; set; }
        private IDbCommand Command { get; set; }
        private Dictionary<Type, object> Tables { get; set; }

        public LocalDB(string databaseName)
        {
            Tables = new Dictionary<Type, object>();

            string connectionPath = Path.Combine(Application.persistentDataPath, databaseName);
            Connection = new SqliteConnection("URI = file:" + connectionPath);
            Connection.Open();

            Command = Connection.CreateCommand();
        }

        public void Close()
        {
            if (Command != null)
                Command.Dispose();
            if (Connection != null)
                Connection.Close();
            Tables.Clear();
        }
        ~LocalDB()
        {
            Close();
        }
        protected void AddTable<T,Y>() where Y : IDBTable<T, string>
        {
            var type = typeof(T);

            // A repeated AddTable for the same T is ignored, so the first registered Y is kept.
            if (!Tables.ContainsKey(type))
            {
                // Y needs a public constructor taking the command as its one argument, or
                // Activator throws at runtime.
                Tables.Add(type, Activator.CreateInstance(typeof(Y), new object[] { Command }));
            }
        }

        public IDBTable<T, string> GetTable<T>()
        {
            var type = typeof(T);

            if (Tables.ContainsKey(type))
                return Tables[type] as IDBTable<T, string>;

            // An unregistered T throws here instead of returning null.
            throw new Exception(string.Format("Table of type {0} not found", type));
        }
    }
}
