/*
 * Checks BWConfig against the real BWconfig.xml in the roaming application data folder and against
 * the registry. It covers the defaults written when the file is missing, a round trip through Save
 * and Load, a save from another AppDomain, the registry fallback for DefaultAreaCode, and the user
 * and line lists. The tests change the stored file and leave it changed. The constructor loads the
 * current file so each test starts from what is stored.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using PRIRORIO.DS.NetworkSolutions.CTI.BWHosted;
using Xunit;

namespace PRIRORIO.DS.NetworkSolutions.CTI.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This path must match where BWConfig stores its file, since the first test deletes it
        /// directly.
        /// </summary>
        static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRORIO", "BWconfig.xml");

        BWConfig config = new BWConfig();

        public SettingsTests()
        {
            config.Load();
        }

        [Fact]
        public void LoadWithNoFileWritesTheDefaults()
        {
            File.Delete(ConfigFile);
            // Port is set to 1 first, so reading 2208 afterwards shows that Load replaced the
            // value.
            config.Port = 1;
            config.Load();
            Assert.True(File.Exists(ConfigFile));
            Assert.Equal(2208, config.Port);
            // A fresh instance also sees the default 2208.
            Assert.Equal(2208, new BWConfig().Port);
        }

        [Fact]
        public void EveryKindOfSettingSurvivesSaveAndLoad()
        {
            config.Port = 2310;
            config.Host = "127.0.0.1";
            config.ShowPreamble = true;
            config.Save();
            // Each value is overwritten in memory before Load, so the asserted int, string and
            // bool can only come back from the file.
            config.Port = 1;
            config.Host = "x";
            config.ShowPreamble = false;
            config.Load();
            Assert.Equal(2310, config.Port);
            Assert.Equal("127.0.0.1", config.Host);
            Assert.True(config.ShowPreamble);
        }

        /// <summary>
        /// Static and self-contained because it runs in the other AppDomain, which sees none of
        /// this test's instance.
        /// </summary>
        static void SetPortInAFreshDomain()
        {
            BWConfig c = new BWConfig();
            c.Load();
            c.Port = 2311;
            c.Save();
        }

        [Fact]
        public void ASettingSavedInAFreshProcessIsKept()
        {
            // A known starting value that differs from the 2311 written in the other domain.
            config.Port = 2208;
            config.Save();
            AppDomain fresh = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            fresh.DoCallBack(SetPortInAFreshDomain);
            AppDomain.Unload(fresh);
            // 2311 can only come from the other domain's Save, so Load must read the file again.
            config.Load();
            Assert.Equal(2311, config.Port);
        }

        [Fact]
        public void AnEmptyDefaultAreaCodeComesFromTheRegistry()
        {
            // Writes under HKEY_LOCAL_MACHINE, so this test needs rights to write there.
            Registry.LocalMachine.CreateSubKey(@"Software\PRIRORIO\Telephony\DesktopCTI").SetValue("DefaultAreaCode", "312");
            config.DefaultAreaCode = "";
            // An empty DefaultAreaCode is read from the registry, while a non-empty one is
            // returned as set.
            Assert.Equal("312", config.DefaultAreaCode);
            config.DefaultAreaCode = "415";
            Assert.Equal("415", config.DefaultAreaCode);
        }

        [Fact]
        public void UsersAreAddedEditedAndDeletedWithTheirLines()
        {
            string[] none = new string[0];
            // Lines are cleared and ann and ben removed, so leftovers from earlier runs do not
            // change the results. Deleting ids that may be absent must not throw.
            config.SetIncomingLines(ref none);
            config.SetOutgoingLines(ref none);
            config.DeleteUser("ann");
            config.DeleteUser("ben");
            int updates = 0;
            BWConfig.UpdateUsersDelegate counter = delegate() { updates++; };
            BWConfig.OnUpdatedUsers += counter;

            // Both users go into the incoming lines, but only ann goes into the outgoing ones.
            config.AddUser("ann", "secret");
            config.AddUser("ben", "other");
            Assert.Throws<ApplicationException>(() => config.AddUser("ann", "again"));
            Assert.Equal(new[] { "ann", "ben" }, config.GetIncomingLines());
            Assert.Equal(new[] { "ann" }, config.GetOutgoingLines());
            BroadsoftUser stored = Array.Find(config.GetUsers(), u => u.UserId == "ann");
            // The password is stored encrypted, and Decrypt gives back the original text.
            Assert.NotEqual("secret", stored.Password);
            Assert.Equal("secret", config.Decrypt(stored.Password));

            config.EditUser("ann", "changed");
            config.Load();
            // After Load, Users maps each id to a User whose Password is plain text and whose
            // Monitor flag is set.
            User ann = (User)config.Users["ann"];
            Assert.Equal("changed", ann.Password);
            Assert.True(ann.Monitor);

            // DeleteUser accepts a User here and an id string above.
            config.DeleteUser(ann);
            BWConfig.OnUpdatedUsers -= counter;
            Assert.False(config.Users.ContainsKey("ann"));
            Assert.Equal(new[] { "ben" }, config.GetIncomingLines());
            Assert.Empty(config.GetOutgoingLines());
            // Exactly four OnUpdatedUsers calls arrive between subscribing and unsubscribing. The
            // deletes made before subscribing are not counted.
            Assert.Equal(4, updates);
        }

        [Fact]
        public void UsersSetReplacesTheStoredUsers()
        {
            User u = new User();
            u.ID = "cal";
            u.Password = "pw";
            Hashtable users = new Hashtable();
            users.Add(u.ID, u);
            // The setter replaces the stored users with the given table as a whole.
            config.Users = users;
            Hashtable back = config.Users;
            Assert.Single(back);
            Assert.Equal("pw", ((User)back["cal"]).Password);
        }

        [Fact]
        public void LinesRoundTripAndTellWhoIsMonitored()
        {
            string[] incoming = { "a", "b" };
            string[] outgoing = { "c" };
            config.SetIncomingLines(ref incoming);
            config.SetOutgoingLines(ref outgoing);
            // Added lines go to the end of their list. IsUserMonitored is true for an incoming
            // line and false for "c", which is only outgoing.
            config.AddIncomingLine("d");
            config.AddOutgoingLine("e");
            Assert.Equal(new[] { "a", "b", "d" }, config.GetIncomingLines());
            Assert.Equal(new[] { "c", "e" }, config.GetOutgoingLines());
            Assert.True(config.IsUserMonitored("d"));
            Assert.False(config.IsUserMonitored("c"));
        }
    }
}
