/*
 * Drives the library from the command line the way the desktop does. It stores the host and port
 * from the arguments, adds the given user, and prints the stored users, lines, setup rights and
 * domains. It then connects to the CTI server and sends one registerAuthentication request for
 * each configured user. Whatever arrives is printed until the given number of seconds has passed.
 * All transport handlers are attached before Connect, so no event is raised before something
 * listens for it.
 */
using System;
using System.Threading;
using PRIRORIO.DS.NetworkSolutions.CTI.BWHosted;

namespace PRIRORIO.DS.NetworkSolutions.CTI.Example
{
    /// <summary>
    /// Uses the library as the desktop does: settings, a user, setup rights, and the CTI server link.
    /// Usage: Example.exe host port userId password seconds
    /// </summary>
    class Program
    {
        /// <summary>
        /// The userUid of the latest message that carried one. Keep-alive replies send it, and it
        /// stays empty until such a message arrives.
        /// </summary>
        static string lastUserUid = string.Empty;

        static int Main(string[] args)
        {
            // Five arguments are needed and extra ones are ignored. Exit code 1 means bad usage
            // and 2 means a failed connection.
            if (args.Length < 5)
            {
                Console.WriteLine("Usage: Example.exe host port userId password seconds");
                return 1;
            }
            Logging.Trace("Example", "Main", "Starting", CtiTraceLevel.low);

            BWConfig config = new BWConfig();
            // Load reads the stored settings, writing defaults if there are none, before Host and
            // Port are replaced and saved.
            config.Load();
            config.Host = args[0];
            // A port that is not a number throws FormatException here, and nothing catches it.
            config.Port = Convert.ToInt32(args[1]);
            config.Save();
            try
            {
                // AddUser throws ApplicationException when the id is already stored, and the run
                // goes on with the stored user.
                config.AddUser(args[2], args[3]);
            }
            catch (ApplicationException)
            {
                Console.WriteLine("User " + args[2] + " already exists");
            }

            // Users is a Hashtable keyed by id, so the print order is not defined.
            foreach (User u in config.Users.Values)
            {
                Console.WriteLine("User {0}: password {1}, monitored {2}, line {3}", u.ID, u.Password, u.Monitor, u.hLine);
            }
            Console.WriteLine("Incoming lines: " + string.Join(", ", config.GetIncomingLines()));
            Console.WriteLine("Outgoing lines: " + string.Join(", ", config.GetOutgoingLines()));

            IGroupInterface rights = new GroupMembership();
            Console.WriteLine("Valid setup user: " + rights.IsValidSetupUser());
            Console.WriteLine("Domains: " + string.Join(", ", rights.GetDomains()));

            Transport transport = new Transport();
            transport.OnConnected += delegate(object ti) { Console.WriteLine("Connected"); };
            transport.OnDisconnected += delegate(object ti) { Console.WriteLine("Disconnected"); };
            transport.OnCommError += delegate(object message) { Console.WriteLine("Error: " + message); };
            transport.OnCommReconnect += delegate() { Console.WriteLine("Reconnected"); };
            // The reply carries the userUid seen last, or an empty one before any message has held
            // a userUid.
            transport.OnKeepAliveRequest += delegate() { transport.SendKeepAlive(lastUserUid); };
            transport.OnMessageReceived += PrintMessage;
            try
            {
                // A failed connect both raises OnCommError and throws, so two error lines may be
                // printed before exit code 2.
                transport.Connect(config.Host, config.Port);
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not connect: " + e.Message);
                return 2;
            }

            // GetUsers returns every stored user, so users added in earlier runs are registered
            // too.
            foreach (BroadsoftUser u in config.GetUsers())
            {
                BroadsoftDocument r = new BroadsoftDocument();
                r.command.commandType = "registerAuthentication";
                r.command.commandData.user.userType = "CallClient";
                r.command.commandData.user.id = u.UserId;
                transport.SendData(r);
            }

            // The main thread only waits here, while the handlers print what arrives.
            Thread.Sleep(Convert.ToInt32(args[4]) * 1000);
            transport.Close();
            transport.Dispose();
            return 0;
        }

        static void PrintMessage(object message)
        {
            // OnMessageReceived passes a BWMessage, so the cast holds for messages raised by
            // Transport.
            BWMessage m = (BWMessage)message;
            // Only a non-empty userUid replaces the stored one, so messages without one keep the
            // last value.
            if (m.userUid.Length > 0)
            {
                lastUserUid = m.userUid;
            }
            Console.WriteLine("{0}: user {1}, userUid {2}, nonce {3}, failure {4}",
                m.MessageType, m.UserId, m.userUid, m.nonce, m.Failure);
            // Call fields are printed only for call updates.
            if (m.MessageType == MessageTypeEnum.callUpdate)
            {
                Console.WriteLine("  call {0}, extension {1}, remote {2} <{3}>, state {4}, appearance {5}, personality {6}, release cause {7}",
                    m.CallID, m.Extension, m.RemoteName, m.RemoteNumber, m.State, m.Appearance, m.personality, m.ReleaseCause);
            }
        }
    }
}
