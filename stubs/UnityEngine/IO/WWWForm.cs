// Stand-in for Unity's WWWForm (UnityEngine.UnityWebRequestModule): fields sent as an application/x-www-form-urlencoded body.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine {
	public class WWWForm {
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public WWWForm() { }

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value == null ? "" : value));
		}

		public void AddField(string fieldName, int i) {
			AddField(fieldName, i.ToString());
		}

		/// <summary>
		/// Internal in this stub, whereas Unity exposes WWWForm.data publicly.
		/// </summary>
		internal byte[] data {
			get {
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields) {
					if (sb.Length > 0) sb.Append('&');
					sb.Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
				}
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		internal string contentType {
			get { return "application/x-www-form-urlencoded"; }
		}
	}
}
