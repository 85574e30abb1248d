using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{
    /// <summary>
    /// A request document sent to the CTI server by <see cref="Transport.SendData(BroadsoftDocument)"/>.
    /// </summary>
    [ComVisible(false)]
    public class BroadsoftDocument
    {
        public SerializableCommand command = new SerializableCommand();
    }

    [ComVisible(false)]
    public class SerializableCommand
    {
        [XmlAttribute]
        public string commandType;
        public SerializableCommandData commandData = new SerializableCommandData();
    }

    [ComVisible(false)]
    public class SerializableCommandData
    {
        public SerializableUser user = new SerializableUser();
    }

    /// <summary>
    /// The user a request is for. Transport writes id as an attribute for acknowledgement and
    /// callAction, and as an element otherwise.
    /// </summary>
    [ComVisible(false)]
    public class SerializableUser
    {
        [XmlAttribute]
        public string userType;
        [XmlAttribute]
        public string userUid;
        public string id;
    }
}
