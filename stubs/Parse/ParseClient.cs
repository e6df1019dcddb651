// Stand-in for the Parse SDK client classes: ParseObject, ParseQuery, ParseFile, ParseCloud, ParseException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			OtherCause = -1,
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			ScriptFailed = 141
		}

		private ErrorCode code;
		public ErrorCode Code { get { return code; } }

		public ParseException(ErrorCode code, string message) : base(message)
		{
			this.code = code;
		}
	}

	public class ParseFile
	{
		private string name;
		private Uri url;
		public string Name { get { return name; } }
		public Uri Url { get { return url; } }

		public ParseFile(string name, Uri url)
		{
			this.name = name;
			this.url = url;
		}
	}

	public class ParseObject
	{
		internal Dictionary<string, object> data = new Dictionary<string, object>();
		internal HashSet<string> dirty = new HashSet<string>();
		private string className;

		public string ClassName { get { return className; } }
		public string ObjectId { get; internal set; }
		public DateTime? CreatedAt { get; internal set; }
		public DateTime? UpdatedAt { get; internal set; }

		public ParseObject(string className)
		{
			this.className = className;
		}

		public object this[string key]
		{
			get { return data[key]; }
			set { data[key] = value; dirty.Add(key); }
		}

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);
		}

		public void Add(string key, object value)
		{
			data.Add(key, value);
			dirty.Add(key);
		}

		public T Get<T>(string key)
		{
			return (T)Convert(data[key], typeof(T));
		}

		public Task SaveAsync()
		{
			return ParseServer.Save(new ParseObject[] { this });
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		internal ParseObject Copy()
		{
			ParseObject copy = new ParseObject(className);
			copy.data = new Dictionary<string, object>(data);
			copy.ObjectId = ObjectId;
			copy.CreatedAt = CreatedAt;
			copy.UpdatedAt = UpdatedAt;
			return copy;
		}

		internal static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type == typeof(DateTime))
			{
				return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			}
			if (type.IsGenericType && value is IEnumerable)
			{
				Type item = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
				foreach (object element in (IEnumerable)value)
				{
					list.Add(Convert(element, item));
				}
				return list;
			}
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}

	public static class ParseExtensions
	{
		public static Task SaveAllAsync<T>(this IEnumerable<T> objects) where T : ParseObject
		{
			return ParseServer.Save(objects.ToList());
		}
	}

	public class ParseQuery<T> where T : ParseObject
	{
		private string className;
		private List<Func<ParseObject, bool>> filters = new List<Func<ParseObject, bool>>();
		private string orderKey;
		private bool descending;
		private int limit = 100;

		public ParseQuery(string className)
		{
			this.className = className;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return With(q => q.filters.Add(o => o.ContainsKey(key) && ParseServer.Same(o[key], value)));
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			List<object> list = values.Cast<object>().ToList();
			return With(q => q.filters.Add(o => o.ContainsKey(key) && list.Any(v => ParseServer.Same(o[key], v))));
		}

		public ParseQuery<T> OrderBy(string key)
		{
			return With(q => { q.orderKey = key; q.descending = false; });
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			return With(q => { q.orderKey = key; q.descending = true; });
		}

		public ParseQuery<T> Limit(int count)
		{
			return With(q => q.limit = count);
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseServer.Request<IEnumerable<T>>(() => Run().ToList());
		}

		public Task<T> FirstAsync()
		{
			return ParseServer.Request<T>(() =>
			{
				T first = Run().FirstOrDefault();
				if (first == null)
				{
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
				}
				return first;
			});
		}

		private ParseQuery<T> With(Action<ParseQuery<T>> change)
		{
			ParseQuery<T> query = (ParseQuery<T>)MemberwiseClone();
			query.filters = new List<Func<ParseObject, bool>>(filters);
			change(query);
			return query;
		}

		private IEnumerable<T> Run()
		{
			IEnumerable<ParseObject> rows = ParseServer.Live(className).Where(o => filters.All(f => f(o)));
			if (orderKey != null)
			{
				Func<ParseObject, object> key = o => o.ContainsKey(orderKey) ? o[orderKey] : null;
				rows = descending ? rows.OrderByDescending(key, ParseServer.Order) : rows.OrderBy(key, ParseServer.Order);
			}
			return rows.Take(limit).Select(o => (T)o.Copy());
		}
	}

	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return ParseServer.Request<T>(() => (T)ParseObject.Convert(ParseServer.Call(name, parameters), typeof(T)));
		}
	}
}
