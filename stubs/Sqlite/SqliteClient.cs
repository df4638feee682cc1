// Stand-in for Mono.Data.SqliteClient (the Mono SQLite client), written for this project on Microsoft.Data.Sqlite; not Mono's code.
using System.Data;
using System.Data.Common;
using System.Text;

namespace Mono.Data.SqliteClient
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        // "URI = file:<path>, Version = 3": the parts are split on ',' then '=' and trimmed.
        public SqliteConnection(string connectionString) : base("Data Source=" + FilePath(connectionString)) { }

        private static string FilePath(string connectionString)
        {
            foreach (var part in connectionString.Split(','))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().ToLowerInvariant() == "uri")
                {
                    var uri = pair[1].Trim();
                    return uri.StartsWith("file:") ? uri.Substring(5) : uri;
                }
            }
            return string.Empty;
        }

        public override Microsoft.Data.Sqlite.SqliteCommand CreateCommand()
        {
            return new SqliteCommand { Connection = this };
        }
    }

    public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
    {
        // An anonymous '?' (outside quotes) binds to Parameters[i-1] by position.
        public override Microsoft.Data.Sqlite.SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            var text = new StringBuilder();
            char quote = '\0';
            int index = 0;
            foreach (var c in CommandText)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?')
                {
                    text.Append(Parameters[index++].ParameterName);
                    continue;
                }
                text.Append(c);
            }
            CommandText = text.ToString();
            return base.ExecuteReader(behavior);
        }

        // Rows are read at once, so readers left open and the one reused command do not clash.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var table = new DataTable();
            using (var reader = ExecuteReader(behavior))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(null, typeof(object));
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table.CreateDataReader();
        }
    }

    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        // The value's own type decides how it is bound (a byte[] as a blob), as in Mono's client.
        public SqliteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
        }
    }
}
