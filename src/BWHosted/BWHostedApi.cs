using System;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{

	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class User
	{
		[System.Runtime.InteropServices.Guid("681A35FD-9652-344C-8A10-C6D84CFEB141")]
		public enum LineStateEnum
		{
			Idle =0,
			Alerting =1,
			Dialing =2,
			Connected=3
		}
		[System.Runtime.InteropServices.Guid("20B650CC-BB8F-318B-A6FC-DA4DAC196F0B")]
		public enum LoginStateEnum
		{
			LoggedOut=0,
			SentRegisterAuth=1,
			SentRegisterRequest=2,
			SentAck=3,
			LoggedIn=4
		}

		#region Static and Private Variables
		private string m_ID;
		private string m_Password;
		private LoginStateEnum m_loginState = LoginStateEnum.LoggedOut;
		private LineStateEnum m_lineState;
		private string m_Uid;
		private string m_extension;
		private int m_hLine; 
		private bool m_monitor;
		//This value will keep a unique line number for each user that is created
		static int m_hLineCounter=1;
		private string m_LastError;
		#endregion
		
		/// <summary>
		/// Instantiates a new User Class
		/// </summary>
		public User()
		{
			m_hLineCounter++;
			m_loginState=LoginStateEnum.LoggedOut;
			m_hLine = m_hLineCounter; 		
		} 

		#region Properties

		/// <summary>
		/// Returns the users network userid
		/// </summary>
		public string ID
		{
			get { return m_ID;}
			set { m_ID = value;}
		}
		/// <summary>
		/// Stores the users Broadworks Hosted network password
		/// </summary>
		public string Password
		{
			get { return m_Password;}
			set {m_Password = value;}
		}

		public string Extension
		{
			get{return m_extension;}
			set{m_extension = value;}
		}
		/// <summary>
		/// Sets the monitor value for a user
		/// </summary>
		public bool Monitor
		{
			get{return m_monitor;}
			set{m_monitor = value;}
		}
		
		/// <summary>
		/// Returns the users uid received form the networkphone Systems
		/// </summary>
		public string userUid
		{
			get{return m_Uid;}
			set{m_Uid = value;}

		}
		/// <summary>
		/// Returns the hLine value for the User and .Net calls
		/// </summary>
		public int  hLine
		{ 
			get{return m_hLine;}
			set{m_hLine=value;}
		} 
		/// <summary>
		/// Returns the users login state
		/// </summary>
		public LoginStateEnum LoginState
		{
			get{return m_loginState;}
			set{m_loginState=value;}
		}
		/// <summary>
		/// Returns and sets the last error that occured for the user if any
		/// </summary>
		public string LastError
		{
			get{return m_LastError;}
			set{m_LastError=value;}
		}
		
		/// <summary>
		/// returns the line state of the user
		/// </summary>
		public LineStateEnum LineState
		{
			get{return m_lineState;}
			set{m_lineState = value;}
		}

		#endregion

	}

	/// <summary>
	/// This message class will parser through a received message from the Adapter and divid them into a collextion
	/// <see cref="MessageParser"/>
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	internal class MessageParser
	{
		private const string ClassName="MessageParser";
		/// Message array is used to hold the messages that were received form the widget
		/// 
		private System.Collections.ArrayList _messages = new System.Collections.ArrayList();

		/// <summary>
		/// used to construct a new MessageParser object.
		/// <returns>MessageParser object<see cref="MessageParser"/></returns>
		/// </summary>
		public MessageParser(string xmlString)
		{
			try
			{
				// remove double quotes from message string if they exist. 
				// This will keep the double quotes from getting escaped in the parent application.
				// This could break parsing if a " is in the XML string
				xmlString = xmlString.Replace('"','\'');

				string mess;
				int curIndex = 0;
				int nextIndex = 0;
				Logging.Trace(ClassName,ClassName,"Parsing message, size = " + xmlString.Length.ToString(),CtiTraceLevel.high);
				// Each message runs from one "<?xml" to the next, or to the end of the input. Text
				// before the first "<?xml" is dropped, and input without one yields no messages.
				while ( (curIndex = xmlString.IndexOf("<?xml",curIndex)) != -1 )
				{
					nextIndex=xmlString.IndexOf("<?xml",(curIndex+1));
					if (nextIndex == -1)
					{
						// nextIndex holds a length here, not a position. For "<?xml a<?xml b" the
						// first pass finds 7, takes Substring(0,7), then moves curIndex to 7.
						nextIndex=xmlString.Length - curIndex;
					}
					else
					{
						nextIndex = nextIndex - curIndex;
					}              
					mess = xmlString.Substring(curIndex,nextIndex);
					Logging.Trace(ClassName,ClassName,"adding Message" + mess,CtiTraceLevel.high);
					_messages.Add(mess);
					curIndex = nextIndex + curIndex;
				}
			}
			catch (Exception e)
			{
				// A failure keeps the messages collected so far.
				Logging.LogError("MessageParser Error",e);
			}
			
		}
		/// <summary>
		/// returns a collection of messages 
		/// </summary>
		public System.Collections.ArrayList Messages
		{
			get{return _messages;}
		}
		
		/// <summary>
		/// returns the count of Messages in the collection
		/// </summary>
		public int MessageCount
		{
			get{return this._messages.Count;}

		}
	}
	/// <summary>
	/// This class is used to parse, a received message from the widget
	/// </summary>
	public class BWMessage
	{				

		private const string ClassName="BWMessage";

		#region Private Variables
		// Stores open xml dom of the Message from the BroadWorks Hosted Server
		protected System.Xml.XmlDocument _xmlDoc;
		private MessageTypeEnum m_messageType;		 
		// this value will store the raw xml data when passed into the constructor
		protected string m_rawData;
		#endregion

		/// <summary>
		/// initializes a new <c>BWMessage</c> object from the BW
		/// </summary>
		/// <param name="xmlData"> A valid BW message</param>
		public BWMessage(string xmlData)
		{
			try
			{   
				Logging.Trace(ClassName,ClassName,"loading message to XMLDOM",CtiTraceLevel.high);
				this.m_rawData = xmlData;
				_xmlDoc = new System.Xml.XmlDocument();
				// If loading fails, the error is only logged. MessageType keeps the default value
				// of MessageTypeEnum, and every getter then returns empty text or throws from its
				// own conversion.
				_xmlDoc.LoadXml(xmlData);
				this.m_messageType = GetMessageType();
			}
			catch (Exception e)
			{
			   Logging.LogError("Error loading a received message: [" + xmlData + "]",e);
			}
		}

		/// <summary>
		/// used to parse the xml message type
		/// </summary>
		/// <returns></returns>
		private MessageTypeEnum GetMessageType()
		{
			try
			{
				// Reads the commandType attribute of the first command element anywhere in the
				// document. A missing element throws inside the try and yields Unrecognized.
				System.Xml.XmlNode n = this._xmlDoc.DocumentElement.SelectSingleNode("//command").Attributes.GetNamedItem("commandType");
				if( n != null && n.InnerText.Length != 0)
				{
					switch (n.InnerText)
					{
						case "responseAuthentication":
							return MessageTypeEnum.responseAuthentication;
						case "registerResponse":
							return MessageTypeEnum.registerResponse;
						case "sessionUpdate":
							return MessageTypeEnum.sessionUpdate;
						case "profileUpdate":
							return MessageTypeEnum.profileUpdate;
						case "callUpdate":
							return MessageTypeEnum.callUpdate;
						case "callControlInfo":
							return MessageTypeEnum.callControlInfo;
						// Unknown command types also fall through to Unrecognized.
						default:
							break;
					};
				}
			}
			catch (Exception e)
			{
				Logging.LogError("Error getting message type",e);
			}
			return MessageTypeEnum.Unrecognized;
		}

		/// <summary>
		/// Searches the xmlDoc created by the constructor, returns the string value of the element, or empty if not found
		/// </summary>
		/// <param name="ElementPath"> this should be the path and element to return</param>
		/// <example>GetElement("//element/ChildElement");</example>
		/// <returns>string value of Element or Empty</returns>
		private string GetElement(string ElementPath)
		{
			// Empty text is treated like a missing node. The result is never null.
			string retval=string.Empty;
			try
			{				
				Logging.Trace(ClassName,"GetElement","Getting " + ElementPath,CtiTraceLevel.high);
				System.Xml.XmlNode n = this._xmlDoc.DocumentElement.SelectSingleNode(ElementPath);
				if( n != null && n.InnerText.Length != 0)
				{
					retval = n.InnerText;
				}
			}
			catch(Exception e)
			{
				Logging.LogError(string.Format("Error Could not find element {0}",ElementPath),e);
			}
			Logging.Trace(ClassName,"GetElement",ElementPath + " = " + retval,CtiTraceLevel.high);
			return retval;
		}
		
		/// <summary>
		/// Searches the xmlDoc created in the constructor and returns value of the attibute
		/// </summary>
		/// <param name="ElementPath"></param>
		/// <param name="AttributeName"></param>
		private string GetElementOrAttribute(string ElementPath,string AttributeName)
		{
			string retval = string.Empty;
			System.Xml.XmlNode n;
			try
			{				

				Logging.Trace(ClassName,"GetElementOrAttribute","Getting "+ ElementPath + "[" + AttributeName + "]" ,CtiTraceLevel.high);
				// Tries an attribute first, then a child element of the same name. If ElementPath
				// itself is missing, the exception skips the child lookup and the result is empty.
				n = this._xmlDoc.DocumentElement.SelectSingleNode(ElementPath).Attributes.GetNamedItem(AttributeName);

				if( n != null && n.InnerText.Length != 0)
				{
					Logging.Trace(ClassName,"GetElementOrAttribute","found " + ElementPath + "[" + AttributeName + "] as attribute",CtiTraceLevel.high);
					retval = n.InnerText;
				}
				else
				{
					n = this._xmlDoc.DocumentElement.SelectSingleNode(ElementPath + "/" + AttributeName);
					if( n != null && n.InnerText.Length != 0)
					{
						Logging.Trace(ClassName,"GetElementOrAttribute","found " + ElementPath + "/" + AttributeName + " as Node",CtiTraceLevel.high);
						retval = n.InnerText;
					}

				}
			}
			catch(Exception e)
			{
				Logging.LogError(string.Format("Error Could not find element {0}",ElementPath + "/" + AttributeName),e);
			}
			Logging.Trace(ClassName,"GetElementOrAttribute",ElementPath + "["+ AttributeName+ "] = " + retval,CtiTraceLevel.high);
			return retval;

		}
		
		private string GetAttribute(string ElementPath,string AttributeName)
		{
			return GetAttribute(ElementPath, AttributeName, true);
		}
		/// <summary>
		/// LogError false suppresses the error log when the element is missing. The result is still
		/// empty text.
		/// </summary>
		private string GetAttribute(string ElementPath, string AttributeName, bool LogError)
		{
			string retval=string.Empty;
			try
			{				
				Logging.Trace(ClassName,"GetAttribute","Getting "+ ElementPath + "[" + AttributeName + "]" ,CtiTraceLevel.high);
				System.Xml.XmlNode n = this._xmlDoc.DocumentElement.SelectSingleNode(ElementPath).Attributes.GetNamedItem(AttributeName);
                
				if( n != null && n.InnerText.Length != 0)
				{
					retval = n.InnerText;
				}

			}
			catch(Exception e)
			{
				if(LogError)
					Logging.LogError(string.Format("Error Could not find element {0}",ElementPath + "/" + AttributeName),e);
			}

			Logging.Trace(ClassName,"GetAttribute",ElementPath + "["+ AttributeName+ "] = " + retval,CtiTraceLevel.high);
			return retval;
			
		}

			
		#region public properties

		/// <summary>
		/// Returns the <see cref="MessageTypeEnum"/> for the message. The type is determined when the message is parsed in the constructor.
		/// </summary>
		public MessageTypeEnum MessageType
		{
			get{return m_messageType;}
		}

		/// <summary>
		/// Returns the raw xml data passed in to the constructor
		/// </summary>
		public string RawData
		{
			get{ return m_rawData;}
		}

		/// <summary>
		/// Returns the userid of the received message.
		/// </summary>
		public string UserId
		{
			get{return GetElement("//user/id");}
		}

		/// <summary>
		/// Returns the Authentication nonce from the BW server
		/// </summary>
		public string nonce
		{
			get {return GetElement("//nonce");}
		}
		/// <summary>
		/// Returns the user uid value from the BW server
		/// </summary>
		public string userUid
		{
			get{return GetAttribute("//user","userUid");}
		}
		/// <summary>
		/// Returns the user extension from a call update
		/// </summary>
		public string Extension
		{
			get {return GetElement("//user/extension");}
		}
		/// <summary>
		/// Returns the remote number from a call update 
		/// </summary>
		public string RemoteNumber
		{
			get {return GetElement("//user/call/remoteNumber");}
		}
		
		/// <summary>
		/// Returns the remote name from a call update 
		/// </summary>
		public string RemoteName
		{
			get {return GetElement("//user/call/remoteName");}
		}
		/// <summary>
		/// returns the <see cref="CallStateEnum"/> state of the current call.
		/// </summary>
		public CallStateEnum State
		{
			get
			{ 
				// The text is parsed as a decimal integer and cast directly. The cast does not
				// check that the number is a defined CallStateEnum member.
				string temp= GetElement("//user/call/state");
				return (CallStateEnum)(System.Convert.ToInt32(temp));
			}
		}

		/// <summary>
		/// returns the <see cref="DisconnectModeEnum"/> value for the current call.
		/// </summary>
		public DisconnectModeEnum ReleaseCause
		{
			get
			{ 
				string temp= GetElement("//user/call/releaseCause");
				// A missing or empty releaseCause maps to 0.
				return (DisconnectModeEnum)(temp.Length == 0 ? 0 : System.Convert.ToInt32(temp));
			}
		}		
		
		/// <summary>
		/// returns the call id used by the BW server for the current call
		/// </summary>
		public string CallID
		{
			get {return GetAttribute("//user/call","callId");}
		}
		
		/// <summary>
		/// Returns the line appearance value used by the BW server for the call
		/// </summary>
		public int Appearance
		{
			get
			{
				string temp= GetElement("//user/call/appearance");
				// A missing appearance gives 0.
				return temp.Length == 0 ? 0 : System.Convert.ToInt32(temp);
			}
		}

		/// <summary>
		/// Returns the extTrackingId used by the BW server for the call
		 /// </summary>
		public string ExtTrackingId
		{
			get {return GetAttribute("//user/call","extTrackingId");}
		}

        /// <summary>
        /// Returns the failure cause if any from the BW server
        /// </summary>
        public string Failure
        {
            get
            {
                return GetAttribute("//user/failure", "failureCause", false);
            }
        }

		/// <summary>
		/// Returns the <see cref="PersonalityEnum"/> of the current call.  This can be used to distinguishb between incoming and outgoing calls
		/// </summary>
		public PersonalityEnum personality
		{
			get
			{ 
				string temp= GetElement("//user/call/personality");
				// Parsed and cast the same way as State, with no check for a defined member.
				return (PersonalityEnum)(System.Convert.ToInt32(temp));
			}

		}
		#endregion
	}
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class Call
	{
        public string CallId;
        public string extTrackingId;
		public bool outbound;
		public string dialedNumber;
		public CallStateEnum status;
		public int hCall;
        public int LineAppearance;
        //refrence to parent user object
        public User CallUser;
		
		public Call()
		{
		}
		
	}
}
