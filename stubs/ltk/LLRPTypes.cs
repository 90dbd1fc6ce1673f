// Stand-in for the LLRP Toolkit's message, parameter and data types: only those that
// llrpReader.cs names, with the fields it sets or reads. See LLRPClient.cs.
using System.Collections.Generic;
using System.Xml.Linq;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK
{
	// A reader's answer: ToString gives it as XML, the message's element name first, then its
	// LLRPStatus and body, as llrpReader parses it.
	public class Message
	{
		public string statusCode = "M_Success";
		public string errorDescription = "";
		public XElement[] body = new XElement[0];

		public override string ToString()
		{
			return new XElement(GetType().Name.Substring(4),
				new XElement("LLRPStatus", new XElement("StatusCode", statusCode), new XElement("ErrorDescription", errorDescription)),
				body).ToString();
		}
	}
}

namespace Org.LLRP.LTK.LLRPV1.DataType
{
	public class UInt16Array : List<ushort>
	{
	}

	public class LLRPBits
	{
		private string hex;

		public LLRPBits(string hex) { this.hex = hex.ToUpperInvariant(); }

		public string ToHexString() { return hex; }
	}
}

namespace Org.LLRP.LTK.LLRPV1
{
	/// <summary>
	/// Only two states here; LLRP's ROSpecState also has Inactive, between Disabled and Active.
	/// </summary>
	public enum ENUM_ROSpecState { Disabled, Active }
	public enum ENUM_ROSpecStartTriggerType { Immediate }
	public enum ENUM_ROSpecStopTriggerType { Null }
	public enum ENUM_AISpecStopTriggerType { Null }
	public enum ENUM_AirProtocols { EPCGlobalClass1Gen2 }
	public enum ENUM_ROReportTriggerType { Upon_N_Tags_Or_End_Of_ROSpec }

	public class MSG_ERROR_MESSAGE : Message { }
	public class MSG_DELETE_ROSPEC_RESPONSE : Message { }
	public class MSG_ADD_ROSPEC_RESPONSE : Message { }
	public class MSG_ENABLE_ROSPEC_RESPONSE : Message { }
	public class MSG_GET_READER_CONFIG_RESPONSE : Message { }
	public class MSG_GET_READER_CAPABILITIES_RESPONSE : Message { }

	public class MSG_DELETE_ROSPEC { public uint ROSpecID; }
	public class MSG_ENABLE_ROSPEC { public uint ROSpecID; }
	public class MSG_ADD_ROSPEC { public PARAM_ROSpec ROSpec; }
	public class MSG_GET_READER_CONFIG { public ushort AntennaID; public ushort GPIPortNum; }
	public class MSG_GET_READER_CAPABILITIES { }
	public class MSG_RO_ACCESS_REPORT { public PARAM_TagReportData[] TagReportData; }

	public class PARAM_ROSpec
	{
		public uint ROSpecID;
		public ENUM_ROSpecState CurrentState;
		public PARAM_ROBoundarySpec ROBoundarySpec;
		public UNION_SpecParameter SpecParameter;
		public PARAM_ROReportSpec ROReportSpec;
	}

	public class PARAM_ROBoundarySpec
	{
		public PARAM_ROSpecStartTrigger ROSpecStartTrigger;
		public PARAM_ROSpecStopTrigger ROSpecStopTrigger;
	}

	public class PARAM_ROSpecStartTrigger { public ENUM_ROSpecStartTriggerType ROSpecStartTriggerType; }
	public class PARAM_ROSpecStopTrigger { public ENUM_ROSpecStopTriggerType ROSpecStopTriggerType; }
	public class UNION_SpecParameter : List<object> { }

	public class PARAM_AISpec
	{
		public UInt16Array AntennaIDs;
		public PARAM_AISpecStopTrigger AISpecStopTrigger;
		public PARAM_InventoryParameterSpec[] InventoryParameterSpec;
	}

	public class PARAM_AISpecStopTrigger { public ENUM_AISpecStopTriggerType AISpecStopTriggerType; }

	public class PARAM_InventoryParameterSpec
	{
		public ushort InventoryParameterSpecID;
		public ENUM_AirProtocols ProtocolID;
		public PARAM_AntennaConfiguration[] AntennaConfiguration;
	}

	public class PARAM_AntennaConfiguration
	{
		public ushort AntennaID;
		public PARAM_RFReceiver RFReceiver;
		public PARAM_RFTransmitter RFTransmitter;
	}

	public class PARAM_RFReceiver { public ushort ReceiverSensitivity; }

	public class PARAM_RFTransmitter
	{
		public ushort HopTableID;
		public ushort ChannelIndex;
		public ushort TransmitPower;
	}

	public class PARAM_ROReportSpec
	{
		public ENUM_ROReportTriggerType ROReportTrigger;
		public ushort N;
		public PARAM_TagReportContentSelector TagReportContentSelector;
	}

	public class PARAM_TagReportContentSelector
	{
		public bool EnableAccessSpecID;
		public bool EnableAntennaID;
	}

	public class PARAM_TagReportData
	{
		public List<object> EPCParameter = new List<object>();
		public PARAM_AntennaID AntennaID;
	}

	public class PARAM_AntennaID { public ushort AntennaID; }
	public class PARAM_EPC_96 { public LLRPBits EPC; }
	public class PARAM_EPCData { public LLRPBits EPC; }
}
