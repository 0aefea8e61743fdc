// Stand-in for the SQLite4Unity3d library (sqlite-net for Unity): connection, table queries and attributes, on Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SQLite4Unity3d
{
	[Flags]
	public enum SQLiteOpenFlags { ReadOnly = 1, ReadWrite = 2, Create = 4 }

	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute { }

	class TableMapping
	{
		static readonly ConcurrentDictionary<Type, TableMapping> maps = new ConcurrentDictionary<Type, TableMapping>();

		public readonly string Name;
		public readonly PropertyInfo[] Columns;
		public readonly PropertyInfo PK;
		public readonly bool AutoIncPK;
		readonly Dictionary<string, PropertyInfo> byName = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);

		TableMapping(Type t)
		{
			Name = t.Name;
			Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0).ToArray();
			foreach (var p in Columns) byName[p.Name] = p;
			PK = Columns.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute), true));
			AutoIncPK = PK != null && PK.IsDefined(typeof(AutoIncrementAttribute), true);
		}

		public static TableMapping Get(Type t) { return maps.GetOrAdd(t, x => new TableMapping(x)); }

		public PropertyInfo Find(string column)
		{
			PropertyInfo p;
			return byName.TryGetValue(column, out p) ? p : null;
		}
	}

	public class SQLiteConnection : IDisposable
	{
		public class ColumnInfo
		{
			public string Name { get; set; }
		}

		readonly SqliteConnection db;
		readonly bool storeDateTimeAsTicks;
		readonly object sync = new object();
		int depth;

		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
		{
			var mode = (openFlags & SQLiteOpenFlags.ReadWrite) == 0 ? SqliteOpenMode.ReadOnly
				: (openFlags & SQLiteOpenFlags.Create) != 0 ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
			this.storeDateTimeAsTicks = storeDateTimeAsTicks;
			db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath, Mode = mode, Pooling = false }.ToString());
			db.Open();
		}

		public int CreateTable<T>()
		{
			var map = TableMapping.Get(typeof(T));
			var existing = GetTableInfo(map.Name);
			if (existing.Count == 0) {
				var cols = map.Columns.Select(c => "\"" + c.Name + "\" " + SqlType(c.PropertyType)
					+ (c == map.PK ? " primary key" : "") + (c == map.PK && map.AutoIncPK ? " autoincrement" : ""));
				return Exec("create table if not exists \"" + map.Name + "\" (" + string.Join(", ", cols) + ")");
			}
			foreach (var c in map.Columns.Where(c => !existing.Any(e => string.Equals(e.Name, c.Name, StringComparison.OrdinalIgnoreCase))))
				Exec("alter table \"" + map.Name + "\" add column \"" + c.Name + "\" " + SqlType(c.PropertyType));
			return 0;
		}

		public int CreateIndex<T>(Expression<Func<T, object>> property, bool unique = false)
		{
			var body = property.Body is UnaryExpression ? ((UnaryExpression)property.Body).Operand : property.Body;
			string column = ((MemberExpression)body).Member.Name;
			string table = TableMapping.Get(typeof(T)).Name;
			return Exec(string.Format("create {0}index if not exists \"{1}_{2}\" on \"{1}\"(\"{2}\")", unique ? "unique " : "", table, column));
		}

		public int DropTable<T>()
		{
			return Exec("drop table if exists \"" + TableMapping.Get(typeof(T)).Name + "\"");
		}

		// Empty when the table does not exist.
		public List<ColumnInfo> GetTableInfo(string tableName)
		{
			return Query<ColumnInfo>("pragma table_info(\"" + tableName + "\")");
		}

		public TableQuery<T> Table<T>() where T : new()
		{
			return new TableQuery<T>(this);
		}

		public List<T> Query<T>(string query, params object[] args) where T : new()
		{
			var map = TableMapping.Get(typeof(T));
			var list = new List<T>();
			lock (sync) {
				using (var cmd = Command(query, args))
				using (var r = cmd.ExecuteReader()) {
					var props = new PropertyInfo[r.FieldCount];
					for (int i = 0; i < props.Length; i++) props[i] = map.Find(r.GetName(i));
					while (r.Read()) {
						var obj = new T();
						for (int i = 0; i < props.Length; i++)
							if (props[i] != null) props[i].SetValue(obj, FromDb(r.GetValue(i), props[i].PropertyType));
						list.Add(obj);
					}
				}
			}
			return list;
		}

		public T Find<T>(object pk) where T : new()
		{
			var map = TableMapping.Get(typeof(T));
			return Query<T>("select * from \"" + map.Name + "\" where \"" + map.PK.Name + "\" = ?", pk).FirstOrDefault();
		}

		public int Insert(object obj) { return Insert(obj, false); }

		public int InsertOrReplace(object obj) { return Insert(obj, true); }

		int Insert(object obj, bool replace)
		{
			if (obj == null) return 0;
			var map = TableMapping.Get(obj.GetType());
			var cols = map.Columns.Where(c => replace || !(map.AutoIncPK && c == map.PK)).ToArray();
			string sql = string.Format("insert {0} into \"{1}\" ({2}) values ({3})", replace ? "or replace" : "", map.Name,
				string.Join(", ", cols.Select(c => "\"" + c.Name + "\"")), string.Join(", ", cols.Select(c => "?")));
			lock (sync) {
				int n = Exec(sql, cols.Select(c => c.GetValue(obj)).ToArray());
				if (map.AutoIncPK) {
					using (var cmd = Command("select last_insert_rowid()", new object[0]))
						map.PK.SetValue(obj, FromDb(cmd.ExecuteScalar(), map.PK.PropertyType));
				}
				return n;
			}
		}

		public int Update(object obj)
		{
			if (obj == null) return 0;
			var map = KeyedMapping(obj.GetType());
			var cols = map.Columns.Where(c => c != map.PK).ToArray();
			var args = cols.Select(c => c.GetValue(obj)).Concat(new[] { map.PK.GetValue(obj) }).ToArray();
			return Exec("update \"" + map.Name + "\" set " + string.Join(", ", cols.Select(c => "\"" + c.Name + "\" = ?"))
				+ " where \"" + map.PK.Name + "\" = ?", args);
		}

		public int Delete(object obj)
		{
			var map = KeyedMapping(obj.GetType());
			return Exec("delete from \"" + map.Name + "\" where \"" + map.PK.Name + "\" = ?", map.PK.GetValue(obj));
		}

		public int DeleteAll<T>()
		{
			return Exec("delete from \"" + TableMapping.Get(typeof(T)).Name + "\"");
		}

		public void RunInTransaction(Action action)
		{
			lock (sync) {
				string savepoint = "S" + depth++;
				try {
					Exec("savepoint " + savepoint);
					try {
						action();
					} catch {
						Exec("rollback to " + savepoint);
						Exec("release " + savepoint);
						throw;
					}
					Exec("release " + savepoint);
				} finally {
					depth--;
				}
			}
		}

		public void RunInDatabaseLock(Action action)
		{
			lock (sync) action();
		}

		public void Close()
		{
			db.Close();
		}

		public void Dispose()
		{
			db.Dispose();
		}

		static TableMapping KeyedMapping(Type t)
		{
			var map = TableMapping.Get(t);
			if (map.PK == null) throw new NotSupportedException("Cannot update or delete " + map.Name + ": it has no PK");
			return map;
		}

		/// <summary>
		/// Errors here surface as Microsoft.Data.Sqlite's SqliteException, whereas sqlite-net
		/// raises its own SQLiteException, which this stub does not define, so handlers written for
		/// that type catch nothing here.
		/// </summary>
		int Exec(string sql, params object[] args)
		{
			lock (sync) {
				using (var cmd = Command(sql, args)) return cmd.ExecuteNonQuery();
			}
		}

		// Numbers each `?` (outside quotes) so that arguments bind in order.
		SqliteCommand Command(string sql, object[] args)
		{
			var text = new StringBuilder();
			int n = 0;
			bool quoted = false;
			foreach (char ch in sql) {
				if (ch == '\'') quoted = !quoted;
				text.Append(ch);
				if (ch == '?' && !quoted) text.Append(++n);
			}
			var cmd = db.CreateCommand();
			cmd.CommandText = text.ToString();
			for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("?" + (i + 1), ToDb(args[i]));
			return cmd;
		}

		string SqlType(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (t == typeof(int) || t == typeof(long) || t == typeof(bool) || t == typeof(short) || t == typeof(byte) || t.IsEnum) return "integer";
			if (t == typeof(float) || t == typeof(double)) return "real";
			if (t == typeof(string)) return "text";
			if (t == typeof(DateTime)) return storeDateTimeAsTicks ? "integer" : "text";
			throw new NotSupportedException("Don't know about " + t);
		}

		object ToDb(object v)
		{
			if (v == null) return DBNull.Value;
			if (v is bool) return (bool)v ? 1L : 0L;
			if (v is Enum) return Convert.ToInt64(v);
			if (v is float) return (double)(float)v;
			if (v is DateTime) {
				var d = (DateTime)v;
				return storeDateTimeAsTicks ? (object)d.Ticks : d.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
			}
			return v;
		}

		static object FromDb(object v, Type t)
		{
			if (v == null || v is DBNull) return null;
			t = Nullable.GetUnderlyingType(t) ?? t;
			if (t == typeof(string)) return Convert.ToString(v, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
			if (t == typeof(DateTime))
				return v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : new DateTime(Convert.ToInt64(v));
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}
	}

	// Runs `select *` in rowid order when enumerated, then applies the compiled Where, OrderBy and Take.
	public class TableQuery<T> : IEnumerable<T> where T : new()
	{
		readonly SQLiteConnection conn;
		readonly List<Func<T, bool>> filters = new List<Func<T, bool>>();
		readonly List<KeyValuePair<Func<T, object>, bool>> orders = new List<KeyValuePair<Func<T, object>, bool>>();
		int take = -1;

		internal TableQuery(SQLiteConnection conn) { this.conn = conn; }

		TableQuery<T> Clone()
		{
			var q = new TableQuery<T>(conn);
			q.filters.AddRange(filters);
			q.orders.AddRange(orders);
			q.take = take;
			return q;
		}

		/// <summary>
		/// Any predicate is accepted, since it is compiled and run in memory; sqlite-net translates
		/// it to SQL and throws NotSupportedException for expressions it cannot translate, so a
		/// query that works here may fail there.
		/// </summary>
		public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
		{
			var q = Clone();
			q.filters.Add(predicate.Compile());
			return q;
		}

		public TableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr) { return AddOrder(orderExpr, false); }

		public TableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr) { return AddOrder(orderExpr, true); }

		TableQuery<T> AddOrder<U>(Expression<Func<T, U>> orderExpr, bool descending)
		{
			var q = Clone();
			var f = orderExpr.Compile();
			q.orders.Add(new KeyValuePair<Func<T, object>, bool>(x => f(x), descending));
			return q;
		}

		public TableQuery<T> Take(int n)
		{
			var q = Clone();
			q.take = n;
			return q;
		}

		public int Count() { return Rows().Count(); }

		public T First() { return Rows().First(); }

		public T FirstOrDefault() { return Rows().FirstOrDefault(); }

		public IEnumerator<T> GetEnumerator() { return Rows().GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		List<T> Rows()
		{
			IEnumerable<T> rows = conn.Query<T>("select * from \"" + TableMapping.Get(typeof(T)).Name + "\" order by rowid");
			foreach (var f in filters) rows = rows.Where(f);
			IOrderedEnumerable<T> sorted = null;
			foreach (var o in orders) {
				if (sorted == null) sorted = o.Value ? rows.OrderByDescending(o.Key, SqlOrder.Instance) : rows.OrderBy(o.Key, SqlOrder.Instance);
				else sorted = o.Value ? sorted.ThenByDescending(o.Key, SqlOrder.Instance) : sorted.ThenBy(o.Key, SqlOrder.Instance);
			}
			if (sorted != null) rows = sorted;
			if (take >= 0) rows = rows.Take(take);
			return rows.ToList();
		}
	}

	class SqlOrder : IComparer<object>
	{
		public static readonly SqlOrder Instance = new SqlOrder();

		public int Compare(object a, object b)
		{
			if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
			return Comparer<object>.Default.Compare(a, b);
		}
	}
}
