/*
 * Keeps the desktop CTI client's telephony settings in one static configuration object that every
 * BWConfig instance shares, and stores it as XML in the user's roaming application-data folder.
 * The constructor only sets up the paths and an empty object. Load must run to read the file; if
 * there is no file, it calls SetDefaults, which fills in fixed values and a registry area code and
 * then writes the file through Save. The pass-through properties change only the shared object in
 * memory, so nothing reaches disk until Save runs. User passwords are stored Rijndael-encrypted
 * and Base64-encoded, and changes to users or lines raise the static OnUpdatedUsers event.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;


namespace PRIRORIO.DS.NetworkSolutions.CTI
{
	
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	[System.Runtime.InteropServices.Guid("2DC6369E-1CC2-3073-8343-5000529F3E5C")]
	public class BWConfig : IBwConfig
	{
		#region Static Declarations
		/// <summary>
		/// The one configuration object for the whole process. Load replaces it, and every instance
		/// reads and writes it.
		/// </summary>
		static private TelephonyConfiguration m_bc = null;
		/// <summary>
		/// Built once and reused by Save and Load, so the XML layout always follows
		/// TelephonyConfiguration's public members.
		/// </summary>
		static private XmlSerializer m_xsl = new XmlSerializer(typeof(TelephonyConfiguration));
		#endregion
		#region Rijndael Key and IV
		/// <summary>
		/// A 16-byte key means 128-bit Rijndael. Encrypt and Decrypt both use this key and the IV
		/// below, so changing either makes passwords that are already saved impossible to decrypt.
		/// </summary>
		byte[] Key = {0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 
                         0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00 };
		/// <summary>
		/// 16 bytes, matching Rijndael's default 128-bit block size. CreateEncryptor and
		/// CreateDecryptor need the IV length to equal the block size.
		/// </summary>
		byte[] IV = {0X00, 0X00, 0X00, 0X00,
                        0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00, 0X00,
                        0X00, 0X00, 0X00, 0X00 };


		#endregion

		/// <summary>
		/// Starts at 1 and is pre-incremented for each user the Users getter builds, so the first
		/// user gets hLine 2. It is per instance and never reset, so reading Users again gives new
		/// numbers.
		/// </summary>
		int m_hLineCounter ;
        
        /// <summary>
        /// The full path of the XML file, built in the constructor from CnfgFileDir.
        /// </summary>
        private string CnfgFileName;
        private string CnfgFileDir;

		
		#region Config Enums
		/// <summary>
		/// After CnfgOk the values start at 3 and are set explicitly, so compare and cast by these
		/// numbers, not by position.
		/// </summary>
		[System.Runtime.InteropServices.Guid("E7DFBE53-1000-35D2-93F2-BACB9C91CAB6")]
		public enum ConfigRetval
		{         
			CnfgOk = 0, 
				cnfgKeyNotFound =3, 
				cnfgErrorCreatingKey=4,
				cnfgFailedToSetValue=5,
				cnfgNoLinesConfigured=6,
				cnfgNoMatchingLines=7,
				cnfgUnknown=8,
				cnfgTelephonyNotConfigured=9,
				cnfgNoAppConfigured=10
		}   
		#endregion
		
		#region Delegates
		/// <summary>
		/// A parameterless notification raised after users or line lists change.
		/// </summary>
		public delegate void UpdateUsersDelegate();
		private static UpdateUsersDelegate invokeIt;
		/// <summary>
		/// Custom add and remove store subscribers in a static delegate, so a handler attached
		/// through any instance is called for changes made through every instance.
		/// </summary>
		public static event UpdateUsersDelegate OnUpdatedUsers
		{
			add { invokeIt = (UpdateUsersDelegate)System.Delegate.Combine(invokeIt,value);}
			remove {invokeIt = (UpdateUsersDelegate)System.Delegate.Remove(invokeIt,value);}
		}
		#endregion
		public BWConfig()
		{
			 
			try
			{
				Logging.Trace("BWConfig", "BWConfig", "Start", CtiTraceLevel.high);
				this.m_hLineCounter = 1;
               

                // The roaming ApplicationData folder, so each Windows user has a separate
                // configuration file.
                this.CnfgFileDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\PRIRORIO";
                this.CnfgFileName = this.CnfgFileDir + @"\BWconfig.xml";

				// Only the first instance creates the shared object. Later instances keep whatever
				// an earlier Load or SetDefaults left.
				if(m_bc == null)
				{
					m_bc = new TelephonyConfiguration();
					
				}
			}
			catch(Exception e)
			{
                Logging.LogError("Telephony Error Initializing Config data",e);
				// Here, answering Yes rebuilds the defaults, saves them and reads them back.
				// Answering No rethrows the original exception to the caller.
				if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("Failed to load configuration data!\nWould you like to try and load the system defaults?","Configuration Error",System.Windows.Forms.MessageBoxButtons.YesNo)) 
				{
					this.SetDefaults();
					this.Load();
				}
				else 
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Overwrites every listed setting, including users' connection and trace values, and then
		/// persists the result. A failure in Save therefore comes out of this method as an
		/// ApplicationException.
		/// </summary>
		public void SetDefaults()
		{

			m_bc.AutoSearch = false;
			m_bc.EnablePop= true;
			m_bc.SearchApp=true;
			m_bc.ShowDial = true;
			m_bc.ShowDialConf = true;
			m_bc.ShowHisory = false;
			m_bc.InternalHistory=false;
			m_bc.ShowInternalCalls = false;
			m_bc.ShowPreamble = false;
			m_bc.FadeDelay = 3;
			m_bc.PopDelay = 3;
			m_bc.HistorySize = 50;
			m_bc.Host = "cti-gateway.hostedvoice.example";
			m_bc.Port = 2208;
			m_bc.DialTimeout =30;
			m_bc.LoginTimeout = 60;
			m_bc.Keepalive = 30000;
			m_bc.ConnectionCheckTimer = 15000;
			m_bc.TraceDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),"temp");    
			m_bc.TracingEnabled = true;
			m_bc.TraceFileLimit = 50;
			m_bc.TraceFileMaxSize = 500000;
			m_bc.TraceLevel = 0;
			m_bc.LongDistanceChar = "1";
			m_bc.PreambleChar = "*";
			m_bc.ExternalLineChar = "9";

			try
			{
				// Reads from the machine-wide key under HKEY_LOCAL_MACHINE. If the key is missing,
				// DefaultAreaCode keeps its previous value, and the property getter below tries
				// the registry again later.
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\PRIRORIO\Telephony\DesktopCTI");
			
				if(rk != null)
				{
					m_bc.DefaultAreaCode = (string)rk.GetValue("DefaultAreaCode",string.Empty);
					rk.Close();
				}
			}
			catch(Exception e)
			{
				Logging.LogError(@"BWConfig Could Not read Registry key Software\PRIRORIO\Telephony\DesktopCTI",e);	
			}
            // Writes the defaults to disk right away, so Load finds a file the next time.
            this.Save();
		}

		public void Save() 
		{
            
			try 
			{
                Logging.Trace("BWConfig", "Save", "Saving Config to: " + this.CnfgFileName, CtiTraceLevel.high);

                // The folder may not exist on first run. Without this step, CreateText would throw
                // DirectoryNotFoundException.
                if (!System.IO.Directory.Exists(CnfgFileDir))
                    System.IO.Directory.CreateDirectory(CnfgFileDir);
							
				
				// CreateText truncates any existing file, so the new XML replaces the old contents
				// completely.
				using (StreamWriter w = File.CreateText(this.CnfgFileName))
				{
					m_xsl.Serialize(w,m_bc);
				}
                Logging.Trace("BWConfig", "Save", "End", CtiTraceLevel.high);
			}


			catch(Exception e)
			{
				System.Text.StringBuilder b = new System.Text.StringBuilder("Failled to save configuration data");
              
				if(e != null)
				{
					b.Append("\n" + e.Source.ToString() + @" - " + e.Message.ToString() + "\n");
					b.Append( e.StackTrace );
				}
                Logging.LogError(b.ToString(), e);
				// Wraps every failure, including directory creation and serialization, so callers
				// only need to catch ApplicationException.
				throw new System.ApplicationException(@"Failed to save configuration data",e);
			}
		}
		
		public void Load() 
		{
            FileStream r = null;
			
			try 
			{
                // A missing file is not an error. SetDefaults fills the object and saves it, which
                // creates the file.
                if (File.Exists(this.CnfgFileName))
                {
                    r = File.OpenRead(this.CnfgFileName);
                    // Replaces the shared object for every instance. Setters called before Load
                    // are lost unless they were saved first.
                    m_bc = (TelephonyConfiguration)m_xsl.Deserialize(r);
                    r.Close();
                }
                else
                    this.SetDefaults();

			}			
			catch(Exception e)
			{
                System.Text.StringBuilder b = new System.Text.StringBuilder("Falied to load configuration file");

				if(e != null)
				{
					b.Append("\n" + e.Source.ToString() + @" - " + e.Message.ToString() + "\n");
					b.Append(e.StackTrace);
				}
				Logging.LogError(b.ToString(),e);
				throw new System.ApplicationException(@"Falied to load configuration file",e);
			}
			finally
			{
				// Also closes the stream when Deserialize throws. A second Close after the one
				// above has no effect.
				if(r!=null)
					r.Close();
			}
		}
		#region public properties
		public bool  AutoSearch 
		{
			get { return m_bc.AutoSearch;}
			set {m_bc.AutoSearch= value;}
		}
		public bool  EnablePop
		{
			get { return m_bc.EnablePop;}
			set  { m_bc.EnablePop = value;}
		}
		public bool  InternalHistory
		{
			get{return m_bc.InternalHistory;}
			set{ m_bc.InternalHistory=value;}
		}
		public int HistorySize 
		{
			get { return m_bc.HistorySize;}
			set {m_bc.HistorySize = value;}
		}
		public int PopDelay 
		{
			get { return m_bc.PopDelay;}
			set {m_bc.PopDelay = value;}
		}
		public int FadeDelay 
		{
			get { return m_bc.FadeDelay;}
			set  {m_bc.FadeDelay = value;}
		}
		public bool SearchApp 
		{
			get { return m_bc.SearchApp;}
			set {m_bc.SearchApp = value;}
		}
		public bool ShowDial
		{
			get  { return m_bc.ShowDial;}
			set { m_bc.ShowDial = value;}
		}  
		public bool  ShowDialConf
		{
			get  { return m_bc.ShowDialConf;}
			set  { m_bc.ShowDialConf = value;}
		}
		public bool  ShowHisory
		{
			get  { return m_bc.ShowHisory;}
			set  { m_bc.ShowHisory = value;}
		}  
		public bool  ShowInternalCalls
		{
			get  { return m_bc.ShowInternalCalls;}
			set  { m_bc.ShowInternalCalls = value;}
		}
		public bool  ShowPreamble
		{
			get  { return m_bc.ShowPreamble;}
			set  { m_bc.ShowPreamble = value;}
		}
		public string  PreambleChar
		{
			get  { return m_bc.PreambleChar;}
			set  { m_bc.PreambleChar = value;}
		}
		public string  LongDistanceChar
		{
			get  { return m_bc.LongDistanceChar;}
			set  { m_bc.LongDistanceChar = value;}
		}
		public string  ExternalLineChar
		{
			get  { return m_bc.ExternalLineChar;}
			set  { m_bc.ExternalLineChar = value;}
		}
		/// <summary>
		/// The getter fills the value lazily from the registry when the stored code is empty. It
		/// writes the value into the shared object but does not save it.
		/// </summary>
		public string DefaultAreaCode
		{
			get 
				
			{
				// If the registry key or value is missing, the code stays empty and the registry
				// is read again on every get.
				if(m_bc.DefaultAreaCode== "") 
				{
					try 
					{
						Microsoft.Win32.RegistryKey rk;
						rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PRIRORIO\Telephony\DesktopCTI");
			
						if(rk != null)
						{
							m_bc.DefaultAreaCode = (string)rk.GetValue("DefaultAreaCode",string.Empty);
							rk.Close();
						}
					}
					catch(Exception e) 
					{
						Logging.LogError(@"Could Not read Registry key Software\PRIRORIO\Telephony\DesktopCTI",e);
					}
				}
					
				return m_bc.DefaultAreaCode;
			}
			set
			{
				m_bc.DefaultAreaCode = value;
			}
		}
		public string TraceDir
		{
			get{ return m_bc.TraceDir;}
			set{m_bc.TraceDir= value;}

		}
		public bool TracingEnabled
		{
			get{ return m_bc.TracingEnabled;}
			set{m_bc.TracingEnabled = value;}
		}
		public int TraceLevel
		{
			get{ return m_bc.TraceLevel;}
			set{m_bc.TraceLevel = value;}
		}
		public int TraceFileLimit
		{
			get{ return m_bc.TraceFileLimit;}
			set {m_bc.TraceFileLimit=value;}
		}
		public int TraceFileMaxSize
		{
			get{ return m_bc.TraceFileMaxSize;}
			set{m_bc.TraceFileMaxSize = value;}
		}
		public int LoginTimeout
		{
			get{ return m_bc.LoginTimeout;}
			set{m_bc.LoginTimeout=value;}
		}
		public int DialTimeout
		{
			get{ return m_bc.DialTimeout;}
			set{m_bc.DialTimeout=value;}
		}
		public int Keepalive 
		{
			get{ return m_bc.Keepalive;}
			set{m_bc.Keepalive=value;}
		}
		public int ConnectionCheckTimer 
		{
			get{ return m_bc.ConnectionCheckTimer;}
			set{m_bc.ConnectionCheckTimer=value;}
		}
		public int Port
		{
			get{ return m_bc.Port; }
			set{ m_bc.Port = value;}

		}
		public string Host
		{
			get{ return m_bc.Host;}
			set{ m_bc.Host=value;}
		}

		#region Users


		/// <summary>
		/// Returns the stored entries, with Password still in its encrypted Base64 form.
		/// </summary>
		public BroadsoftUser[] GetUsers()
		{
			return (BroadsoftUser[])m_bc.Users.ToArray(typeof(BroadsoftUser));
		}

        /// <summary>
        /// Copies the list into a typed array, so changing the array does not change the
        /// configuration.
        /// </summary>
        public string[] GetIncomingLines()
        {
            return (string[])m_bc.IncomingLines.ToArray(typeof(string));
        }
        /// <summary>
        /// Replaces the whole list, so callers pass the complete set. A null array leaves the list
        /// empty and raises no event. Nothing is saved here, and errors are only logged.
        /// </summary>
        public void SetIncomingLines([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = System.Runtime.InteropServices.VarEnum.VT_BSTR)]
 ref string[] s)
        {

			try
			{
                m_bc.IncomingLines.Clear();
                if (s != null)
                {
                    m_bc.IncomingLines = new System.Collections.ArrayList(s);

                    if (invokeIt != null)
                        invokeIt();
                }
			}
			catch(Exception e)
			{
				Logging.LogError("Error Setting IncommingLines",e);
			}
        }

        public string[] GetOutgoingLines()
        {
            return (string[])m_bc.OutgoingLines.ToArray(typeof(string));
        }
        /// <summary>
        /// Works like SetIncomingLines but on the outgoing list: cleared first, replaced only for a
        /// non-null array, and not saved.
        /// </summary>
        public void SetOutgoingLines([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType = System.Runtime.InteropServices.VarEnum.VT_BSTR)]
 ref string[] s)
        {
			try
			{
                m_bc.OutgoingLines.Clear();
                if (s != null)
                {
                    m_bc.OutgoingLines = new System.Collections.ArrayList(s);

                    if (invokeIt != null)
                        invokeIt();
                }
			}
			catch(Exception e)
			{
				Logging.LogError("Error Setting OutgoingLines",e);
			}
		}
		/// <summary>
		/// No duplicate check, because ArrayList accepts repeats. The change stays in memory until
		/// Save runs.
		/// </summary>
		public void AddIncomingLine(string Name)
		{
			try
			{
				m_bc.IncomingLines.Add(Name);
			}
			catch(Exception e)
			{
				Logging.LogError("Error Setting IncomingLine " + Name, e);
			}																
		}
		/// <summary>
		/// Like AddIncomingLine, it allows duplicates and does not save.
		/// </summary>
		public void AddOutgoingLine(string Name)
		{
			try
			{
				m_bc.OutgoingLines.Add(Name);
			}
			catch(Exception e)
			{
				Logging.LogError("Error Setting OutgoingLine " + Name, e);
			}																
		}
		//This method is implemented to determine if the user is Monitored rather than monitoring itself
		//Since the xml gets serialized, we cannot know if the monitor is on or off for a user.  
		//Hence, we are basically doing the same thing here as setting a user to monitor
		public bool IsUserMonitored(string ID)
		{
			// A user counts as monitored exactly when their ID appears in IncomingLines, so this
			// is a linear scan using ordinal string equality.
			foreach (string s in m_bc.IncomingLines )
			{
				if (ID == s) 
				{
					return true;
				}
			}
			return false;
			
		}


		/// <summary>
		/// Each get builds new User objects with decrypted passwords and the LoggedOut state. A
		/// duplicate UserId in the stored list makes Hashtable.Add throw ArgumentException.
		/// </summary>
		public System.Collections.Hashtable Users
		{
			get {
				System.Collections.Hashtable hT = new System.Collections.Hashtable();
				Logging.Trace("BWConfig","Users - Get","Loading useres from " + this.CnfgFileName,CtiTraceLevel.medium);
				foreach (BroadsoftUser u in m_bc.Users)
				{
					PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User usr= new PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User();
					usr.ID = u.UserId;
					usr.Password = Decrypt(u.Password);
					usr.Monitor = this.IsUserMonitored(u.UserId);
					usr.LoginState = PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User.LoginStateEnum.LoggedOut;
					// Replaces the hLine that the User constructor took from its own static
					// counter with this instance's counter.
					usr.hLine = ++m_hLineCounter;
					Logging.Trace("BWConfig","Users - get","Loading user " + u.UserId + " Monitoring = " + usr.Monitor,CtiTraceLevel.medium);
					hT.Add(usr.ID,usr);
				}
				return hT;
			}
			// Rebuilds the stored list from the table's values, encrypting each password, and
			// ignores the keys. Line lists are left unchanged and nothing is saved.
			set 
			{
                if (m_bc.Users == null)
                    m_bc.Users = new System.Collections.ArrayList();
                 
                m_bc.Users.Clear();
                System.Collections.IDictionaryEnumerator e = value.GetEnumerator();
				e.Reset();
				PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User u =null;
				BroadsoftUser bu=null;
				while(e.MoveNext())
				{
					u=(PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User)e.Value;
					bu = new BroadsoftUser();
					bu.UserId=u.ID;
					bu.Password = this.Encrypt(u.Password);
					m_bc.Users.Add(bu);
				}
				if(invokeIt != null)
					invokeIt();
			}
		}
		/// <summary>
		/// Throws if the ID already exists. The new user is added to the incoming lines, becomes
		/// the outgoing line if none exists yet, and is saved before the event fires.
		/// </summary>
		public void AddUser(string ID,string Password)
		{
			Logging.Trace("BWConfig","AddUser","Adding " + ID);
			foreach(BroadsoftUser u in m_bc.Users)
			{
				if( u.UserId == ID )
					throw new System.ApplicationException("User " + ID + " Already Exists, Cannot Add");
			}

			BroadsoftUser bu = new BroadsoftUser();
			bu.UserId = ID;
			bu.Password=this.Encrypt(Password);
			m_bc.Users.Add(bu);
		
			
			//ensure that a newly created user gets monitored by default
			this.AddIncomingLine(bu.UserId);

			if(m_bc.OutgoingLines.Count == 0)
			{
				this.AddOutgoingLine(bu.UserId);
			}

			this.Save();

			if(invokeIt != null)
				invokeIt();
		}
		/// <summary>
		/// Does nothing when the ID is not found. Otherwise it re-encrypts the password, saves, and
		/// notifies subscribers.
		/// </summary>
		public void EditUser(string ID, string Password)
		{
			foreach(BroadsoftUser u in m_bc.Users)
			{
				if(u.UserId== ID)
				{
					u.Password =Encrypt(Password);
					this.Save();
					if(invokeIt != null)
						invokeIt();
					break;
				}
			}
		}
		/// <summary>
		/// Unlike the string overload, this one does not add the user to the incoming or outgoing
		/// lists.
		/// </summary>
		public void AddUser(PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User u)
		{
			foreach(BroadsoftUser us in m_bc.Users)
			{
				if( us.UserId == u.ID )
					throw new System.ApplicationException("User " + u.ID + " Already Exists, Cannot Add");
			}

			BroadsoftUser bu = new BroadsoftUser();
			bu.UserId = u.ID;
			bu.Password=this.Encrypt(u.Password);
			m_bc.Users.Add(bu);
			this.Save();
			if(invokeIt != null)
				invokeIt();
		}


		/// <summary>
		/// Removes only the first matching entry from each line list, then the user itself. The
		/// break after Users.Remove is needed because continuing a foreach over a modified
		/// ArrayList would throw.
		/// </summary>
		public void DeleteUser(string id) 
		{

			Logging.Trace("BWConfig","DeleteUser","Deleting user id = " + id,CtiTraceLevel.medium);

			foreach(BroadsoftUser u in m_bc.Users)
			{
				if(u.UserId== id )
				{
					Logging.Trace("BWConfig","DeleteUser","Checking for monitored lines",CtiTraceLevel.high);
					for( int x=0; x < m_bc.IncomingLines.Count; x++)
					{
						if((string)m_bc.IncomingLines[x] == id)
						{
							Logging.Trace("BWConfig","DeleteUser","Removing Monitored line for " + id,CtiTraceLevel.high);
							m_bc.IncomingLines.RemoveAt(x);
							break;
						}
					}
					Logging.Trace("BWConfig","DeleteUser","Checking for Dial lines",CtiTraceLevel.high);
					for(int x=0; x < m_bc.OutgoingLines.Count; x++ )
					{
						if( (string)m_bc.OutgoingLines[x] == id)
						{
							Logging.Trace("BWConfig","DeleteUser","Removing Dial line for " + id,CtiTraceLevel.high);
							m_bc.OutgoingLines.RemoveAt(x);
							break;
						}
					}
					m_bc.Users.Remove(u);
					Logging.Trace("BWConfig","DeleteUser","Saving config Data",CtiTraceLevel.high);
					this.Save();
					if(invokeIt != null)
						invokeIt();
					break;
				}
			}
		}
		/// <summary>
		/// Deletes by ID, so only the ID of the passed object matters.
		/// </summary>
		public void DeleteUser(PRIRORIO.DS.NetworkSolutions.CTI.BWHosted.User u)
		{
			DeleteUser(u.ID);
		}

		/// <summary>
		/// Encrypts a password using the RijndaelManaged class
		/// </summary>
		/// <param name="password">clear text password</param>
		/// <returns>Encrypted Base64Encoded Password</returns>
		public string Encrypt(string password) 
		{
			// Passwords are encoded as UTF-16 and encrypted with the default PKCS7 padding. For
			// example, "abc" is 6 bytes, padded to one 16-byte block, and becomes 24 Base64
			// characters.
			byte[] bytData;

			System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
			aes.Key= Key;
			aes.IV = IV;

			System.Security.Cryptography.ICryptoTransform cTransform;
			cTransform =  aes.CreateEncryptor(Key,IV);

			MemoryStream msEncrypt = new MemoryStream();
			CryptoStream csEncrypt = new CryptoStream(msEncrypt, cTransform, System.Security.Cryptography.CryptoStreamMode.Write);

			// First we must convert the string into bytes.
			byte[] pwBytes = System.Text.Encoding.Unicode.GetBytes(password);

			// Then we need to write the bytes to the stream for encryption
			csEncrypt.Write(pwBytes,0,pwBytes.Length);
			// Writes the final padded block. Without it, ToArray would be missing the last block.
			csEncrypt.FlushFinalBlock();

			// Encrypted bytes are now stored in the msEncrypt stream.
			bytData =  msEncrypt.ToArray();
			return Convert.ToBase64String(bytData,0,bytData.Length);
		}

		/// <summary>
		/// Takes as string encrypted using the encrypt function and return its unencrypted value
		/// <see cref="Encrypt"/>
		/// </summary>
		/// <param name="encryptedPassword"> the Encrypted Base 64 password </param>
		/// <returns>Plain Text Password</returns>
		public string Decrypt(string encryptedPassword) 
		{

			//convert the string back to bytes from base64 and decrypt
			byte[] bytDecode = Convert.FromBase64String(encryptedPassword);

			// The buffer is sized to the ciphertext length, which is never smaller than the
			// plaintext. For a 3-character password, 16 bytes are read, 6 are filled, and the
			// remaining 10 zero bytes are removed by the TrimEnd below.
			byte[] bytOriginal;

			System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();

			System.Security.Cryptography.ICryptoTransform cTransform;
			cTransform = aes.CreateDecryptor(Key,IV);


			MemoryStream msEncrypt = new MemoryStream(bytDecode);
			CryptoStream csDecrypt = new CryptoStream(msEncrypt, cTransform, CryptoStreamMode.Read);

			// A single Read is relied on to return the whole plaintext. The unused tail of the
			// buffer stays zero.
			bytOriginal=new byte[bytDecode.Length];
			csDecrypt.Read(bytOriginal,0,bytOriginal.Length);
			
			string ret = System.Text.Encoding.Unicode.GetString(bytOriginal);
			// Removes the trailing zero characters left over from the buffer. A password that
			// really ends in '\0' would lose those characters too.
			return ret.TrimEnd('\0');
		}


		#endregion
		#endregion
	}

}
