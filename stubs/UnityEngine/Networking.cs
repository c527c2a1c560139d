// Stand-in for UnityEngine.Networking (UnityWebRequest, DownloadHandler, DownloadHandlerTexture),
// WWW and Caching. There is no network here: file:// URLs and local paths are read, every other
// address fails with a network error.
using System;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
		public bool isDone { get; internal set; }
		internal virtual void Received(byte[] bytes) { data = bytes; isDone = true; }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D tex;
		public DownloadHandlerTexture() { }
		public DownloadHandlerTexture(bool readable) { }

		/// <summary>The downloaded PNG as a texture (null when the bytes are not an image).</summary>
		public Texture2D texture
		{
			get
			{
				if (tex == null && data != null)
				{
					Texture2D t = new Texture2D(2, 2);
					if (t.LoadImage(data)) tex = t;
				}
				return tex;
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public long responseCode { get; private set; }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }
		public int timeout { get; set; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }

		/// <summary>Reads the address on a worker thread; the operation is done when the read ends.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
			string address = url;
			Task.Run(() =>
			{
				byte[] bytes = null;
				string failure = null;
				try { bytes = WebFiles.Read(address); }
				catch (Exception ex) { failure = ex.Message; }
				if (downloadHandler == null) downloadHandler = new DownloadHandlerBuffer();
				if (failure == null)
				{
					downloadHandler.Received(bytes);
					responseCode = 200;
					result = Result.Success;
				}
				else
				{
					error = failure;
					result = Result.ConnectionError;
				}
				isDone = true;
				op.Complete();
			});
			return op;
		}

		public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }
		public void Abort() { }
		public void Dispose() { }
	}

	internal static class WebFiles
	{
		/// <summary>The bytes at a file:// URL or local path; any other address is a network error.</summary>
		public static byte[] Read(string address)
		{
			if (address != null && address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return File.ReadAllBytes(new Uri(address).LocalPath);
			}
			if (address != null && address.IndexOf("://", StringComparison.Ordinal) < 0 && File.Exists(address))
			{
				return File.ReadAllBytes(address);
			}
			if (address != null && address.IndexOf("://", StringComparison.Ordinal) < 0) throw new IOException("Cannot connect to destination host");
			throw new IOException("Cannot resolve destination host");
		}
	}
}

namespace UnityEngine
{
	/// <summary>The old download class: starts reading at once; yield it in a coroutine to wait.</summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Networking.UnityWebRequest request;

		public WWW(string url)
		{
			this.url = url;
			request = Networking.UnityWebRequest.Get(url);
			request.SendWebRequest();
		}

		public string url { get; private set; }
		public bool isDone { get { return request.isDone; } }
		public override bool keepWaiting { get { return !request.isDone; } }
		public string error { get { return request.error; } }
		public byte[] bytes { get { return request.downloadHandler.data ?? new byte[0]; } }
		public string text { get { return request.downloadHandler.text ?? string.Empty; } }

		/// <summary>The downloaded image; a red-question-mark-sized 8x8 texture when it is not one, as in Unity.</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				if (!t.LoadImage(bytes)) { t = new Texture2D(8, 8); }
				return t;
			}
		}


		/// <summary>Escapes as a URL form value: spaces become '+'.</summary>
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }

		public void Dispose() { }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
	}
}
