// Stand-in for Android's SQLiteDatabase, over Mono.Data.Sqlite: statements with bound arguments, queries read whole into a cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace Android.Database.Sqlite
{
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception inner) : base(message, inner) { }
    }

    public class SQLiteDatabase : Java.Lang.Object
    {
        public interface ICursorFactory { }
        SqliteConnection connection;
        public string Path { get; }

        SQLiteDatabase(string path)
        {
            Path = path;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            connection = new SqliteConnection("Data Source=" + path + ";Version=3;Default Timeout=5");
            connection.Open();
        }

        /// <summary>
        /// The cursor factory is ignored in this stub, unlike Android, which uses it to build the
        /// cursors that queries return.
        /// </summary>
        public static SQLiteDatabase OpenOrCreateDatabase(string path, ICursorFactory factory) => new SQLiteDatabase(path);

        SqliteCommand Command(string sql, IEnumerable<object> args)
        {
            if (connection == null)
            {
                throw new InvalidOperationException("attempt to re-open an already-closed object: SQLiteDatabase: " + Path);
            }
            var command = new SqliteCommand(sql, connection);
            foreach (var arg in args ?? new object[0])
            {
                command.Parameters.Add(new SqliteParameter { Value = arg ?? DBNull.Value });
            }
            return command;
        }

        T Run<T>(string sql, IEnumerable<object> args, Func<SqliteCommand, T> run)
        {
            try
            {
                using (var command = Command(sql, args))
                {
                    return run(command);
                }
            }
            catch (SqliteException e)
            {
                throw new SQLiteException(e.Message + ", while compiling: " + sql, e);
            }
        }

        public void ExecSQL(string sql) => ExecSQL(sql, null);

        /// <summary>
        /// Every argument is bound as its ToString text here, unlike Android, which binds numbers,
        /// blobs and nulls by their own types.
        /// </summary>
        public void ExecSQL(string sql, Java.Lang.Object[] bindArgs) => Run(sql, bindArgs?.Select(a => a?.ToString()), c => c.ExecuteNonQuery());

        public ICursor RawQuery(string sql, string[] selectionArgs) => Run(sql, selectionArgs, c =>
        {
            using (var reader = c.ExecuteReader())
            {
                var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                var rows = new List<string[]>();
                while (reader.Read())
                {
                    rows.Add(columns.Select((_, i) => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)).ToArray());
                }
                return (ICursor)new ListCursor(columns, rows);
            }
        });

        public void Close()
        {
            connection?.Dispose();
            connection = null;
        }
    }
}
