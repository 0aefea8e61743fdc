// Stand-in for the CI.HttpClient library: a callback HTTP client handing on to System.Net.Http; callbacks run on a background thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CI.HttpClient
{
	/// <summary>Request headers, safe to change while earlier requests from the same client are still running.</summary>
	public sealed class HttpHeaders<TKey>
	{
		readonly Dictionary<TKey, string> values = new Dictionary<TKey, string>();
		public void Add(TKey name, string value) { lock (values) values[name] = value; }
		public bool Remove(TKey name) { lock (values) return values.Remove(name); }
		internal List<KeyValuePair<TKey, string>> Snapshot() { lock (values) return new List<KeyValuePair<TKey, string>>(values); }
	}

	public class StringContent
	{
		internal readonly string text;
		public StringContent(string content) { text = content; }
	}

	public class HttpResponseMessage<T>
	{
		public T Data { get; internal set; }
		public HttpStatusCode StatusCode { get; internal set; }
		public bool IsSuccessStatusCode { get { return (int)StatusCode >= 200 && (int)StatusCode <= 299; } }
	}

	public class HttpClient
	{
		static readonly System.Net.Http.HttpClient shared = new System.Net.Http.HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		public readonly HttpHeaders<HttpRequestHeader> Headers = new HttpHeaders<HttpRequestHeader>();
		public readonly HttpHeaders<string> CustomHeaders = new HttpHeaders<string>();
		/// <summary>Milliseconds; 0 or less waits forever.</summary>
		public int Timeout;

		public void GetString(Uri uri, Action<HttpResponseMessage<string>> responseCallback) { Send(System.Net.Http.HttpMethod.Get, uri, null, responseCallback); }
		public void Post(Uri uri, StringContent content, Action<HttpResponseMessage<string>> responseCallback) { Send(System.Net.Http.HttpMethod.Post, uri, content, responseCallback); }
		public void Put(Uri uri, StringContent content, Action<HttpResponseMessage<string>> responseCallback) { Send(System.Net.Http.HttpMethod.Put, uri, content, responseCallback); }
		public void Delete(Uri uri, Action<HttpResponseMessage<string>> responseCallback) { Send(System.Net.Http.HttpMethod.Delete, uri, null, responseCallback); }

		void Send(System.Net.Http.HttpMethod method, Uri uri, StringContent content, Action<HttpResponseMessage<string>> callback)
		{
			var request = new System.Net.Http.HttpRequestMessage(method, uri);
			if (content != null) request.Content = new System.Net.Http.StringContent(content.text ?? "", Encoding.UTF8, "application/json");
			foreach (var h in Headers.Snapshot()) AddHeader(request, Regex.Replace(h.Key.ToString(), "(?<=[a-z])([A-Z])", "-$1"), h.Value);
			foreach (var h in CustomHeaders.Snapshot()) AddHeader(request, h.Key, h.Value);
			int timeout = Timeout > 0 ? Timeout : -1;
			Task.Run(async () =>
			{
				var result = new HttpResponseMessage<string>();
				try
				{
					using (var cancel = new CancellationTokenSource(timeout))
					using (var response = await shared.SendAsync(request, cancel.Token))
					{
						string body = await response.Content.ReadAsStringAsync(cancel.Token);
						result.StatusCode = response.StatusCode;
						result.Data = body;
					}
				}
				catch (Exception) { }
				finally { request.Dispose(); }
				try { callback?.Invoke(result); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			});
		}

		static void AddHeader(System.Net.Http.HttpRequestMessage request, string name, string value)
		{
			if (request.Headers.TryAddWithoutValidation(name, value) || request.Content == null) return;
			request.Content.Headers.Remove(name);
			request.Content.Headers.TryAddWithoutValidation(name, value);
		}
	}
}
