using System;
using System.Collections.Generic;

namespace PelvoRa{
	/// <summary>
	/// A tag read by the LLRP reader: a stixTag with the antenna that read it.
	/// </summary>
	public class llrpTag : stixTag {
		public string antennaId;

		public llrpTag(string epc, string antennaId) : base(epc) {
			this.antennaId = antennaId;
		}
	}

	/// <summary>
	/// Raises NewTagScanned for each tag that starts with tagPrefix and wasn't seen in the last
	/// cacheTime seconds, per EPC, or per EPC and antenna when cacheAntenna. With cacheAbsolute
	/// the time runs from the sighting raised; otherwise each sighting starts it again.
	/// </summary>
	public class llrpTagCache {
		public string tagPrefix = "";
		public int cacheTime = 0;
		public bool cacheAntenna = false;
		public bool cacheAbsolute = false;

		private Dictionary<string, DateTime> lastSeen = new Dictionary<string, DateTime>();

		public event EventHandler<stixTagScannedArgs> NewTagScanned;

		public void addToCache(llrpTag tag) {
			if (tagPrefix != "" && !tag.epc.StartsWith(tagPrefix)) {
				return;
			}
			string key = cacheAntenna ? tag.epc + " " + tag.antennaId : tag.epc;

			lock (lastSeen) {
				DateTime seen;
				if (lastSeen.TryGetValue(key, out seen) && (tag.Cached - seen).TotalSeconds < cacheTime) {
					if (!cacheAbsolute) {
						lastSeen[key] = tag.Cached;
					}
					return;
				}
				lastSeen[key] = tag.Cached;
			}
			NewTagScanned?.Invoke(this, new stixTagScannedArgs(tag));
		}
	}
}
