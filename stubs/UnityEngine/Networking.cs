// Stand-in for the Unity engine's UnityEngine.Networking.UnityWebRequest: a GET handed on to a static
// HttpClient that completes in the background; a coroutine yielding SendWebRequest() waits for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class UnityWebRequestAsyncOperation : AsyncOperation {
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class DownloadHandler {
		public string text { get; internal set; }
	}

	public class UnityWebRequest : IDisposable {
		private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false });
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private volatile bool done;

		public string url { get; set; }
		public string method { get; set; } = "GET";
		/// <summary>Seconds; 0 means none.</summary>
		public int timeout { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return this.responseCode >= 400; } }
		public bool isDone { get { return this.done; } }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		public UnityWebRequest(string url) { this.url = url; }

		public static UnityWebRequest Get(string uri) {
			return new UnityWebRequest(uri);
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
			Task.Run(async () => {
				try {
					using (CancellationTokenSource cts = this.timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(this.timeout)) : new CancellationTokenSource())
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(this.method), this.url))
					using (HttpResponseMessage response = await client.SendAsync(message, cts.Token)) {
						foreach (var h in response.Headers.NonValidated.Concat(response.Content.Headers.NonValidated)) {
							this.headers[h.Key] = string.Join(", ", h.Value);
						}
						this.downloadHandler.text = await response.Content.ReadAsStringAsync(cts.Token);
						this.responseCode = (long)response.StatusCode;
						if (this.isHttpError) this.error = "HTTP/1.1 " + this.responseCode + " " + response.ReasonPhrase;
					}
				} catch (Exception e) {
					this.isNetworkError = true;
					this.error = e is OperationCanceledException ? "Request timeout" : e.Message;
				}
				this.done = true;
				op.isDone = true;
			});
			return op;
		}

		/// <summary>The header as the server sent it (names case-insensitive, content headers included), or null.</summary>
		public string GetResponseHeader(string name) {
			return this.headers.TryGetValue(name, out string v) ? v : null;
		}

		public void Dispose() { }
	}
}
