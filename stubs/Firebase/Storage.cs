// Stand-in for Firebase.Storage: bytes kept in memory by their gs:// address; a missing object
// fails as the service does. PutBytes and GetBytes are the stand-in's calls for the host and tests.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Storage
{
	public class StorageException : Exception
	{
		public StorageException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
		public int ErrorCode { get; private set; }
		public const int ErrorObjectNotFound = -13010;
	}

	public sealed class StorageMetadata
	{
		internal StorageMetadata(string path, long size) { Path = path; SizeBytes = size; }
		public string Path { get; private set; }
		public long SizeBytes { get; private set; }
	}

	public sealed class FirebaseStorage
	{
		static readonly FirebaseStorage instance = new FirebaseStorage();
		readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();

		public static FirebaseStorage DefaultInstance { get { return instance; } }
		/// <summary>
		/// The URL is ignored and the one shared instance is returned, whereas the SDK gives an
		/// instance for each storage bucket.
		/// </summary>
		public static FirebaseStorage GetInstance(string url) { return instance; }

		public StorageReference GetReferenceFromUrl(string url) { return new StorageReference(this, url); }
		public StorageReference RootReference { get { return new StorageReference(this, "gs://stand-in.example"); } }

		public void PutBytes(string url, byte[] bytes) { lock (objects) objects[url] = (byte[])bytes.Clone(); }
		public byte[] GetBytes(string url) { lock (objects) return objects.TryGetValue(url, out byte[] b) ? (byte[])b.Clone() : null; }
		public void Reset() { lock (objects) objects.Clear(); }
	}

	public sealed class StorageReference
	{
		readonly FirebaseStorage storage;

		internal StorageReference(FirebaseStorage storage, string url) { this.storage = storage; Url = url.TrimEnd('/'); }

		internal string Url { get; private set; }
		public string Name { get { int i = Url.LastIndexOf('/'); return Url.Substring(i + 1); } }
		public string Path { get { Uri u = new Uri(Url); return u.AbsolutePath; } }

		public StorageReference Child(string path) { return new StorageReference(storage, Url + "/" + path.Trim('/')); }

		public Task<StorageMetadata> PutBytesAsync(byte[] bytes) { return PutBytesAsync(bytes, null, null, CancellationToken.None); }

		/// <summary>
		/// The metadata, progress and cancellation token are ignored here, whereas the SDK applies
		/// the metadata, reports progress and can cancel the upload.
		/// </summary>
		public Task<StorageMetadata> PutBytesAsync(byte[] bytes, object metadata, IProgress<object> progress, CancellationToken token)
		{
			byte[] copy = (byte[])bytes.Clone();
			return PendingWork.Run(() => { storage.PutBytes(Url, copy); return new StorageMetadata(Path, copy.Length); });
		}

		/// <summary>The stored bytes; a missing object, or one over maxDownloadSizeBytes, fails.</summary>
		public Task<byte[]> GetBytesAsync(long maxDownloadSizeBytes)
		{
			return PendingWork.Run(() =>
			{
				byte[] b = storage.GetBytes(Url);
				if (b == null) throw new StorageException(StorageException.ErrorObjectNotFound, "Not Found.  Could not get object");
				if (b.Length > maxDownloadSizeBytes) throw new StorageException(-13000, "the maximum allowed buffer size was exceeded.");
				return b;
			});
		}
	}
}
