// Stand-in for Unity's UnityWebRequest (UnityEngine.UnityWebRequestModule): real HTTP through one shared HttpClient, awaited by a coroutine yielding SendWebRequest().
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class UnityWebRequest : IDisposable {
		class Reply {
			public long code;
			public string reason;
			public byte[] body;
			public string error;
		}

		static readonly HttpClient client = new HttpClient();

		string url;
		string method;
		byte[] body;
		string bodyType;
		Task<Reply> sending;
		CancellationTokenSource cancel;
		bool finished;
		long code;
		string reason;
		string networkError;
		DownloadHandler handler = new DownloadHandler();
		bool chunked = true;
		bool httpContinue = true;

		UnityWebRequest(string url, string method) {
			this.url = url.Contains("://") ? url : "http://" + url;
			this.method = method;
		}

		/// <summary>
		/// Internal in this stub, unlike Unity's public UnityWebRequest.Get.
		/// </summary>
		internal static UnityWebRequest Get(string uri) {
			return new UnityWebRequest(uri, "GET");
		}

		public static UnityWebRequest Post(string uri, WWWForm formData) {
			UnityWebRequest r = new UnityWebRequest(uri, "POST");
			r.body = formData.data;
			r.bodyType = formData.contentType;
			return r;
		}

		public bool chunkedTransfer {
			get { return chunked; }
			set { chunked = value; }
		}

		public bool useHttpContinue {
			get { return httpContinue; }
			set { httpContinue = value; }
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			if (sending != null || finished) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
			HttpRequestMessage msg;
			try {
				msg = new HttpRequestMessage(new HttpMethod(method), url);
			} catch (UriFormatException) {
				networkError = "Malformed URL";
				finished = true;
				return new UnityWebRequestAsyncOperation(this);
			}
			if (body != null) {
				msg.Content = new ByteArrayContent(body);
				msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(bodyType);
				msg.Headers.TransferEncodingChunked = chunked;
				msg.Headers.ExpectContinue = httpContinue && body.Length > 1024;
			}
			cancel = new CancellationTokenSource();
			Host.BeginIO();
			sending = send(msg, cancel.Token);
			return new UnityWebRequestAsyncOperation(this);
		}

		static async Task<Reply> send(HttpRequestMessage msg, CancellationToken token) {
			Reply r = new Reply();
			try {
				using (HttpResponseMessage resp = await client.SendAsync(msg, token)) {
					r.code = (long)resp.StatusCode;
					r.reason = resp.ReasonPhrase;
					r.body = await resp.Content.ReadAsByteArrayAsync(token);
				}
			} catch (OperationCanceledException) {
				r.error = token.IsCancellationRequested ? "Request aborted" : "Request timeout";
			} catch (HttpRequestException e) {
				SocketException se = e.InnerException as SocketException;
				r.error = se != null && se.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host";
			} catch (Exception e) {
				r.error = e.Message;
			} finally {
				msg.Dispose();
				Host.EndIO();
			}
			return r;
		}

		// Takes the reply in on the main thread once the request has finished.
		void poll() {
			if (finished || sending == null || !sending.IsCompleted) return;
			Reply r = sending.Result;
			code = r.code;
			reason = r.reason;
			networkError = r.error;
			handler.data = r.body;
			finished = true;
		}

		public bool isDone {
			get {
				poll();
				return finished;
			}
		}

		public bool isNetworkError {
			get {
				poll();
				return networkError != null;
			}
		}

		public bool isHttpError {
			get {
				poll();
				return networkError == null && code >= 400;
			}
		}

		public long responseCode {
			get {
				poll();
				return code;
			}
		}

		internal string reasonPhrase {
			get {
				poll();
				return reason;
			}
		}

		public string error {
			get {
				poll();
				if (networkError != null) return networkError;
				if (code >= 400) return "HTTP/1.1 " + code + " " + reason;
				return null;
			}
		}

		public DownloadHandler downloadHandler {
			get {
				poll();
				return handler;
			}
		}

		public void Dispose() {
			if (cancel != null && !finished) cancel.Cancel();
		}
	}

	public class UnityWebRequestAsyncOperation : CustomYieldInstruction {
		UnityWebRequest request;
		int sentFrame = Time.frames;

		internal UnityWebRequestAsyncOperation(UnityWebRequest request) {
			this.request = request;
		}

		// As in Unity, a coroutine waiting for the request never resumes in the frame that sent it.
		public override bool keepWaiting {
			get { return !request.isDone || Time.frames == sentFrame; }
		}
	}

	public class DownloadHandler {
		internal byte[] data;

		public string text {
			get { return data == null ? "" : Encoding.UTF8.GetString(data); }
		}
	}
}
