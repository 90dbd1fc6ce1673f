/*
 * Wraps one LLRP connection to an RFID reader: it loads antenna and tag-cache settings from
 * kioskSettings, opens the connection, and fetches the reader's configuration and capabilities as
 * XML. Each successful connect reloads TxTable and RxTable from the capabilities, and Add_RoSpec
 * turns the per-antenna percentage settings into indexes in those tables, so the tables must be
 * loaded before reading starts. startReader replaces any ROSpec with one (ID 123) that inventories
 * Gen2 tags on the enabled antennas. Each tag report then flows through RoAccessReport into the
 * shared llrpTagCache. When autoReconnect is set, a timer polls the connection every 10 seconds
 * and reconnects.
 */
using System;
using System.Linq;
using System.Xml;
using System.Timers;
using System.Collections.Generic;

using Org.LLRP.LTK;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace PelvoRa{
	/// <summary>
	/// Callers and the timer callback read and write the public fields directly; there is no
	/// locking.
	/// </summary>
	public class llrpReader
	{
		/// <summary>
		/// Created once in the constructor and reused across every connect and disconnect.
		/// </summary>
		public LLRPClient reader;
		/// <summary>
		/// Shared with the caller; loadSettings sets its prefix and caching options, and
		/// RoAccessReport adds tags to it.
		/// </summary>
		public llrpTagCache tagCache;

		public string ipaddress;

		/// <summary>
		/// Created only by startReader when autoReconnect is set; each start disposes the previous
		/// one, and stopReader disables it without disposing it.
		/// </summary>
		private Timer checkConnTimer;

		/// <summary>
		/// Stays empty until a config or capabilities request succeeds; the lookup methods return
		/// their defaults while DocumentElement is null.
		/// </summary>
		public XmlDocument ReaderConfig = new XmlDocument();
		public XmlDocument ReaderCapabilities = new XmlDocument();
		/// <summary>
		/// Rebuilt on every successful capabilities request, in the order the entries appear in the
		/// XML.
		/// </summary>
		public List<TxEntry> TxTable = new List<TxEntry>();
		public List<RxEntry> RxTable = new List<RxEntry>();

		/// <summary>
		/// connOk is set true only by a successful connect, and cleared by disconnect and
		/// checkConnected; a failed connect leaves it unchanged.
		/// </summary>
		public string connResult = "";
		public bool connOk = false;
		public bool autoReconnect = false;
		public bool isScanning = false;

		public bool useAntenna1 = false;
		public bool useAntenna2 = false;
		public bool useAntenna3 = false;
		public bool useAntenna4 = false;
		/// <summary>
		/// These hold percentages (settings default "100"); Add_RoSpec converts them to table
		/// indexes through getTxTableIndexAt and getRxTableIndexAt.
		/// </summary>
		public int txAntenna1 = 1;
		public int txAntenna2 = 1;
		public int txAntenna3 = 1;
		public int txAntenna4 = 1;
		public int rxAntenna1 = 1;
		public int rxAntenna2 = 1;
		public int rxAntenna3 = 1;
		public int rxAntenna4 = 1;

		/// <summary>
		/// Filled by loadSettings; FLASH mode replaces java with JAVA_FLASH and reads flash timing
		/// with defaults 5 and 120.
		/// </summary>
		public string mode = "";
		public string java = "";
		public int flashFreq = 0;
		public int flashDur = 0;

		/// <summary>
		/// Does not connect; the client stays closed until connect or startReader.
		/// </summary>
		public llrpReader (string ipaddress, llrpTagCache tagCache) {
			this.ipaddress = ipaddress;
			this.tagCache = tagCache;

			reader = new LLRPClient();
		}

		/// <summary>
		/// Overwrites the address given to the constructor. Antenna flags are true only for exactly
		/// "YES". int.Parse throws on non-numeric values, leaving fields assigned before that point
		/// already changed.
		/// </summary>
		public void loadSettings(){
			Dictionary<string, string> llrp = kioskSettings.getLLRPReader();
			
			ipaddress = kioskSettings.getDS(llrp, "IPV4");

			useAntenna1 = kioskSettings.getDS(llrp, "ANT1_ON", "NO") == "YES";
			useAntenna2 = kioskSettings.getDS(llrp, "ANT2_ON", "NO") == "YES";
			useAntenna3 = kioskSettings.getDS(llrp, "ANT3_ON", "NO") == "YES";
			useAntenna4 = kioskSettings.getDS(llrp, "ANT4_ON", "NO") == "YES";

			txAntenna1 = int.Parse(kioskSettings.getDS(llrp, "ANT1_TX", "100"));
			txAntenna2 = int.Parse(kioskSettings.getDS(llrp, "ANT2_TX", "100"));
			txAntenna3 = int.Parse(kioskSettings.getDS(llrp, "ANT3_TX", "100"));
			txAntenna4 = int.Parse(kioskSettings.getDS(llrp, "ANT4_TX", "100"));

			rxAntenna1 = int.Parse(kioskSettings.getDS(llrp, "ANT1_RX", "100"));
			rxAntenna2 = int.Parse(kioskSettings.getDS(llrp, "ANT2_RX", "100"));
			rxAntenna3 = int.Parse(kioskSettings.getDS(llrp, "ANT3_RX", "100"));
			rxAntenna4 = int.Parse(kioskSettings.getDS(llrp, "ANT4_RX", "100"));

			tagCache.tagPrefix = kioskSettings.getDS(llrp, "TAG_PFX", "");
			tagCache.cacheTime = int.Parse(kioskSettings.getDS(llrp, "CACHE_TIME", "0"));
			tagCache.cacheAntenna = kioskSettings.getDS(llrp, "CACHE_ANT", "NO") == "YES";
			tagCache.cacheAbsolute = kioskSettings.getDS(llrp, "CACHE_ABS", "NO") == "YES";
			
			mode = kioskSettings.getDS(llrp, "MODE", "CONTINUOUS");
			java = kioskSettings.getDS(llrp, "JAVA");

			if (mode == "FLASH") {
				java = kioskSettings.getDS(llrp, "JAVA_FLASH");
				flashDur = int.Parse(kioskSettings.getDS(llrp, "FLASH_DUR", "5"));
				flashFreq = int.Parse(kioskSettings.getDS(llrp, "FLASH_FREQ", "120"));
			}
		}

		/// <summary>
		/// Timer callback, so it runs on a thread-pool thread. It only clears connOk, treating an
		/// exception from IsConnected as disconnected. A reconnect goes through connect(true) and
		/// startReader, which dispose this timer and create a fresh one.
		/// </summary>
		public void checkConnected(object sender, ElapsedEventArgs e) {
			try {
				if (!reader.IsConnected) {
					connOk = false;
					Console.WriteLine("Not Connected");
				}
			} catch (Exception) {
				connOk = false;
				Console.WriteLine("Couldnt tell if Connected");
			}

			if (autoReconnect && !connOk) {
				Console.WriteLine("TRying Reconnect");
				connect(true);
			}
		}

		#region Llrp connection and stuff

		/// <summary>
		/// Connect to the reader
		/// </summary>
		public void connect(bool startReading = false){
			// Opens with a 2000 ms timeout. Only LLRPNetworkException is caught; any other
			// exception reaches the caller.
			try{
				ENUM_ConnectionAttemptStatusType status;
				reader.Open(ipaddress, 2000, out status);
					
				if (status != ENUM_ConnectionAttemptStatusType.Success){
					connResult = "Error Connecting: "+status.ToString();
				}else{
					connResult = "Connection Succesful";
					connOk = true;
					
					// Refreshing both here keeps TxTable and RxTable in step with the reader
					// before startReader builds the ROSpec.
					Get_Reader_Config();
					Get_Reader_Capabilities();

					if (startReading) {
						System.Threading.Thread.Sleep(500);
						startReader();
					}
				}

			}catch (Org.LLRP.LTK.LLRPV1.LLRPNetworkException){
				connResult = "Error Connecting";
			}
		}
		
		/// <summary>
		/// Disconnects this reader.
		/// </summary>
		public void disconnect(){
			// Close is skipped when connOk is already false, for example after checkConnected has
			// marked the link as lost.
			if (connOk) {
				reader.Close();			
			}
			isScanning = false;
			connOk = false;
		}



		/// <summary>
		/// Starts this reader.
		/// </summary>
		public void startReader() {

			// With no antenna enabled, nothing happens: no connect, no ROSpec and no timer.
			if (useAntenna1 || useAntenna2 || useAntenna3 || useAntenna4) {
				if (!connOk) {
					connect();
				}

				if (connOk){				
					// Removing before adding leaves exactly one subscription even after repeated
					// starts; removing a handler that is not subscribed has no effect.
					reader.OnRoAccessReportReceived -= new delegateRoAccessReport(this.RoAccessReport);
					reader.OnRoAccessReportReceived += new delegateRoAccessReport(this.RoAccessReport);

					// Delete, add, enable must run in this order. Deleting first clears any
					// earlier spec with the same ID. The spec is added disabled, and its immediate
					// start trigger only fires once Enable_RoSpec runs.
					Delete_RoSpec();
					Add_RoSpec();
					Enable_RoSpec();
					// Set true whatever the add and enable responses were; those responses are
					// only logged.
					isScanning = true;

					if (autoReconnect) {
						if (checkConnTimer != null) { checkConnTimer.Dispose(); }
						checkConnTimer = new Timer();
						checkConnTimer.Elapsed += new ElapsedEventHandler(checkConnected);
						checkConnTimer.Interval = 10000;
						checkConnTimer.Enabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Stops this reader.
		/// </summary>
		public void stopReader(){
			// Deleting the ROSpec ends the inventory but keeps the connection open.
			if (reader.IsConnected){
				Delete_RoSpec();
				isScanning = false;
			}
			if (checkConnTimer != null) {
				checkConnTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Called by the LTK client for each report. Only the first EPC parameter of each tag is
		/// read. Any parameter that is not EPC_96 is cast to PARAM_EPCData, and another type would
		/// throw. AntennaID is filled because Add_RoSpec enables it in the report content selector.
		/// </summary>
		public void RoAccessReport(Org.LLRP.LTK.LLRPV1.MSG_RO_ACCESS_REPORT msg){
			if (msg != null){
				if (msg.TagReportData != null){
					for (int i = 0; i < msg.TagReportData.Length; i++){
						if (msg.TagReportData[i].EPCParameter.Count > 0) {
							string epc;

							if (msg.TagReportData[i].EPCParameter[0].GetType() == typeof(PARAM_EPC_96)) {
								epc = (((PARAM_EPC_96)msg.TagReportData[i].EPCParameter[0])).EPC.ToHexString();
							} else {

								epc = (((PARAM_EPCData)msg.TagReportData[i].EPCParameter[0])).EPC.ToHexString();
							}
							
							string antennaId = msg.TagReportData[i].AntennaID.AntennaID.ToString();

							tagCache.addToCache(new llrpTag(epc, antennaId));
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes the RoSpec.
		/// </summary>
		public void Delete_RoSpec(){
			MSG_DELETE_ROSPEC delete_ROSpec = new MSG_DELETE_ROSPEC();
			delete_ROSpec.ROSpecID = 0; // delete all ROSpec IDs

			MSG_ERROR_MESSAGE errorMessage;
			// Waits 2000 ms; when both the response and the error are null, nothing is logged.
			MSG_DELETE_ROSPEC_RESPONSE response = reader.DELETE_ROSPEC(delete_ROSpec, out errorMessage, 2000);

			if (response != null){
				kioskSettings.writeDebug("Delete ROSpec Success Response.", response.ToString());
			}else if (errorMessage != null){
				kioskSettings.writeDebug("Delete ROSpec Error Response.", errorMessage.ToString());
			}
		}

		/// <summary>
		/// Adds the RoSpec.
		/// </summary>
		public void Add_RoSpec(){
			// The count sizes the AntennaConfiguration array, which the antenna blocks below fill
			// in order 1 to 4.
			int enabledAntennas = 0;
			if (useAntenna1) { enabledAntennas++; }
			if (useAntenna2) { enabledAntennas++; }
			if (useAntenna3) { enabledAntennas++; }
			if (useAntenna4) { enabledAntennas++; }

			if (enabledAntennas > 0) {
				// Create message
				MSG_ADD_ROSPEC add_ROSpec = new MSG_ADD_ROSPEC();
				add_ROSpec.ROSpec = new PARAM_ROSpec();

				// The spec is added disabled; Enable_RoSpec must use the same ID 123 to start it.
				add_ROSpec.ROSpec.CurrentState = ENUM_ROSpecState.Disabled;
				add_ROSpec.ROSpec.ROSpecID = 123;

				//Boundaries
				add_ROSpec.ROSpec.ROBoundarySpec = new PARAM_ROBoundarySpec();

				//Start
				add_ROSpec.ROSpec.ROBoundarySpec.ROSpecStartTrigger = new PARAM_ROSpecStartTrigger();
				// Starts as soon as it is enabled. With Null stop triggers here and on the AISpec,
				// the inventory runs until the spec is deleted.
				add_ROSpec.ROSpec.ROBoundarySpec.ROSpecStartTrigger.ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Immediate;

				//Stop
				add_ROSpec.ROSpec.ROBoundarySpec.ROSpecStopTrigger = new PARAM_ROSpecStopTrigger();
				add_ROSpec.ROSpec.ROBoundarySpec.ROSpecStopTrigger.ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Null;

				//Spec
				add_ROSpec.ROSpec.SpecParameter = new UNION_SpecParameter();

				//AI Specs
				PARAM_AISpec AISpec = new PARAM_AISpec();
				AISpec.AntennaIDs = new UInt16Array();

				AISpec.AISpecStopTrigger = new PARAM_AISpecStopTrigger();
				AISpec.AISpecStopTrigger.AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Null;

				AISpec.InventoryParameterSpec = new PARAM_InventoryParameterSpec[1];
				AISpec.InventoryParameterSpec[0] = new PARAM_InventoryParameterSpec();
				AISpec.InventoryParameterSpec[0].InventoryParameterSpecID = 1234;
				// A single Gen2 inventory spec covers all enabled antennas.
				AISpec.InventoryParameterSpec[0].ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;
				AISpec.InventoryParameterSpec[0].AntennaConfiguration = new PARAM_AntennaConfiguration[enabledAntennas];

				// i is the next free slot. For example, with antennas 2 and 4 enabled the array
				// has 2 slots: antenna 2 goes in slot 0 and antenna 4 in slot 1.
				int i = 0;
				if (useAntenna1) {
					AISpec.AntennaIDs.Add(1);
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i] = new PARAM_AntennaConfiguration();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].AntennaID = 1;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter = new PARAM_RFTransmitter();
					// The percentage becomes the reader's transmit power table Index. HopTableID
					// and ChannelIndex are fixed at 1.
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.TransmitPower = (UInt16)getTxTableIndexAt(txAntenna1.ToString());
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.HopTableID = 1;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.ChannelIndex = 1;

					// The receiver block is left out only when the current config reports a
					// sensitivity of "0". If ReaderConfig lacks the element, the default ""
					// differs from "0", so the block is included.
					if (getAntennaConfigParameter("1", "ReceiverSensitivity") != "0"){
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver = new PARAM_RFReceiver();
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver.ReceiverSensitivity = (UInt16)getRxTableIndexAt(rxAntenna1.ToString());
					}

					i++;
				}

				if (useAntenna2) {
					AISpec.AntennaIDs.Add(2);
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i] = new PARAM_AntennaConfiguration();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].AntennaID = 2;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter = new PARAM_RFTransmitter();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.TransmitPower = (UInt16)getTxTableIndexAt(txAntenna2.ToString());
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.HopTableID = 1;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.ChannelIndex = 1;

					if (getAntennaConfigParameter("2", "ReceiverSensitivity") != "0"){
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver = new PARAM_RFReceiver();
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver.ReceiverSensitivity = (UInt16)getRxTableIndexAt(rxAntenna2.ToString());
					}

					i++;
				}

				if (useAntenna3) {
					AISpec.AntennaIDs.Add(3);
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i] = new PARAM_AntennaConfiguration();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].AntennaID = 3;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter = new PARAM_RFTransmitter();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.TransmitPower = (UInt16)getTxTableIndexAt(txAntenna3.ToString());
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.HopTableID = 1;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.ChannelIndex = 1;

					if (getAntennaConfigParameter("3", "ReceiverSensitivity") != "0"){
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver = new PARAM_RFReceiver();
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver.ReceiverSensitivity = (UInt16)getRxTableIndexAt(rxAntenna3.ToString());
					}

					i++;
				}

				if (useAntenna4) {
					AISpec.AntennaIDs.Add(4);
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i] = new PARAM_AntennaConfiguration();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].AntennaID = 4;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter = new PARAM_RFTransmitter();
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.TransmitPower = (UInt16)getTxTableIndexAt(txAntenna4.ToString());
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.HopTableID = 1;
					AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFTransmitter.ChannelIndex = 1;

					if (getAntennaConfigParameter("4", "ReceiverSensitivity") != "0"){
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver = new PARAM_RFReceiver();
						AISpec.InventoryParameterSpec[0].AntennaConfiguration[i].RFReceiver.ReceiverSensitivity = (UInt16)getRxTableIndexAt(rxAntenna4.ToString());
					}

					i++;
				}

				add_ROSpec.ROSpec.SpecParameter.Add(AISpec);

				add_ROSpec.ROSpec.ROReportSpec = new PARAM_ROReportSpec();
				// With N = 1, the reader sends a report after each tag.
				add_ROSpec.ROSpec.ROReportSpec.ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_ROSpec;
				add_ROSpec.ROSpec.ROReportSpec.N = 1;
				add_ROSpec.ROSpec.ROReportSpec.TagReportContentSelector = new PARAM_TagReportContentSelector();
				add_ROSpec.ROSpec.ROReportSpec.TagReportContentSelector.EnableAccessSpecID = true;
				add_ROSpec.ROSpec.ROReportSpec.TagReportContentSelector.EnableAntennaID = true;

				// send the message
				MSG_ERROR_MESSAGE errorMessage;
				MSG_ADD_ROSPEC_RESPONSE response = reader.ADD_ROSPEC(add_ROSpec, out errorMessage, 2000);

				if (response != null){
					kioskSettings.writeDebug("ROSpec Success Response.", response.ToString());
				}else if (errorMessage != null){
					kioskSettings.writeDebug("ROSpec Response Error.", errorMessage.ToString());
				}else{
					// Neither a response nor an error arrived within 2000 ms.
					kioskSettings.writeDebug("ROSpec Response Timeout Error.");
				}
			}
		}

		/// <summary>
		/// Enables the RoSpec.
		/// </summary>
		public void Enable_RoSpec(){
			MSG_ERROR_MESSAGE errorMessage;
			MSG_ENABLE_ROSPEC enable_ROSpec = new MSG_ENABLE_ROSPEC();
			enable_ROSpec.ROSpecID = 123;

			MSG_ENABLE_ROSPEC_RESPONSE response = reader.ENABLE_ROSPEC(enable_ROSpec, out errorMessage, 2000);

			if (response != null){
				kioskSettings.writeDebug("Enable ROSpec Success Response.", response.ToString());
			}else if (errorMessage != null){
				kioskSettings.writeDebug("Enable ROSpec Error Response.", errorMessage.ToString());
			}
		}

		#endregion

		public void Get_Reader_Config(){
			// If not already connected, it connects only for this request and then calls
			// disconnect, which also clears isScanning and connOk. That connect itself fetches
			// config and capabilities, so on this path they are requested an extra time.
			bool connectedAlready = reader.IsConnected;

			if (!connectedAlready) {
				connect(false);
			}

			MSG_GET_READER_CONFIG msg = new MSG_GET_READER_CONFIG();
			MSG_ERROR_MESSAGE errorMessage;

			// In LLRP, AntennaID 0 and GPIPortNum 0 request every antenna and every GPI port.
			msg.AntennaID = 0; 
			msg.GPIPortNum = 0;

			MSG_GET_READER_CONFIG_RESPONSE response = reader.GET_READER_CONFIG(msg, out errorMessage, 3000);

			if(response != null) {
				kioskSettings.writeDebug("Reader Config Response.", response.ToString());

				string resp = response.ToString();
				// Keeps the text from LLRPStatus onward and adds a bare root tag, dropping the
				// original root tag and its attributes so that plain XPath works. If the marker is
				// missing, IndexOf returns -1 and Substring throws.
				resp = resp.Substring(resp.IndexOf("<LLRPStatus>"));
				ReaderConfig.LoadXml("<GET_READER_CONFIG_RESPONSE>"+resp);

			}else if(errorMessage != null) {
				kioskSettings.writeDebug("Reader Config Error Response.", errorMessage.ToString());
			}else{
				kioskSettings.writeDebug("Reader Config Response Timeout.");
			}

			if (!connectedAlready) {
				disconnect();
			}
		}
		
		public void Get_Reader_Capabilities(){
			bool connectedAlready = reader.IsConnected;

			if (!connectedAlready) {
				connect(false);
			}

			MSG_GET_READER_CAPABILITIES msg = new MSG_GET_READER_CAPABILITIES();
			MSG_ERROR_MESSAGE errorMessage;

			MSG_GET_READER_CAPABILITIES_RESPONSE response = reader.GET_READER_CAPABILITIES(msg, out errorMessage, 3000);

			if(response != null) {
				kioskSettings.writeDebug("Reader Capabilities Response.", response.ToString());

				string resp = response.ToString();
				resp = resp.Substring(resp.IndexOf("<LLRPStatus>"));
				ReaderCapabilities.LoadXml("<GET_READER_CAPABILITIES_RESPONSE>"+resp);

				// The tables are rebuilt only on success; after an error or timeout the previous
				// tables remain.
				loadTxTable();
				loadRxTable();

			}else if(errorMessage != null) {
				kioskSettings.writeDebug("Reader Capabilities Error Response.", errorMessage.ToString());
			}else{
				kioskSettings.writeDebug("Reader Capabilities Response Timeout.");
			}

			if (!connectedAlready) {
				disconnect();
			}
		}

		/// <summary>
		/// Finds the first AntennaConfiguration whose AntennaID child equals antennaId, then the
		/// first descendant with the given name, and returns its text. Otherwise it returns dft.
		/// antennaId goes into the XPath unquoted, so it must be a number.
		/// </summary>
		public string getAntennaConfigParameter(string antennaId, string parameter, string dft = ""){
			string result = dft;
			if (ReaderConfig.DocumentElement != null){
				XmlElement AntennaConfiguration = (XmlElement)ReaderConfig.DocumentElement.SelectSingleNode("//AntennaConfiguration[AntennaID="+antennaId+"]");
				if (AntennaConfiguration != null){
					XmlElement Parameter = (XmlElement)AntennaConfiguration.SelectSingleNode(".//"+parameter);
					if (Parameter != null){
						result = Parameter.InnerText;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Unlike getAntennaConfigParameter, this matches only direct children of AntennaProperties
		/// and always returns "" when nothing is found.
		/// </summary>
		public string getAntennaPropertiesParameter(string antennaId, string parameter){
			string result = "";
			if (ReaderConfig.DocumentElement != null){
				XmlElement AntennaProperties = (XmlElement)ReaderConfig.DocumentElement.SelectSingleNode("//AntennaProperties[AntennaID="+antennaId+"]");
				if (AntennaProperties != null){
					XmlElement Parameter = (XmlElement)AntennaProperties.SelectSingleNode("./"+parameter);
					if (Parameter != null){
						result = Parameter.InnerText;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns the text of the first element with this name anywhere in the capabilities, or ""
		/// if there is none.
		/// </summary>
		public string getReaderCapability(string parameter){
			string result = "";
			if (ReaderCapabilities.DocumentElement != null){
				XmlElement Parameter = (XmlElement)ReaderCapabilities.DocumentElement.SelectSingleNode("//"+parameter);
				if (Parameter != null){
					result = Parameter.InnerText;
				}
			}
			return result;
		}

		/// <summary>
		/// Each entry needs Index and TransmitPowerValue children, and Index must be an integer, or
		/// this throws. Power values are kept as text.
		/// </summary>
		public void loadTxTable(){
			TxTable.Clear();

			if (ReaderCapabilities.DocumentElement != null) {
				XmlNodeList entries = ReaderCapabilities.DocumentElement.SelectNodes("//TransmitPowerLevelTableEntry");

				foreach (XmlNode entry in entries) {
					string ind = entry.SelectSingleNode("Index").InnerText;
					string val = entry.SelectSingleNode("TransmitPowerValue").InnerText;
					TxTable.Add(new TxEntry(int.Parse(ind), val));
				}
			}
		}

		public void loadRxTable(){
			RxTable.Clear();

			if (ReaderCapabilities.DocumentElement != null) {
				XmlNodeList entries = ReaderCapabilities.DocumentElement.SelectNodes("//ReceiveSensitivityTableEntry");

				foreach (XmlNode entry in entries) {
					string ind = entry.SelectSingleNode("Index").InnerText;
					string val = entry.SelectSingleNode("ReceiveSensitivityValue").InnerText;
					RxTable.Add(new RxEntry(int.Parse(ind), val));
				}
			}
		}

		/// <summary>
		/// Maps a percentage to a position in the table by rounding up. For example, with 40
		/// entries and pct 50, pos is 20, so TxTable[19].index is returned. pct 1 gives position 1,
		/// the first entry. Values of 100 or more return the last entry, 0 or less the first, and
		/// an empty table returns 0.
		/// </summary>
		public int getTxTableIndexAt(string pct) {
			if (TxTable.Count() > 0) {
				double grp = TxTable.Count() / 100d;
				double pos = grp * int.Parse(pct);
				int ind = (int)Math.Ceiling(pos) ;
				
				if (ind >= TxTable.Count()) {
					return TxTable.Last().index;
				} else if (ind <= 0) {
					return TxTable.First().index;
				} else {
					return TxTable[ind - 1].index;
				}
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Treats index as a table position. For example, with 40 entries, index 20 gives "50". The
		/// result rounds up and is capped at 100 but not floored, so index 0 gives "0". An empty
		/// table gives "100".
		/// </summary>
		public string getTxTablePctAt(int index) {
			if (TxTable.Count() > 0) {
				double grp = ((double)index / TxTable.Count()) * 100; 
				int pct = (int)Math.Ceiling(grp);
				if (pct > 100) {
					pct = 100;
				}

				return pct.ToString();
			} else {
				return "100";
			}
		}

		/// <summary>
		/// Reversed mapping with rounding down: a higher percentage picks an earlier entry. For
		/// example, with 40 entries and pct 25, ind is 10 and rind is 30, giving RxTable[29].index.
		/// pct 100 gives rind 0, the first entry; pct 0 gives the last.
		/// </summary>
		public int getRxTableIndexAt(string pct) {
			if (RxTable.Count() > 0) {
				double grp = RxTable.Count() / 100d;
				double pos = grp * int.Parse(pct);
				int ind = (int)Math.Floor(pos);
				int rind = RxTable.Count() - ind;

				if (rind >= RxTable.Count()) {
					return RxTable.Last().index;
				} else if (rind <= 0) {
					return RxTable.First().index;
				} else {
					return RxTable[rind - 1].index;
				}
			} else {
				return 0;
			}
		}

		/// <summary>
		/// Reverse of the position mapping. For example, with 40 entries, index 30 gives 75, and
		/// 100 - 75 = 25. The result is clamped to 1..100, and an empty table gives "100".
		/// </summary>
		public string getRxTablePctAt(int index) {
			if (RxTable.Count() > 0) {
				double grp = ((double)index / RxTable.Count()) * 100; 
				int pct = (int)Math.Ceiling(grp);
				int rpct = 100 - pct;
				
				if (rpct > 100) {
					rpct = 100;
				}
				if (rpct < 1) {
					rpct = 1;
				}

				return rpct.ToString();
			} else {
				return "100";
			}
		}


	}

	/// <summary>
	/// One row of the reader's transmit power table: the reader's Index and the power value as the
	/// text it reported.
	/// </summary>
	public class TxEntry{
		private int _index;
		private string _power;

		public int index{
			get { return _index; }
			set { _index = value; }
		}

		public string power {
			get { return _power; }
			set { _power = value; }
		}

		public TxEntry(int index, string power = ""){
			this.index = index;
			this.power = power;
		}
	}

	/// <summary>
	/// One row of the reader's receive sensitivity table, in the same layout as TxEntry.
	/// </summary>
	public class RxEntry{
		private int _index;
		private string _power;

		public int index{
			get { return _index; }
			set { _index = value; }
		}

		public string power {
			get { return _power; }
			set { _power = value; }
		}
		
		public RxEntry(int index, string power = ""){
			this.index = index;
			this.power = power;
		}
	}

}
