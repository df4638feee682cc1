/*
 * Stores data in SQLite tables keyed by a text ID. DBStringIDTable names each table after the
 * stored type and implements lookup, removal, ID listing and clearing. It does this by rewriting
 * CommandText on one shared IDbCommand before each execution. DBTableBlob stores raw byte arrays,
 * and DBTableJsonBlob<T> stores objects as Unity JSON text converted to bytes. Both constructors
 * attach one positional parameter to the command and create the table if it is absent. Their Add
 * calls Contains first to choose between UPDATE and INSERT. Each call replaces the command text
 * and disposes its reader before returning.
 */
using System.Collections.Generic;
using System.Data;
using Mono.Data.SqliteClient;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.LocalDataBase 
{

	abstract class DBStringIDTable<T> : IDBTable<T, string>
	{
		protected string TableName { get; private set; }
		protected IDbCommand Command { get; private set; }
		
		public DBStringIDTable(IDbCommand command)
		{
			Command = command;
			// The full type name is used, e.g. "System.Byte[]" for DBTableBlob. Every statement
			// wraps it in double quotes so dots and brackets are legal in the identifier.
			TableName = typeof(T).ToString();
		}

		protected static string SqlLiteral(string value)
		{
			// Doubles embedded single quotes before wrapping, so it's becomes 'it''s'. A null ID
			// becomes the empty literal ''.
			return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
		}

		public virtual bool Contains(string id)
		{
			Command.CommandText = $"SELECT ID FROM \"{TableName}\" WHERE ID = {SqlLiteral(id)};";
			using var reader = Command.ExecuteReader();
			// Read is true when at least one row has this ID; the row's contents are not read.
			return reader.Read();
		}
		
		public abstract void Add(T obj, string id);

		public abstract T Get(string id);
	 
		public void Remove(string id)
		{
			Command.CommandText = $"DELETE FROM \"{TableName}\" WHERE ID = {SqlLiteral(id)};";
			Command.ExecuteNonQuery();
		}

		public abstract List<T> All();
		
		public List<string> AllID()
		{
			var items = new List<string>();
			Command.CommandText = $"SELECT ID FROM \"{TableName}\";";
			using var reader = Command.ExecuteReader();
			while (reader.Read())
			{
				// The cast expects every ID to come back as a string, which holds for rows written
				// through this class's TEXT column.
				items.Add((string)reader.GetValue(0));
			}
			return items;
		}
		
		public void Clear()
		{
			Command.CommandText = $"DELETE FROM \"{TableName}\";";
			Command.ExecuteNonQuery();
		}
	}

	class DBTableBlob : DBStringIDTable<byte[]>
	{
		protected SqliteParameter Param { get; private set; }
		
		public DBTableBlob(IDbCommand command) : base(command)
		{
			// The parameter stays in the command's collection for every later statement. The "?"
			// placeholder in Add's UPDATE and INSERT is bound to it by position.
			Param = new SqliteParameter("@JNVAL", DbType.AnsiString);//create a new parameter
            command.Parameters.Add(Param);
			
    		Command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{TableName}\" (ID TEXT PRIMARY KEY NOT NULL, BDATA BLOB);";
    		Command.ExecuteNonQuery();
		
		}

		public override void Add(byte[] obj, string id)
		{
			if(obj == null) throw new System.Exception("You can not be stored in a database null object");
            // Contains overwrites CommandText itself, so the new statement must be set after it
            // returns. Otherwise the SELECT would run instead.
            if(Contains(id))
            {
                Command.CommandText = $"UPDATE \"{TableName}\" SET BDATA = ? WHERE ID = {SqlLiteral(id)};";
            }
            else
            {
                Command.CommandText = $"insert into \"{TableName}\" (ID,BDATA) VALUES({SqlLiteral(id)}, ?);";
            }
            // The value is assigned only after the statement text is final, so the positional "?"
            // picks up these bytes.
            Param.Value = obj;
			Command.ExecuteNonQuery ();
		}

		public override List<byte[]> All()
		{
			var items = new List<byte[]>();
			Command.CommandText = $"SELECT BDATA FROM \"{TableName}\";";
			using var reader = Command.ExecuteReader();
			while (reader.Read())
			{
				items.Add((byte[])reader.GetValue(0));
			}
			return items;
		}

		public override byte[] Get(string id)
		{
			Command.CommandText = $"SELECT BDATA FROM \"{TableName}\" WHERE ID = {SqlLiteral(id)};";
			using var reader = Command.ExecuteReader();
			if (reader.Read())
			{
				return (byte[])reader.GetValue(0);
			}
			// A missing ID yields null rather than an exception.
			return null;
		}
	}
	
    class DBTableJsonBlob<T> : DBStringIDTable<T>
    {
      	protected SqliteParameter Param { get; private set; }
      	
    	public DBTableJsonBlob(IDbCommand command) : base(command)
		{
            // Same single positional parameter as DBTableBlob; here it carries the encoded JSON
            // bytes.
            Param = new SqliteParameter("@JNVAL", DbType.AnsiString);//create a new parameter
            command.Parameters.Add(Param);


    		Command.CommandText = $"CREATE TABLE IF NOT EXISTS \"{TableName}\" (ID TEXT PRIMARY KEY NOT NULL, BDATA BLOB);";
    		Command.ExecuteNonQuery();
		}

		public override void Add(T obj, string id)
		{
			if(obj == null) throw new System.Exception("You can not be stored in a database null object");
            if(Contains(id))
            {
                Command.CommandText = $"UPDATE \"{TableName}\" SET BDATA = ? WHERE ID = {SqlLiteral(id)};";
            }
            else
            {
                Command.CommandText = $"insert into \"{TableName}\" (ID,BDATA) VALUES({SqlLiteral(id)}, ?);";
            }
            // The object is serialized with JsonUtility, and Crypt turns the text into bytes with
            // the platform default encoding. Get and All reverse this with Derypt.
            Param.Value = Crypt(JsonUtility.ToJson(obj));
			Command.ExecuteNonQuery ();
		}

		public override T Get(string id)
		{
			Command.CommandText = $"SELECT BDATA FROM \"{TableName}\" WHERE ID = {SqlLiteral(id)};";
			using var reader = Command.ExecuteReader();
			if (reader.Read())
			{
				var b = (byte[])reader.GetValue(0);
				return JsonUtility.FromJson<T>(Derypt(b));
			}
			// A missing ID returns default(T), which is null for reference types.
			return default(T);
		}

		public override List<T> All()
		{
			var items = new List<T>();
			Command.CommandText = $"SELECT BDATA FROM \"{TableName}\";";
			using var reader = Command.ExecuteReader();
			while (reader.Read())
			{
				var b = (byte[])reader.GetValue(0);
				items.Add(JsonUtility.FromJson<T>(Derypt(b)));
			}
			return items;
		}

        /// <summary>
        /// Only encodes text to bytes with Encoding.Default. Derypt must use the same encoding for
        /// round trips to match.
        /// </summary>
        byte[] Crypt(string text)
        {
            return System.Text.Encoding.Default.GetBytes(text);
        }

        public string Derypt(byte[] bytes)
        {
            return System.Text.Encoding.Default.GetString(bytes);
        }
    }
}
