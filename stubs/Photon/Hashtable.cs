// Stand-in for ExitGames.Client.Photon.Hashtable (Photon's property table): a Dictionary whose indexer answers null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon {
	public class Hashtable : Dictionary<object, object> {
		public new object this[object key] {
			get {
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}

		internal void merge(Hashtable props) {
			foreach (object key in new List<object>(props.Keys)) this[key] = props[key];
		}
	}
}
