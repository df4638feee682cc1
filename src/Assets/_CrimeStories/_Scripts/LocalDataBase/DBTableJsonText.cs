/*
 * Stores objects of type T as JSON text in a SQLite table keyed by a string ID, using Unity's
 * JsonUtility to convert in both directions. The constructor binds two named parameters to the
 * shared command and creates the table if it is absent. Add, Get and All then reuse that one
 * command, swapping its CommandText and setting the parameter values before each execution.
 */
using Mono.Data.SqliteClient;
using System;
using System.Collections.Generic;
using System.Data;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.LocalDataBase
{
    internal class DBTableJsonText<T> : DBStringIDTable<T>
    {
        public DBTableJsonText(IDbCommand command) : base(command)
        {
            Param = new SqliteParameter(@"@JNVAL", DbType.AnsiString);
            command.Parameters.Add(Param);
            IdParam = new SqliteParameter(@"@JNID", DbType.AnsiString);
            command.Parameters.Add(IdParam);
            // The table name comes from the base class and is quoted as an identifier; ID is the
            // primary key, so there is one row per ID.
            Command.CommandText = string.Format(@"CREATE TABLE IF NOT EXISTS ""{0}"" (ID TEXT PRIMARY KEY NOT NULL, JSON_VAL TEXT);", TableName);
            Command.ExecuteNonQuery();
        }

        protected SqliteParameter Param { get; private set; }

        protected SqliteParameter IdParam { get; private set; }

        public override void Add(T obj, string id)
        {
            if (obj == null)
            {
                throw new Exception("You can not be stored in a database null object");
            }

            // This makes Add an upsert. The SQL is assigned after Contains returns, so the UPDATE
            // or INSERT chosen here is the text that actually runs.
            if (Contains(id))
            {
                Command.CommandText = string.Format(@"UPDATE ""{0}"" SET JSON_VAL = @JNVAL WHERE ID = @JNID;", TableName);
            }
            else
            {
                Command.CommandText = string.Format(@"insert into ""{0}"" (ID,JSON_VAL) VALUES(@JNID, @JNVAL);", TableName);
            }

            IdParam.Value = id;
            Param.Value = JsonUtility.ToJson(obj);

            Command.ExecuteNonQuery();
        }

        public override T Get(string id)
        {
            Command.CommandText = string.Format(@"SELECT JSON_VAL FROM ""{0}"" WHERE ID = @JNID;", TableName);
            IdParam.Value = id;
            using var res = Command.ExecuteReader();
            // Only the first row is read, and the primary key allows at most one. With no match
            // the method returns default(T), which is null for reference types.
            if (res.Read())
            {
                var json = (string)res.GetValue(0);
                return JsonUtility.FromJson<T>(json);
            }
            return default(T);
        }

        public override List<T> All()
        {
            var result = new List<T>();

            Command.CommandText = string.Format(@"SELECT JSON_VAL FROM ""{0}"";", TableName);
            using var res = Command.ExecuteReader();

            while(res.Read())
            {
                var json = (string)res.GetValue(0);
                result.Add(JsonUtility.FromJson<T>(json));
            }

            return result;
        }
    }
}
