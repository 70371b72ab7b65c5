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
	}

	public class UnityWebRequest {
		private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false });
		private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly string url;

		/// <summary>Seconds; 0 means none.</summary>
		public int timeout { get; set; }
		public bool isNetworkError { get; private set; }

		private UnityWebRequest(string url) { this.url = url; }

		public static UnityWebRequest Get(string uri) {
			return new UnityWebRequest(uri);
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			Task.Run(async () => {
				try {
					using (CancellationTokenSource cts = this.timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(this.timeout)) : new CancellationTokenSource())
					using (HttpResponseMessage response = await client.GetAsync(this.url, cts.Token)) {
						foreach (var h in response.Headers.NonValidated.Concat(response.Content.Headers.NonValidated)) {
							this.headers[h.Key] = string.Join(", ", h.Value);
						}
					}
				} catch (Exception) {
					this.isNetworkError = true;
				}
				op.isDone = true;
			});
			return op;
		}

		/// <summary>The header as the server sent it (names case-insensitive, content headers included), or null.</summary>
		public string GetResponseHeader(string name) {
			return this.headers.TryGetValue(name, out string v) ? v : null;
		}
	}
}
