// Stands in for Android.Database and Android.Database.Sqlite of Mono.Android, handing on to SQLite
// through sqlite-net-pcl (SQLitePCLRaw) as the project already does. An open helper opens the file
// (a name without a folder goes to "databases" in the app's data folder), keeps the schema version
// in PRAGMA user_version and calls OnConfigure, OnCreate or OnUpgrade, then OnOpen, as Android does.
// Values are bound as parameters; a query's rows are read into the cursor at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using SQLite;
using Sqlite3 = SQLitePCL.raw;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }
        bool IsLast { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class RowsCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] _columns;
        private readonly List<object[]> _rows;
        private int _position = -1;

        public RowsCursor(string[] columns, List<object[]> rows)
        {
            _columns = columns;
            _rows = rows;
        }

        public int Count => _rows.Count;

        public bool IsLast => _rows.Count > 0 && _position == _rows.Count - 1;

        public bool MoveToFirst() => Move(0);

        public bool MoveToNext() => Move(_position + 1);

        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);

        public int GetInt(int columnIndex) => (int)GetLong(columnIndex);

        private long GetLong(int columnIndex)
        {
            var value = Cell(columnIndex);
            return value == null ? 0 : value is long l ? l : value is double d ? (long)d : long.TryParse(value.ToString(), out var parsed) ? parsed : 0;
        }

        public string GetString(int columnIndex)
        {
            var value = Cell(columnIndex);
            return value == null ? null : value is double d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>
        /// Close does nothing, so the rows stay readable afterwards; a closed Android cursor
        /// refuses reads.
        /// </summary>
        public void Close()
        {
        }

        private bool Move(int position)
        {
            _position = Math.Max(-1, Math.Min(position, _rows.Count));
            return _position >= 0 && _position < _rows.Count;
        }

        private object Cell(int columnIndex)
        {
            if (_position < 0 || _position >= _rows.Count)
                throw new CursorIndexOutOfBoundsException("Index " + _position + " requested, with a size of " + _rows.Count);
            return _rows[_position][columnIndex];
        }
    }

    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string message) : base(message)
        {
        }
    }

    public class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
    {
        public CursorIndexOutOfBoundsException(string message) : base(message)
        {
        }
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteException : SQLException
    {
        public SQLiteException(string message) : base(message)
        {
        }
    }

    public interface ICursorFactory : Android.Runtime.IJavaObject
    {
    }

    public sealed class SQLiteDatabase : Java.Lang.Object
    {
        private readonly SQLiteConnection _connection;

        internal SQLiteDatabase(string path)
        {
            _connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
            // Android's SQLite takes a double-quoted word that names no column as a string, as the
            // app's older queries write their values ("... where guid = \"...\""); allow it here too.
            Sqlite3.sqlite3_db_config(_connection.Handle, SqliteDbConfigDqsDml, 1, out int _);
        }

        private const int SqliteDbConfigDqsDml = 1013;

        public bool IsOpen { get; private set; } = true;

        private string Path => _connection.DatabasePath;

        internal int Version
        {
            get => _connection.ExecuteScalar<int>("PRAGMA user_version");
            set => _connection.Execute("PRAGMA user_version = " + value);
        }

        public void ExecSQL(string sql) => Run(() => Execute(sql));

        /// <summary>The new row's id, or -1 when the insert failed (the error is swallowed, as on Android).</summary>
        public long Insert(string table, string nullColumnHack, ContentValues values)
        {
            try
            {
                var columns = values.Values.Select(v => Quote(v.Key)).ToList();
                var sql = columns.Count == 0
                    ? $"INSERT INTO {Quote(table)} ({Quote(nullColumnHack)}) VALUES (NULL)"
                    : $"INSERT INTO {Quote(table)} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(_ => "?"))})";
                lock (_connection)
                {
                    Execute(sql, values.Values.Select(v => v.Value).ToArray());
                    return Sqlite3.sqlite3_last_insert_rowid(_connection.Handle);
                }
            }
            catch (SQLiteException e)
            {
                Android.Util.Log.Error("SQLiteDatabase", "Error inserting into " + table + ": " + e.Message);
                return -1;
            }
        }

        public int Update(string table, ContentValues values, string whereClause, string[] whereArgs)
        {
            var sets = string.Join(", ", values.Values.Select(v => Quote(v.Key) + " = ?"));
            var sql = $"UPDATE {Quote(table)} SET {sets}" + (string.IsNullOrEmpty(whereClause) ? string.Empty : " WHERE " + whereClause);
            var args = values.Values.Select(v => v.Value).Concat(whereArgs ?? new string[0]).ToArray();
            return Run(() => Execute(sql, args));
        }

        public int Delete(string table, string whereClause, string[] whereArgs)
        {
            var sql = $"DELETE FROM {Quote(table)}" + (string.IsNullOrEmpty(whereClause) ? string.Empty : " WHERE " + whereClause);
            return Run(() => Execute(sql, whereArgs?.Cast<object>().ToArray()));
        }

        public ICursor RawQuery(string sql, string[] selectionArgs) => Run(() =>
        {
            lock (_connection)
            {
                var statement = Prepare(sql, selectionArgs?.Cast<object>().ToArray());
                try
                {
                    var count = Sqlite3.sqlite3_column_count(statement);
                    var columns = Enumerable.Range(0, count).Select(i => Sqlite3.sqlite3_column_name(statement, i).utf8_to_string()).ToArray();
                    var rows = new List<object[]>();
                    int result;
                    while ((result = Sqlite3.sqlite3_step(statement)) == Sqlite3.SQLITE_ROW)
                        rows.Add(Enumerable.Range(0, count).Select(i => Cell(statement, i)).ToArray());
                    if (result != Sqlite3.SQLITE_DONE)
                        throw new SQLiteException(Sqlite3.sqlite3_errmsg(_connection.Handle).utf8_to_string());
                    return (ICursor)new RowsCursor(columns, rows);
                }
                finally
                {
                    Sqlite3.sqlite3_finalize(statement);
                }
            }
        });

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            _connection.Close();
        }

        private int Execute(string sql, object[] args = null)
        {
            lock (_connection)
            {
                var statement = Prepare(sql, args);
                try
                {
                    int result;
                    while ((result = Sqlite3.sqlite3_step(statement)) == Sqlite3.SQLITE_ROW)
                    {
                    }
                    if (result != Sqlite3.SQLITE_DONE)
                        throw new SQLiteException(Sqlite3.sqlite3_errmsg(_connection.Handle).utf8_to_string());
                    return Sqlite3.sqlite3_changes(_connection.Handle);
                }
                finally
                {
                    Sqlite3.sqlite3_finalize(statement);
                }
            }
        }

        private SQLitePCL.sqlite3_stmt Prepare(string sql, object[] args)
        {
            if (!IsOpen) throw new Java.Lang.IllegalStateException("attempt to re-open an already-closed object: " + Path);
            if (Sqlite3.sqlite3_prepare_v2(_connection.Handle, sql, out var statement) != Sqlite3.SQLITE_OK)
                throw new SQLiteException(Sqlite3.sqlite3_errmsg(_connection.Handle).utf8_to_string() + " (code 1): , while compiling: " + sql);
            for (var i = 0; args != null && i < args.Length; i++)
            {
                var index = i + 1;
                switch (args[i])
                {
                    case null: Sqlite3.sqlite3_bind_null(statement, index); break;
                    case int v: Sqlite3.sqlite3_bind_int64(statement, index, v); break;
                    case long v: Sqlite3.sqlite3_bind_int64(statement, index, v); break;
                    case double v: Sqlite3.sqlite3_bind_double(statement, index, v); break;
                    case byte[] v: Sqlite3.sqlite3_bind_blob(statement, index, v); break;
                    default: Sqlite3.sqlite3_bind_text(statement, index, args[i].ToString()); break;
                }
            }
            return statement;
        }

        private static object Cell(SQLitePCL.sqlite3_stmt statement, int column)
        {
            switch (Sqlite3.sqlite3_column_type(statement, column))
            {
                case Sqlite3.SQLITE_INTEGER: return Sqlite3.sqlite3_column_int64(statement, column);
                case Sqlite3.SQLITE_FLOAT: return Sqlite3.sqlite3_column_double(statement, column);
                case Sqlite3.SQLITE_NULL: return null;
                case Sqlite3.SQLITE_BLOB: return Sqlite3.sqlite3_column_blob(statement, column).ToArray();
                default: return Sqlite3.sqlite3_column_text(statement, column).utf8_to_string();
            }
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SQLite.SQLiteException e)
            {
                throw new SQLiteException(e.Message);
            }
        }

        private static void Run(Action action) => Run(() =>
        {
            action();
            return 0;
        });
    }

    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        private readonly string _path;
        private readonly int _version;
        private SQLiteDatabase _database;

        /// <summary>
        /// The cursor factory is ignored; cursors are always RowsCursor, where Android would build
        /// them with the factory.
        /// </summary>
        protected SQLiteOpenHelper(Context context, string name, ICursorFactory factory, int version)
        {
            if (version < 1) throw new Java.Lang.IllegalArgumentException("Version must be >= 1, was " + version);
            _path = System.IO.Path.IsPathRooted(name)
                ? name
                : System.IO.Path.Combine(Directory.CreateDirectory(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "databases")).FullName, name);
            _version = version;
        }

        public SQLiteDatabase WritableDatabase
        {
            get
            {
                lock (this)
                {
                    if (_database != null && _database.IsOpen) return _database;
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_path));
                    var database = new SQLiteDatabase(_path);
                    OnConfigure(database);
                    var current = database.Version;
                    // OnCreate or OnUpgrade and the version change run outside any transaction
                    // here. Android wraps them in one, so a failure there rolls everything back.
                    // With this stub, statements that already ran stay in the file while
                    // user_version keeps its old value, and the next open runs the same step
                    // again.
                    if (current != _version)
                    {
                        if (current == 0) OnCreate(database);
                        else if (current < _version) OnUpgrade(database, current, _version);
                        else throw new SQLiteException("Can't downgrade database from version " + current + " to " + _version);
                        database.Version = _version;
                    }
                    OnOpen(database);
                    return _database = database;
                }
            }
        }

        public virtual void OnConfigure(SQLiteDatabase db)
        {
        }

        public abstract void OnCreate(SQLiteDatabase db);

        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        public virtual void OnOpen(SQLiteDatabase db)
        {
        }

        public virtual void Close()
        {
            lock (this)
            {
                _database?.Close();
                _database = null;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>The default preferences: those Xamarin.Essentials' Preferences uses with no name.</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences(null);
    }
}
