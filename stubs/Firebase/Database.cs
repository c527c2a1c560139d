// Stand-in for Firebase.Database (the Realtime Database SDK): one in-memory JSON tree behind
// FirebaseDatabase.DefaultInstance. Reads, writes, multi-path updates, transactions, queries and
// ValueChanged listeners work on it; tasks finish on worker threads, as the SDK's do. Snapshots give
// whole numbers as long, other numbers as double and objects as Dictionary<string, object>.
// LoadJson and GetJson are the stand-in's own calls, for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
	public class DatabaseException : Exception
	{
		public DatabaseException(string message) : base(message) { }
	}

	public sealed class DatabaseError
	{
		internal DatabaseError(string message) { Message = message; }
		public string Message { get; private set; }
		/// <summary>
		/// Always -1 in this stub, whereas the SDK's errors carry a code for their kind of failure.
		/// </summary>
		public int Code { get { return -1; } }
		public override string ToString() { return Message; }
	}

	public static class ServerValue
	{
		/// <summary>Replaced by the server's time in milliseconds since 1970 when written.</summary>
		public static readonly object Timestamp = new Dictionary<string, object> { { ".sv", "timestamp" } };
	}

	public sealed class ValueChangedEventArgs : EventArgs
	{
		internal ValueChangedEventArgs(DataSnapshot snapshot, DatabaseError error) { Snapshot = snapshot; DatabaseError = error; }
		public DataSnapshot Snapshot { get; private set; }
		public DatabaseError DatabaseError { get; private set; }
	}

	public sealed class ChildChangedEventArgs : EventArgs
	{
		internal ChildChangedEventArgs(DataSnapshot snapshot, string previousChildName) { Snapshot = snapshot; PreviousChildName = previousChildName; }
		public DataSnapshot Snapshot { get; private set; }
		public string PreviousChildName { get; private set; }
		public DatabaseError DatabaseError { get { return null; } }
	}

	public sealed class FirebaseDatabase
	{
		static readonly FirebaseDatabase instance = new FirebaseDatabase();
		internal readonly Tree tree = new Tree();

		FirebaseDatabase() { }

		public static FirebaseDatabase DefaultInstance { get { return instance; } }
		/// <summary>
		/// These overloads ignore the app and the URL and return the one shared instance, whereas
		/// the SDK gives a separate instance for each app and database URL.
		/// </summary>
		public static FirebaseDatabase GetInstance(FirebaseApp app) { return instance; }
		public static FirebaseDatabase GetInstance(string url) { return instance; }
		public static FirebaseDatabase GetInstance(FirebaseApp app, string url) { return instance; }

		public FirebaseApp App { get { return FirebaseApp.DefaultInstance; } }
		public DatabaseReference RootReference { get { return new DatabaseReference(this, new string[0]); } }
		public DatabaseReference GetReference(string path) { return new DatabaseReference(this, Tree.Split(path)); }

		/// <summary>The path part of a database URL, such as https://x.firebaseio.example/a/b.</summary>
		public DatabaseReference GetReferenceFromUrl(string url)
		{
			// Only the path is used and the scheme and host are not checked, whereas the SDK
			// rejects a URL that does not belong to this database.
			Uri uri = new Uri(url);
			return GetReference(Uri.UnescapeDataString(uri.AbsolutePath));
		}


		/// <summary>Replaces the whole tree with this JSON (stand-in call).</summary>
		public void LoadJson(string json) { tree.Load(json); }

		/// <summary>The JSON stored under path, "null" when nothing is (stand-in call).</summary>
		public string GetJson(string path) { JToken t = tree.Read(Tree.Split(path)); return t == null ? "null" : t.ToString(Formatting.Indented); }
	}

	/// <summary>The tree, its lock and its listeners.</summary>
	internal sealed class Tree
	{
		internal readonly object gate = new object();
		JObject root = new JObject();
		readonly List<Listener> listeners = new List<Listener>();
		static readonly Dispatcher dispatcher = new Dispatcher();

		internal sealed class Listener
		{
			public Query query;
			public EventHandler<ValueChangedEventArgs> handler;
			public string last;
		}

		public static string[] Split(string path)
		{
			return (path ?? string.Empty).Split('/').Where(p => p.Length > 0).ToArray();
		}

		static void CheckKey(string key)
		{
			// Keys longer than 768 bytes of UTF-8 pass this check, though the database rejects
			// them.
			if (key.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0 || key.Any(char.IsControl))
				throw new DatabaseException("Invalid key: '" + key + "'. Keys must not contain '/', '.', '#', '$', '[', or ']'");
		}

		public void Load(string json)
		{
			JToken t = Normalize(JToken.Parse(json));
			lock (gate) root = t as JObject ?? new JObject();
			Notify(new List<string[]> { new string[0] });
		}

		/// <summary>A copy of the node at path, or null.</summary>
		public JToken Read(string[] path)
		{
			lock (gate)
			{
				JToken t = root;
				foreach (string p in path)
				{
					t = t is JObject o && o.TryGetValue(p, out JToken c) ? c : null;
					if (t == null) return null;
				}
				return t.DeepClone();
			}
		}

		void WriteLocked(string[] path, JToken value)
		{
			foreach (string p in path) CheckKey(p);
			if (path.Length == 0)
			{
				root = value as JObject ?? new JObject();
				return;
			}
			JObject node = root;
			List<JObject> trail = new List<JObject> { root };
			for (int i = 0; i < path.Length - 1; i++)
			{
				if (!(node[path[i]] is JObject next))
				{
					if (value == null) return;
					next = new JObject();
					node[path[i]] = next;
				}
				node = next;
				trail.Add(node);
			}
			string last = path[path.Length - 1];
			if (value == null) node.Remove(last); else node[last] = value;
			for (int i = trail.Count - 1; i > 0; i--)
			{
				if (trail[i].Count > 0) break;
				trail[i - 1].Remove(path[i - 1]);
			}
		}

		public void Write(string[] path, JToken value)
		{
			lock (gate) WriteLocked(path, value);
			Notify(new List<string[]> { path });
		}

		public void Update(string[] basePath, IDictionary<string, object> values)
		{
			List<KeyValuePair<string[], JToken>> writes = values.Select(kv => new KeyValuePair<string[], JToken>(basePath.Concat(Split(kv.Key)).ToArray(), ToToken(kv.Value))).ToList();
			foreach (KeyValuePair<string[], JToken> w in writes) foreach (string p in w.Key) CheckKey(p);
			lock (gate) foreach (KeyValuePair<string[], JToken> w in writes) WriteLocked(w.Key, w.Value);
			Notify(writes.Select(w => w.Key).ToList());
		}

		/// <summary>Runs the handler on the current data under the lock; writes its result when it succeeds.</summary>
		public DataSnapshot Transact(DatabaseReference reference, Func<MutableData, TransactionResult> handler)
		{
			DataSnapshot result;
			lock (gate)
			{
				MutableData data = new MutableData(new MutableData.Box { root = Read(reference.path) }, new string[0], reference.Key);
				// The handler runs once, on the stored value. The SDK may call it several times,
				// first with its locally cached value (often null), and again whenever the
				// server's data differs.
				TransactionResult r = handler(data);
				if (r == null || !r.IsSuccess) throw new DatabaseException("The transaction was aborted.");
				WriteLocked(reference.path, Normalize(r.Data.box.root));
				result = new DataSnapshot(reference, Read(reference.path), null);
			}
			Notify(new List<string[]> { reference.path });
			return result;
		}

		public void AddListener(Query query, EventHandler<ValueChangedEventArgs> handler)
		{
			Listener l = new Listener { query = query, handler = handler };
			lock (gate) listeners.Add(l);
			Fire(l);
		}

		public void RemoveListener(Query query, EventHandler<ValueChangedEventArgs> handler)
		{
			lock (gate) listeners.RemoveAll(l => l.handler == handler && l.query.path.SequenceEqual(query.path) && l.query.Same(query));
		}

		static bool Related(string[] a, string[] b)
		{
			int n = Math.Min(a.Length, b.Length);
			for (int i = 0; i < n; i++) if (a[i] != b[i]) return false;
			return true;
		}

		void Notify(List<string[]> paths)
		{
			List<Listener> hit;
			lock (gate) hit = listeners.Where(l => paths.Any(p => Related(p, l.query.path))).ToList();
			foreach (Listener l in hit) Fire(l);
		}

		void Fire(Listener l)
		{
			DataSnapshot snap = l.query.Snapshot();
			string json = snap.GetRawJsonValue() ?? "null";
			lock (gate)
			{
				if (l.last == json) return;
				l.last = json;
			}
			dispatcher.Post(() =>
			{
				lock (gate) if (!listeners.Contains(l)) return;
				l.handler(l.query, new ValueChangedEventArgs(snap, null));
			});
		}

		/// <summary>Converts what the SDK accepts (strings, bools, numbers, dictionaries, lists, ServerValue) to JSON.</summary>
		public static JToken ToToken(object value)
		{
			if (value == null) return null;
			if (value is JToken jt) return Normalize(jt.DeepClone());
			if (value is string s) return new JValue(s);
			if (value is bool b) return new JValue(b);
			if (value is float || value is double || value is decimal) return Number(Convert.ToDouble(value));
			if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong) return new JValue(Convert.ToInt64(value));
			if (value is IDictionary d)
			{
				// The timestamp comes from this machine's clock at the moment of the write, not
				// from a server.
				if (d.Count == 1 && d.Contains(".sv") && "timestamp".Equals(d[".sv"])) return new JValue(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
				JObject o = new JObject();
				foreach (DictionaryEntry e in d)
				{
					string key = e.Key.ToString();
					CheckKey(key);
					JToken c = ToToken(e.Value);
					if (c != null) o[key] = c;
				}
				return o.Count == 0 ? null : o;
			}
			if (value is IEnumerable list)
			{
				JObject o = new JObject();
				int i = 0;
				foreach (object item in list)
				{
					JToken c = ToToken(item);
					if (c != null) o[i.ToString()] = c;
					i++;
				}
				return o.Count == 0 ? null : o;
			}
			throw new DatabaseException("Invalid data type: " + value.GetType().FullName);
		}

		static JToken Number(double d)
		{
			return d == Math.Floor(d) && Math.Abs(d) < 9.2e18 ? new JValue((long)d) : new JValue(d);
		}

		/// <summary>Arrays become objects keyed by index, empty objects and nulls vanish, whole floats become integers.</summary>
		public static JToken Normalize(JToken t)
		{
			if (t == null || t.Type == JTokenType.Null || t.Type == JTokenType.Undefined) return null;
			if (t is JArray a)
			{
				JObject o = new JObject();
				for (int i = 0; i < a.Count; i++) { JToken c = Normalize(a[i]); if (c != null) o[i.ToString()] = c; }
				return o.Count == 0 ? null : o;
			}
			if (t is JObject obj)
			{
				// Raw JSON timestamps also take the local clock here, not a server's time.
				if (obj.Count == 1 && (string)obj[".sv"] == "timestamp") return new JValue(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
				JObject o = new JObject();
				foreach (JProperty p in obj.Properties()) { JToken c = Normalize(p.Value); if (c != null) o[p.Name] = c; }
				return o.Count == 0 ? null : o;
			}
			if (t.Type == JTokenType.Float) return Number((double)t);
			return t.DeepClone();
		}

		/// <summary>The SDK's form of a JSON value: long, double, bool, string or Dictionary&lt;string, object&gt;.</summary>
		public static object ToValue(JToken t)
		{
			if (t == null) return null;
			switch (t.Type)
			{
				case JTokenType.Object:
					// Objects keyed 0, 1, 2 and so on still come back as a dictionary here,
					// whereas the SDK gives a List<object> for such array-like data.
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)t).Properties().OrderBy(p => p.Name, KeyOrder.Instance)) d[p.Name] = ToValue(p.Value);
					return d;
				case JTokenType.Integer: return (long)t;
				case JTokenType.Float: return (double)t;
				case JTokenType.Boolean: return (bool)t;
				case JTokenType.String: return (string)t;
				default: return ((JValue)t).Value;
			}
		}

		/// <summary>Runs listener callbacks in order on one worker thread.</summary>
		sealed class Dispatcher
		{
			readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();

			public Dispatcher()
			{
				Thread t = new Thread(() =>
				{
					foreach (Action a in queue.GetConsumingEnumerable())
					{
						try { a(); }
						catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
					}
				});
				t.IsBackground = true;
				t.Name = "Firebase listeners";
				t.Start();
			}

			public void Post(Action a)
			{
				PendingWork.Begin();
				queue.Add(() => { try { a(); } finally { PendingWork.End(); } });
			}
		}
	}

	/// <summary>Firebase's key order: keys that read as 32-bit integers first, by number, then the rest as strings.</summary>
	internal sealed class KeyOrder : IComparer<string>
	{
		public static readonly KeyOrder Instance = new KeyOrder();

		public int Compare(string a, string b)
		{
			bool ai = int.TryParse(a, System.Globalization.NumberStyles.AllowLeadingSign, null, out int x) && x.ToString() == a;
			bool bi = int.TryParse(b, System.Globalization.NumberStyles.AllowLeadingSign, null, out int y) && y.ToString() == b;
			if (ai && bi) return x.CompareTo(y);
			if (ai) return -1;
			if (bi) return 1;
			return string.CompareOrdinal(a, b);
		}
	}

	public sealed class DataSnapshot
	{
		readonly JToken data;
		readonly List<string> order;

		internal DataSnapshot(DatabaseReference reference, JToken data, List<string> order)
		{
			Reference = reference;
			this.data = data;
			this.order = order;
		}

		public DatabaseReference Reference { get; private set; }
		public string Key { get { return Reference.Key; } }
		public object Value { get { return Tree.ToValue(data); } }
		/// <summary>
		/// Always null here, whereas the SDK returns the priority stored with the node.
		/// </summary>
		public object Priority { get { return null; } }
		public bool Exists { get { return data != null; } }
		public bool HasChildren { get { return data is JObject o && o.Count > 0; } }
		public long ChildrenCount { get { return data is JObject o ? o.Count : 0; } }

		/// <summary>The children in key order, or in the query's order for a query's snapshot.</summary>
		public IEnumerable<DataSnapshot> Children
		{
			get
			{
				if (!(data is JObject o)) return Enumerable.Empty<DataSnapshot>();
				IEnumerable<string> keys = order ?? (IEnumerable<string>)o.Properties().Select(p => p.Name).OrderBy(k => k, KeyOrder.Instance);
				return keys.Select(k => new DataSnapshot(Reference.Child(k), o[k], null)).ToList();
			}
		}

		/// <summary>Never null: a missing child has a null Value.</summary>
		public DataSnapshot Child(string path)
		{
			JToken t = data;
			foreach (string p in Tree.Split(path)) t = t is JObject o && o.TryGetValue(p, out JToken c) ? c : null;
			return new DataSnapshot(Reference.Child(path), t, null);
		}

		public bool HasChild(string path) { return Child(path).Exists; }
		/// <summary>
		/// The flag is ignored. In the SDK's export format, priorities appear as ".priority"
		/// entries next to ".value".
		/// </summary>
		public object GetValue(bool useExportFormat) { return Value; }
		public string GetRawJsonValue() { return data == null ? null : data.ToString(Formatting.None); }
		public override string ToString() { return "DataSnapshot { key = " + Key + ", value = " + GetRawJsonValue() + " }"; }
	}

	public sealed class MutableData
	{
		internal sealed class Box { public JToken root; }
		internal readonly Box box;
		readonly string[] path;
		readonly string key;

		internal MutableData(Box box, string[] path, string key) { this.box = box; this.path = path; this.key = key; }

		public string Key { get { return key; } }

		JToken Node
		{
			get
			{
				JToken t = box.root;
				foreach (string p in path) t = t is JObject o && o.TryGetValue(p, out JToken c) ? c : null;
				return t;
			}
		}

		/// <summary>Reads as the SDK does; setting writes into the transaction's copy (null removes).</summary>
		public object Value
		{
			get { return Tree.ToValue(Node); }
			set
			{
				JToken v = Tree.ToToken(value);
				if (path.Length == 0) { box.root = v; return; }
				if (!(box.root is JObject node)) { if (v == null) return; box.root = node = new JObject(); }
				for (int i = 0; i < path.Length - 1; i++)
				{
					if (!(node[path[i]] is JObject next)) { if (v == null) return; next = new JObject(); node[path[i]] = next; }
					node = next;
				}
				if (v == null) node.Remove(path[path.Length - 1]); else node[path[path.Length - 1]] = v;
			}
		}

		public object Priority { get; set; }
		public long ChildrenCount { get { return Node is JObject o ? o.Count : 0; } }
		public bool HasChildren { get { return ChildrenCount > 0; } }
		public bool HasChild(string p) { return Child(p).Node != null; }

		/// <summary>Never null, as in the SDK.</summary>
		public MutableData Child(string p)
		{
			string[] sub = path.Concat(Tree.Split(p)).ToArray();
			return new MutableData(box, sub, sub.Length == 0 ? key : sub[sub.Length - 1]);
		}

		public IEnumerable<MutableData> Children
		{
			get
			{
				if (!(Node is JObject o)) return Enumerable.Empty<MutableData>();
				return o.Properties().Select(pr => pr.Name).OrderBy(k => k, KeyOrder.Instance).Select(k => Child(k)).ToList();
			}
		}
	}

	public sealed class TransactionResult
	{
		TransactionResult() { }
		internal bool IsSuccess { get; private set; }
		internal MutableData Data { get; private set; }
		public static TransactionResult Success(MutableData resultData) { return new TransactionResult { IsSuccess = true, Data = resultData }; }
		public static TransactionResult Abort() { return new TransactionResult(); }
	}

	public class Query
	{
		internal readonly FirebaseDatabase db;
		internal readonly string[] path;
		enum Order { Key, Child, Value }
		Order order = Order.Key;
		string childPath;
		JToken start, end;
		string startKey, endKey;
		int limitLast;

		internal Query(FirebaseDatabase db, string[] path) { this.db = db; this.path = path; }

		Query Copy()
		{
			Query q = new Query(db, path);
			q.order = order; q.childPath = childPath; q.start = start; q.end = end; q.startKey = startKey; q.endKey = endKey;
			q.limitLast = limitLast;
			return q;
		}

		internal bool Same(Query q) { return order == q.order && childPath == q.childPath && JToken.DeepEquals(start, q.start) && JToken.DeepEquals(end, q.end) && limitLast == q.limitLast; }

		public DatabaseReference Reference { get { return new DatabaseReference(db, path); } }

		public Query OrderByChild(string path) { Query q = Copy(); q.order = Order.Child; q.childPath = path; return q; }
		public Query OrderByKey() { Query q = Copy(); q.order = Order.Key; return q; }
		public Query OrderByValue() { Query q = Copy(); q.order = Order.Value; return q; }

		public Query StartAt(string value) { return Start(new JValue(value), null); }
		public Query StartAt(double value) { return Start(new JValue(value), null); }
		public Query StartAt(bool value) { return Start(new JValue(value), null); }
		public Query StartAt(string value, string key) { return Start(new JValue(value), key); }
		public Query StartAt(double value, string key) { return Start(new JValue(value), key); }
		public Query EndAt(string value) { return End(new JValue(value), null); }
		public Query EndAt(double value) { return End(new JValue(value), null); }
		public Query EndAt(bool value) { return End(new JValue(value), null); }
		public Query EndAt(string value, string key) { return End(new JValue(value), key); }
		public Query EndAt(double value, string key) { return End(new JValue(value), key); }
		public Query EqualTo(string value) { return Start(new JValue(value), null).End(new JValue(value), null); }
		public Query EqualTo(double value) { return Start(new JValue(value), null).End(new JValue(value), null); }
		public Query EqualTo(bool value) { return Start(new JValue(value), null).End(new JValue(value), null); }
		public Query EqualTo(string value, string key) { return Start(new JValue(value), key).End(new JValue(value), key); }
		public Query LimitToLast(int limit) { Query q = Copy(); q.limitLast = limit; return q; }

		Query Start(JToken v, string key) { Query q = Copy(); q.start = v; q.startKey = key; return q; }
		Query End(JToken v, string key) { Query q = Copy(); q.end = v; q.endKey = key; return q; }

		bool Filtered { get { return order != Order.Key || start != null || end != null || limitLast > 0; } }

		internal DataSnapshot Snapshot()
		{
			JToken data = db.tree.Read(path);
			DatabaseReference reference = Reference;
			if (!Filtered || !(data is JObject o)) return new DataSnapshot(reference, Filtered && !(data is JObject) ? null : data, null);
			List<KeyValuePair<string, JToken>> items = o.Properties().Select(p => new KeyValuePair<string, JToken>(p.Name, OrderValue(p.Name, p.Value))).ToList();
			items.Sort((a, b) => { int c = Compare(a.Value, b.Value); return c != 0 ? c : KeyOrder.Instance.Compare(a.Key, b.Key); });
			items = items.Where(i => (start == null || Compare(i, start, startKey) >= 0) && (end == null || Compare(i, end, endKey) <= 0)).ToList();
			if (limitLast > 0) items = items.Skip(Math.Max(0, items.Count - limitLast)).ToList();
			JObject result = new JObject();
			foreach (KeyValuePair<string, JToken> i in items) result[i.Key] = o[i.Key];
			return new DataSnapshot(reference, result.Count == 0 ? null : result, items.Select(i => i.Key).ToList());
		}

		JToken OrderValue(string key, JToken value)
		{
			switch (order)
			{
				case Order.Key: return new JValue(key);
				case Order.Value: return value;
				default:
					JToken t = value;
					foreach (string p in Tree.Split(childPath)) t = t is JObject c && c.TryGetValue(p, out JToken n) ? n : null;
					return t;
			}
		}

		int Compare(KeyValuePair<string, JToken> item, JToken bound, string boundKey)
		{
			int c = order == Order.Key ? KeyOrder.Instance.Compare(item.Key, bound.ToString()) : Compare(item.Value, bound);
			if (c == 0 && boundKey != null && order != Order.Key) c = KeyOrder.Instance.Compare(item.Key, boundKey);
			return c;
		}

		static int Rank(JToken t)
		{
			if (t == null || t.Type == JTokenType.Null) return 0;
			if (t.Type == JTokenType.Boolean) return (bool)t ? 2 : 1;
			if (t.Type == JTokenType.Integer || t.Type == JTokenType.Float) return 3;
			if (t.Type == JTokenType.String) return 4;
			return 5;
		}

		/// <summary>Firebase's value order: null, false, true, numbers, strings, objects.</summary>
		static int Compare(JToken a, JToken b)
		{
			int ra = Rank(a), rb = Rank(b);
			if (ra != rb) return ra.CompareTo(rb);
			if (ra == 3) return ((double)a).CompareTo((double)b);
			if (ra == 4) return string.CompareOrdinal((string)a, (string)b);
			return 0;
		}

		public Task<DataSnapshot> GetValueAsync()
		{
			DataSnapshot snap;
			try { snap = Snapshot(); }
			catch (Exception ex) { return PendingWork.Run(new Func<DataSnapshot>(() => { throw ex; })); }
			return PendingWork.Run(() => snap);
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged
		{
			add { db.tree.AddListener(this, value); }
			remove { db.tree.RemoveListener(this, value); }
		}
	}

	public sealed class DatabaseReference : Query
	{
		static readonly PushIds pushIds = new PushIds();

		internal DatabaseReference(FirebaseDatabase db, string[] path) : base(db, path) { }

		public string Key { get { return path.Length == 0 ? null : path[path.Length - 1]; } }
		public DatabaseReference Parent { get { return path.Length == 0 ? null : new DatabaseReference(db, path.Take(path.Length - 1).ToArray()); } }
		public DatabaseReference Root { get { return new DatabaseReference(db, new string[0]); } }
		public FirebaseDatabase Database { get { return db; } }

		public DatabaseReference Child(string pathString) { return new DatabaseReference(db, path.Concat(Tree.Split(pathString)).ToArray()); }

		/// <summary>A child under a new key that sorts after every key pushed before it.</summary>
		public DatabaseReference Push() { return Child(pushIds.Next()); }

		static Task Run(Action write)
		{
			try { write(); }
			catch (Exception ex) { return PendingWork.Run(() => { throw ex; }); }
			return PendingWork.Run(() => { });
		}

		public Task SetValueAsync(object value) { return Run(() => db.tree.Write(path, Tree.ToToken(value))); }
		/// <summary>
		/// The priority is dropped, whereas the SDK stores it with the node.
		/// </summary>
		public Task SetValueAsync(object value, object priority) { return SetValueAsync(value); }
		public Task SetRawJsonValueAsync(string json) { return Run(() => db.tree.Write(path, Tree.Normalize(JToken.Parse(json)))); }
		/// <summary>
		/// As with SetValueAsync, the priority is dropped rather than stored.
		/// </summary>
		public Task SetRawJsonValueAsync(string json, object priority) { return SetRawJsonValueAsync(json); }
		public Task RemoveValueAsync() { return SetValueAsync(null); }

		/// <summary>Writes every path (relative to this reference) in one step; a null value removes.</summary>
		public Task UpdateChildrenAsync(IDictionary<string, object> update) { return Run(() => db.tree.Update(path, update)); }

		/// <summary>Aborting faults the task; a committed transaction gives the new snapshot.</summary>
		public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction)
		{
			return PendingWork.Run(() => db.tree.Transact(this, transaction));
		}

		/// <summary>
		/// fireLocalEvents is ignored. Listeners only ever see the committed value, once, which the
		/// SDK does only when this flag is false.
		/// </summary>
		public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction, bool fireLocalEvents) { return RunTransaction(transaction); }

		public override string ToString() { return "https://stand-in.firebaseio.example/" + string.Join("/", path); }

		/// <summary>Push keys: eight characters of the time in milliseconds, then twelve random ones
		/// (counted up within one millisecond), from an alphabet in ASCII order.</summary>
		sealed class PushIds
		{
			const string Chars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
			readonly System.Random random = new System.Random();
			readonly int[] tail = new int[12];
			long lastTime = -1;

			public string Next()
			{
				lock (this)
				{
					long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
					if (now <= lastTime)
					{
						now = lastTime;
						int i = 11;
						while (i >= 0 && tail[i] == 63) { tail[i] = 0; i--; }
						if (i >= 0) tail[i]++;
					}
					else
					{
						for (int i = 0; i < 12; i++) tail[i] = random.Next(64);
					}
					lastTime = now;
					char[] id = new char[20];
					long t = now;
					for (int i = 7; i >= 0; i--) { id[i] = Chars[(int)(t % 64)]; t /= 64; }
					for (int i = 0; i < 12; i++) id[8 + i] = Chars[tail[i]];
					return new string(id);
				}
			}
		}
	}
}
