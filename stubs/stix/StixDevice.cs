// Stand-in for the Stix USB RFID reader and its driver library, with only what usbReader calls.
// The reader's field is the text file named by the environment variable STIX_FIELD, one EPC a
// line: the Stix counts as plugged in while that file exists.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stix
{
	public class StixDevice
	{
		private string field = Environment.GetEnvironmentVariable("STIX_FIELD") ?? "";
		private bool opened;
		private Timer stream;

		public bool IsConnected { get { return opened && File.Exists(field); } }

		public bool Connect()
		{
			opened = File.Exists(field);
			return opened;
		}

		public void Disconnect()
		{
			StopInventoryStream();
			opened = false;
		}

		/// <summary>The EPCs of the tags now in the field.</summary>
		public string[] Inventory()
		{
			if (!IsConnected) { throw new InvalidOperationException("The Stix is not connected."); }
			return File.ReadAllLines(field).Select(l => l.Trim()).Where(l => l != "").ToArray();
		}

		/// <summary>Writes newEpc over the tag holding oldEpc; false when no tag holds it or
		/// newEpc isn't hex in whole 16-bit words.</summary>
		public bool WriteEpc(string oldEpc, string newEpc)
		{
			string[] tags = Inventory();
			int i = Array.IndexOf(tags, oldEpc);
			if (i < 0 || !Regex.IsMatch(newEpc, "^([0-9A-Fa-f]{4})+$")) { return false; }
			tags[i] = newEpc;
			File.WriteAllLines(field, tags);
			return true;
		}

		/// <summary>Reports each tag in the field every 300 ms until stopped.</summary>
		public bool StartInventoryStream(Action<string> report)
		{
			if (!IsConnected || stream != null) { return false; }
			stream = new Timer(s => {
				try {
					foreach (string epc in Inventory()) { report(epc); }
				} catch (InvalidOperationException) {
					// unplugged, or the receiver of the report is gone: this round ends
				} catch (IOException) {
				}
			}, null, 0, 300);
			return true;
		}

		public void StopInventoryStream()
		{
			if (stream != null) {
				stream.Dispose();
				stream = null;
			}
		}

		public bool IsInventoryStreamRunning() { return stream != null; }
	}
}
