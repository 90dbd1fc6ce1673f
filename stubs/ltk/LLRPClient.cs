// Stand-in for the LLRP Toolkit's client and for the LLRP network reader it talks to.
// Written from llrpReader.cs's calls alone. The "reader" is any TCP server on port 5084 of the
// IPV4 address that sends one line per tag read: "EPC ANTENNA" (hex EPC, antenna number).
// ROSpecs are kept here: while an enabled ROSpec's AISpec names a line's antenna, that line is
// reported through OnRoAccessReportReceived, on this client's reading thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
	public delegate void delegateRoAccessReport(MSG_RO_ACCESS_REPORT msg);

	public enum ENUM_ConnectionAttemptStatusType { Success, Failed }

	public class LLRPNetworkException : Exception
	{
	}

	public class LLRPClient
	{
		public event delegateRoAccessReport OnRoAccessReportReceived;

		private TcpClient client;
		private volatile bool connected;
		private Dictionary<uint, PARAM_ROSpec> roSpecs = new Dictionary<uint, PARAM_ROSpec>();
		private PARAM_ROSpec lastAdded;

		public bool IsConnected { get { return connected; } }

		public void Open(string address, int timeout, out ENUM_ConnectionAttemptStatusType status)
		{
			Close();
			TcpClient tcp = new TcpClient();
			status = ENUM_ConnectionAttemptStatusType.Failed;
			try {
				if (!tcp.ConnectAsync(address, 5084).Wait(timeout)) {
					tcp.Close();
					return;
				}
			} catch (Exception) {
				tcp.Close();
				return;
			}
			client = tcp;
			connected = true;
			new Thread(() => readLines(tcp)) { IsBackground = true }.Start();
			status = ENUM_ConnectionAttemptStatusType.Success;
		}

		public void Close()
		{
			if (client != null) {
				client.Close();
				client = null;
			}
			connected = false;
		}

		private void readLines(TcpClient tcp)
		{
			try {
				StreamReader lines = new StreamReader(tcp.GetStream());
				string line;
				while ((line = lines.ReadLine()) != null) {
					report(line);
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
			if (client == tcp) {
				connected = false;
			}
		}

		private void report(string line)
		{
			string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			ushort antenna;
			if (parts.Length != 2 || !ushort.TryParse(parts[1], out antenna)) {
				return;
			}
			lock (roSpecs) {
				if (!roSpecs.Values.Any(s => s.CurrentState == ENUM_ROSpecState.Active
						&& s.SpecParameter.OfType<PARAM_AISpec>().Any(ai => ai.AntennaIDs.Contains(antenna)))) {
					return;
				}
			}
			PARAM_TagReportData data = new PARAM_TagReportData();
			data.AntennaID = new PARAM_AntennaID { AntennaID = antenna };
			LLRPBits epc = new LLRPBits(parts[0]);
			data.EPCParameter.Add(parts[0].Length == 24 ? (object)new PARAM_EPC_96 { EPC = epc } : new PARAM_EPCData { EPC = epc });

			delegateRoAccessReport handler = OnRoAccessReportReceived;
			if (handler != null) {
				handler(new MSG_RO_ACCESS_REPORT { TagReportData = new PARAM_TagReportData[] { data } });
			}
		}

		// Each call below answers at once; while the connection is closed it answers nothing,
		// as a reader that doesn't reply before the timeout.
		public MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE errorMessage, int timeout)
		{
			errorMessage = null;
			if (!connected) { return null; }
			lock (roSpecs) {
				if (msg.ROSpecID == 0) { roSpecs.Clear(); } else { roSpecs.Remove(msg.ROSpecID); }
			}
			return new MSG_DELETE_ROSPEC_RESPONSE();
		}

		public MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE errorMessage, int timeout)
		{
			errorMessage = null;
			if (!connected) { return null; }
			lock (roSpecs) {
				roSpecs[msg.ROSpec.ROSpecID] = msg.ROSpec;
				lastAdded = msg.ROSpec;
			}
			return new MSG_ADD_ROSPEC_RESPONSE();
		}

		/// <summary>
		/// In this stub, enabling marks the ROSpec Active at once. Under LLRP an enabled ROSpec is
		/// Inactive until its start trigger fires, and an Immediate trigger then starts it.
		/// </summary>
		public MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE errorMessage, int timeout)
		{
			errorMessage = null;
			if (!connected) { return null; }
			PARAM_ROSpec spec;
			lock (roSpecs) {
				if (roSpecs.TryGetValue(msg.ROSpecID, out spec)) {
					spec.CurrentState = ENUM_ROSpecState.Active;
					return new MSG_ENABLE_ROSPEC_RESPONSE();
				}
			}
			errorMessage = new MSG_ERROR_MESSAGE { statusCode = "M_FieldError", errorDescription = "No ROSpec " + msg.ROSpecID };
			return null;
		}

		/// <summary>
		/// This stub ignores the AntennaID and GPIPortNum it is asked for and always answers with
		/// four connected antennas. A real reader reports its own antennas and configuration, and
		/// limits the answer to the antenna asked for unless AntennaID is 0.
		/// </summary>
		public MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE errorMessage, int timeout)
		{
			errorMessage = null;
			if (!connected) { return null; }
			List<XElement> antennas = new List<XElement>();
			for (ushort id = 1; id <= 4; id++) {
				PARAM_AntennaConfiguration conf = null;
				lock (roSpecs) {
					if (lastAdded != null) {
						conf = lastAdded.SpecParameter.OfType<PARAM_AISpec>().SelectMany(ai => ai.InventoryParameterSpec)
							.SelectMany(ips => ips.AntennaConfiguration).FirstOrDefault(c => c.AntennaID == id);
					}
				}
				antennas.Add(new XElement("AntennaProperties", new XElement("AntennaConnected", "true"), new XElement("AntennaID", id)));
				antennas.Add(new XElement("AntennaConfiguration", new XElement("AntennaID", id),
					new XElement("RFReceiver", new XElement("ReceiverSensitivity", conf != null && conf.RFReceiver != null ? conf.RFReceiver.ReceiverSensitivity : 1)),
					new XElement("RFTransmitter", new XElement("TransmitPower", conf != null ? conf.RFTransmitter.TransmitPower : 10))));
			}
			return new MSG_GET_READER_CONFIG_RESPONSE { body = antennas.ToArray() };
		}

		/// <summary>
		/// A real reader answers with its own power and sensitivity tables, not fixed entries like
		/// these.
		/// </summary>
		public MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE errorMessage, int timeout)
		{
			errorMessage = null;
			if (!connected) { return null; }
			// A fixed table of ten entries of each: transmit power 10 to 30 dBm, and receive
			// sensitivity from the most sensitive (index 1) down.
			List<XElement> tables = new List<XElement>();
			for (int i = 1; i <= 10; i++) {
				tables.Add(new XElement("TransmitPowerLevelTableEntry", new XElement("Index", i), new XElement("TransmitPowerValue", 800 + i * 200)));
			}
			for (int i = 1; i <= 10; i++) {
				tables.Add(new XElement("ReceiveSensitivityTableEntry", new XElement("Index", i), new XElement("ReceiveSensitivityValue", (i - 1) * 10)));
			}
			return new MSG_GET_READER_CAPABILITIES_RESPONSE { body = tables.ToArray() };
		}
	}
}
