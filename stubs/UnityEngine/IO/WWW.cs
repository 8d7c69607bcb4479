// Stand-in for Unity's WWW (UnityEngine.UnityWebRequestWWWModule): a request sent at once through UnityWebRequest; a coroutine may yield it until it is done.
using System;
using UnityEngine.Networking;

namespace UnityEngine {
	public class WWW : CustomYieldInstruction, IDisposable {
		UnityWebRequest request;
		int sentFrame = Time.frames;

		public WWW(string url) {
			request = UnityWebRequest.Get(url);
			request.SendWebRequest();
		}

		public WWW(string url, WWWForm form) {
			request = UnityWebRequest.Post(url, form);
			request.chunkedTransfer = false;
			request.SendWebRequest();
		}

		public override bool keepWaiting {
			// Unlike Unity's WWW, which stops waiting once its request is done, this stub also
			// keeps a coroutine waiting through the frame it was sent in.
			get { return !request.isDone || Time.frames == sentFrame; }
		}

		public bool isDone {
			get { return request.isDone; }
		}

		public string error {
			get {
				if (!request.isDone) return null;
				if (request.isNetworkError) return request.error;
				if (request.responseCode >= 400) return request.responseCode + " " + request.reasonPhrase;
				return null;
			}
		}

		public string text {
			get {
				if (!request.isDone) return "";
				return request.downloadHandler.text;
			}
		}

		public void Dispose() {
			request.Dispose();
		}
	}
}
