using System;
using System.Collections;
using System.Xml.Serialization;

namespace PRIRORIO.DS.NetworkSolutions.CTI
{
	/// <summary>
	/// The settings that <see cref="BWConfig"/> keeps and writes to BWconfig.xml.
	/// </summary>
	public class TelephonyConfiguration
	{
		public bool AutoSearch;
		public bool EnablePop;
		public bool SearchApp;
		public bool ShowDial;
		public bool ShowDialConf;
		public bool ShowHisory;
		public bool InternalHistory;
		public bool ShowInternalCalls;
		public bool ShowPreamble;
		public bool TracingEnabled;
		public int FadeDelay;
		public int PopDelay;
		public int HistorySize;
		public int Port;
		public int DialTimeout;
		public int LoginTimeout;
		public int Keepalive;
		public int ConnectionCheckTimer;
		public int TraceFileLimit;
		public int TraceFileMaxSize;
		public int TraceLevel;
		public string Host;
		public string TraceDir;
		public string LongDistanceChar;
		public string PreambleChar;
		public string ExternalLineChar;
		// Empty until set, so that BWConfig asks the registry for it.
		public string DefaultAreaCode = "";
		[XmlArrayItem(typeof(BroadsoftUser))]
		public ArrayList Users = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList IncomingLines = new ArrayList();
		[XmlArrayItem(typeof(string))]
		public ArrayList OutgoingLines = new ArrayList();
	}

	/// <summary>
	/// A configured user; Password holds the text from <see cref="BWConfig.Encrypt"/>.
	/// </summary>
	public class BroadsoftUser
	{
		public string UserId;
		public string Password;
	}
}
