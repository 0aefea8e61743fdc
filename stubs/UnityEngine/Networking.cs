// Stand-in for the engine's UnityEngine.Networking web requests: sent through System.Net.Http on a background thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UploadHandler
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public sealed class UnityWebRequestAsyncOperation : AsyncOperation
	{
		volatile bool done;
		public override bool isDone { get { return done; } }
		internal void Finish() { done = true; }
	}

	public class UnityWebRequest : IDisposable
	{
		static readonly System.Net.Http.HttpClient shared = new System.Net.Http.HttpClient();
		readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		public string url { get; set; }
		public string method { get; set; }
		public UploadHandler uploadHandler { get; set; }
		/// <summary>The HTTP status; 0 until an answer arrives or when the request failed to connect.</summary>
		public long responseCode { get; private set; }

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

		/// <summary>Lets go of the body; nothing native is held here.</summary>
		public void Dispose() { uploadHandler = null; }

		public void SetRequestHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var operation = new UnityWebRequestAsyncOperation();
			var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), url);
			if (uploadHandler != null && uploadHandler.data != null)
			{
				request.Content = new System.Net.Http.ByteArrayContent(uploadHandler.data);
				if (uploadHandler.contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var h in headers)
			{
				if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
				request.Content.Headers.Remove(h.Key);
				request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			Task.Run(async () =>
			{
				try
				{
					using (var response = await shared.SendAsync(request))
					{
						// The body is read and dropped, and a failure leaves only responseCode 0;
						// unlike Unity's request, no download handler or error text is filled in.
						await response.Content.ReadAsByteArrayAsync();
						responseCode = (long)response.StatusCode;
					}
				}
				catch (Exception) { responseCode = 0; }
				finally { request.Dispose(); operation.Finish(); }
			});
			return operation;
		}
	}
}
