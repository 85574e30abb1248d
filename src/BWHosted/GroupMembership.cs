/*
 * Decides whether a Windows user belongs to the Administrators or CTI Power Users group, checked
 * both as a built-in local group and qualified by a domain, and lists domain names for a caller to
 * pick from, all exposed to COM through IGroupInterface. IsValidSetupUser checks the principal of
 * the current thread, while IsValidImpersonatedUser first logs the given credentials on through
 * ImpersonateUser and checks an identity built from the resulting token. Both pass the principal
 * to IsMember with the fixed group list and location flags. GetDomains asks WMI for domain names
 * and appends the machine name. Failures are logged and turn into a false result or a shorter
 * list.
 */
using System;
using System.Security.Principal;
using System.Management;
using System.Collections;
using System.Threading;
using System.Runtime.InteropServices;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{
    /// <summary>
    /// Registered for COM under this ProgId and Guid; with ClassInterfaceType.None no class
    /// interface is generated, so COM clients reach the object only through IGroupInterface.
    /// </summary>
    [ProgId("BWGroupMembershipApi")]
    [Guid("15E34FB6-3B96-4ebe-9162-36E4F7134B5E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GroupMembership : IGroupInterface
    {
        private const string ClassName = "GroupMembership";

        /// <summary>
        /// On success fills phToken with a logon token handle that must be released with
        /// CloseHandle, as ImpersonateUser does.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Produces a second token handle at the given level; ImpersonateUser passes
        /// SecurityImpersonation and wraps the copy in a WindowsIdentity.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(IntPtr ExistingTokenHandle, Int32 SECURITY_IMPERSONATION_LEVEL, ref IntPtr DuplicateTokenHandle);

        private enum SECURITY_IMPERSONATION_LEVEL : int
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3
        }

        /// <summary>
        /// Bit flags, so both locations can be combined in one value and tested separately with a
        /// bitwise AND in IsMember.
        /// </summary>
        [FlagsAttribute]
        private enum GROUP_LOCATION_TYPES : int
        {
            None = 0,
            LocalComputerGroup = 1,
            DomainUserGroup = 2
        }

        /// <summary>
        /// Groups are checked in this order, and the first one the user is in ends the search.
        /// </summary>
        readonly string [] m_groups = { "Administrators", "CTI Power Users" };
        /// <summary>
        /// Both flags are set, so IsMember tries each group as BUILTIN\name and then as
        /// domain\name.
        /// </summary>
        readonly GROUP_LOCATION_TYPES m_types = GROUP_LOCATION_TYPES.LocalComputerGroup | GROUP_LOCATION_TYPES.DomainUserGroup;

        public GroupMembership()
        {
            Logging.Trace(ClassName, "GroupMembership.ctor", "Starting", CtiTraceLevel.high);
        }

        #region IGroupInterface members

        /// <summary>
        /// Checks the account running the current thread, so no credentials are needed. The try
        /// returns directly on success; control reaches the final return only after a caught
        /// exception, and validUser is still false then.
        /// </summary>
        bool IGroupInterface.IsValidSetupUser()
        {
            Logging.Trace(ClassName, "IsValidSetupUser", "Start", CtiTraceLevel.high);

            bool validUser = false;
            try
            {
                AppDomain domain = Thread.GetDomain();
                // Without the WindowsPrincipal policy, Thread.CurrentPrincipal may not be a
                // WindowsPrincipal; the cast below would then yield null, and IsMember would
                // return false.
                domain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                // For an account local to the machine this holds the computer name, so the domain
                // check becomes MACHINE\group.
                String windowsDomainName = Environment.UserDomainName;
                Logging.Trace(ClassName, "IsValidSetupUser", "Domain name: " + windowsDomainName, CtiTraceLevel.high);

                WindowsPrincipal principal = Thread.CurrentPrincipal as WindowsPrincipal;
                validUser = IsMember(windowsDomainName, m_groups, m_types, principal);

                return validUser;
            }
            catch (Exception e)
            {
                Logging.Trace(ClassName, "IsValidSetupUser", "IsValidSetupUser error: " + e.Message, CtiTraceLevel.Error);
                Logging.LogError("Error attempting to check for user validity in IsValidSetupUser: ", e);
            }
            finally
            {
                Logging.Trace(ClassName, "IsValidSetupUser", "Result = " + validUser, CtiTraceLevel.low);
            }
            return validUser;         
        }

        /// <summary>
        /// Validates the given credentials by logging them on, then checks the groups of the
        /// resulting identity; the calling thread keeps its own identity throughout. Bad
        /// credentials give a null identity and a false result.
        /// </summary>
        bool IGroupInterface.IsValidImpersonatedUser(string domain, string loginName, string password)
        {
            Logging.Trace(ClassName, "IsValidImpersonatedUser", "Start", CtiTraceLevel.high);
            bool validUser = false;
            try
            {
                WindowsIdentity id = null;
                Logging.Trace(ClassName, "IsValidImpersonatedUser", "Domain name: " + domain, CtiTraceLevel.high);
                Logging.Trace(ClassName, "IsValidImpersonatedUser", string.Format("Attempting impersonation: {0}\\{1}", domain, loginName), CtiTraceLevel.high);
                id = ImpersonateUser(loginName, domain, password);
                if (id != null)
                {
                    try
                    {
                        Logging.Trace(ClassName, "IsValidImpersonatedUser", "Impersonated the user...checking group membership", CtiTraceLevel.high);
                        WindowsPrincipal principal = new WindowsPrincipal(id);
                        validUser = IsMember(domain, m_groups, m_types, principal);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                {
                    Logging.Trace(ClassName, "IsValidImpersonatedUser", "Impersonated user is null", CtiTraceLevel.high);
                }
            }
            catch (Exception ex)
            {
                Logging.Trace(ClassName, "IsValidImpersonatedUser", "IsValidImpersonatedUser error: " + ex.Message, CtiTraceLevel.Error);
                Logging.LogError("Error attempting to check for user validity in IsValidImpersonatedUser: ", ex);
            }
            finally
            {
                Logging.Trace(ClassName, "IsValidImpersonatedUser", "Impersonated user is valid = " + validUser, CtiTraceLevel.low);
            }
            return validUser;
        }

        /// <summary>
        /// Returns whatever names were gathered even if the WMI query fails part way, so the result
        /// may hold only the machine name.
        /// </summary>
        string [] IGroupInterface.GetDomains()
        {
            Logging.Trace(ClassName, "GetDomains", "Start", CtiTraceLevel.high);
            ArrayList alist = new ArrayList();
            try
            {
                Logging.Trace(ClassName, "GetDomains", "Querying WMI for domains", CtiTraceLevel.high);
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Name FROM Win32_NTDomain");
                foreach (ManagementObject mo in mos.Get())
                {
                    string item = mo.GetPropertyValue("Name").ToString();
                    // Each name is expected to begin with "Domain: ", and that many characters are
                    // dropped, so "Domain: CORP" becomes "CORP". A shorter name throws, which ends
                    // the loop but keeps the names gathered so far.
                    item = item.Remove(0, ("Domain: ").Length);
                    alist.Add(item);
                }
            }
            catch (Exception ex)
            {
                Logging.Trace(ClassName, "GetDomains", "GetDomains error: " + ex.Message, CtiTraceLevel.Error);
                Logging.LogError("Error attempting to retrieve a list of domains: ", ex);
            }
            try
            {
                Logging.Trace(ClassName, "GetDomains", "Adding the local computer name: " + Environment.MachineName, CtiTraceLevel.high);
                // Contains uses case-sensitive string equality, so the machine name is added
                // unless a WMI entry matches it exactly.
                if (!alist.Contains(Environment.MachineName))
                {
                    alist.Add(Environment.MachineName);
                }
            }
            catch (Exception ex)
            {
                Logging.Trace(ClassName, "GetDomains", "GetDomains computer name error: " + ex.Message, CtiTraceLevel.Error);
                Logging.LogError("Error attempting to retrieve computer name: ", ex);
            }
            // The ArrayList holds only strings, so the typed ToArray gives a string array for the
            // COM caller.
            return (string []) alist.ToArray(typeof(string));
        }

        #endregion

        #region private methods

        //Parameters:
        //    domainName -		The domain name
        //    groupNames -		Groups to be checked  --  ex. { "Administrators", "CTI Power Users" };
        //    membershipLocationsToCheck - Where to check for membership...Local GroupId - or- Domain GroupId
        //    theUser-   The user to be checked for membership
        //
        private bool IsMember(string domainName, string[] groupNames, GROUP_LOCATION_TYPES membershipLocationsToCheck, WindowsPrincipal theUser)
        {
            Logging.Trace(ClassName, "IsMember", "Start", CtiTraceLevel.high);
            // Stays false unless a role check succeeds; an exception during the checks is logged
            // and gives false.
            bool isMember = false;
            try
            {
                if (theUser == null)
                {
                    Logging.Trace(ClassName, "IsMember", "theUser is null", CtiTraceLevel.high);
                    return false;
                }

                AppDomain domain = Thread.GetDomain();
                domain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

                // With both flags and the two default groups, the checks run
                // BUILTIN\Administrators, domain\Administrators, BUILTIN\CTI Power Users, then
                // domain\CTI Power Users, stopping at the first match.
                foreach (String groupName in groupNames)
                {
                    // The test is a bitwise AND, so this check runs whenever the local bit is set,
                    // whatever other bits the value carries.
                    if (((int)membershipLocationsToCheck & (int)GROUP_LOCATION_TYPES.LocalComputerGroup) > 0)
                    {
                        isMember |= theUser.IsInRole("BUILTIN\\" + groupName);
                        Logging.Trace(ClassName, "IsMember", string.Format("Checked group: BUILTIN\\{0} isMember: {1}", groupName, isMember), CtiTraceLevel.high);
                        if (isMember)
                            break;
                    }
                    // An empty domainName skips the domain-qualified check and leaves only the
                    // BUILTIN form; a null one throws here and is caught below.
                    if ((domainName.Length > 0) && ((int)membershipLocationsToCheck & (int)GROUP_LOCATION_TYPES.DomainUserGroup) > 0)
                    {
                        isMember |= theUser.IsInRole(String.Format("{0}\\{1}", domainName, groupName));
                        Logging.Trace(ClassName, "IsMember", string.Format("Checked group: {0}\\{1} isMember: {2}", domainName, groupName, isMember), CtiTraceLevel.high);
                        if (isMember)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Trace(ClassName, "IsMember", "IsMember error: " + ex.Message, CtiTraceLevel.Error);
                Logging.LogError("IsMember error", ex);
            }
            finally
            {
                Logging.Trace(ClassName, "IsMember", "Result = " + isMember, CtiTraceLevel.low);
            }
            return isMember;
        }

        #endregion

        /// <summary>
        /// Returns a WindowsIdentity for the credentials, or null when logon or token duplication
        /// fails or an exception is caught. The calling thread is not impersonated here.
        /// </summary>
        private WindowsIdentity ImpersonateUser(string UserName, string Domain, string Password)
        {
            Logging.Trace(ClassName, "ImpersonateUser", String.Format("Start ({0}\\{1})", Domain, UserName), CtiTraceLevel.high);
            WindowsIdentity newID = null;
            try
            {
                // Initialize tokens
                IntPtr adminToken = System.IntPtr.Zero;
                IntPtr adminTokenDuplicate = System.IntPtr.Zero;
                try
                {
                    // Logon
                    bool IsImpersonated = LogonUser(UserName, Domain, Password, 2, 0, ref adminToken);
                    Logging.Trace(ClassName, "ImpersonateUser", "Impersonated: " + IsImpersonated, CtiTraceLevel.high);


                    // Only a successful logon leaves a handle in adminToken, so duplication and
                    // cleanup happen only inside this branch.
                    if (IsImpersonated)
                    {
                        // Duplicate the token
                        bool DupToken = DuplicateToken(adminToken, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, ref adminTokenDuplicate);
                        Logging.Trace(ClassName, "ImpersonateUser", "Duplicated Token: " + DupToken, CtiTraceLevel.high);

                        // Check DupToken
                        if (DupToken)
                        {
                            // Create the new identity to impersonate with the duplicated token
                            newID = new WindowsIdentity(adminTokenDuplicate);
                            Logging.Trace(ClassName, "ImpersonateUser", "newID: " + ((newID == null) ? "null" : newID.Name), CtiTraceLevel.high);
                      
                            Logging.Trace(ClassName, "ImpersonateUser", "Cleaning up pDuplicateTokenHandle", CtiTraceLevel.high);
                            // WindowsIdentity keeps its own copy of the token, so closing the
                            // duplicate here leaves newID usable.
                            if (adminTokenDuplicate != System.IntPtr.Zero)
                                CloseHandle(adminTokenDuplicate);
                        }
                        Logging.Trace(ClassName, "ImpersonateUser", "Cleaning up pExistingTokenHandle", CtiTraceLevel.high);
                        // The logon token is closed whether or not duplication succeeded.
                        if (adminToken != System.IntPtr.Zero)
                            CloseHandle(adminToken);
                    }
                }
                catch (Exception exLogon)
                {
                    // The exception is logged and swallowed, so the caller gets null and reports
                    // the user as not valid.
                    Logging.Trace(ClassName, "ImpersonateUser", "ImpersonateUser error: " + exLogon.Message, CtiTraceLevel.Error);
                    Logging.LogError("Error attempting to ImpersonateUser", exLogon);
                }
            }
            catch (Exception ex)
            {
                Logging.Trace(ClassName, "ImpersonateUser", "ImpersonateUser error: " + ex.Message, CtiTraceLevel.Error);
                Logging.LogError("Error attempting to Initialize Tokens", ex);
            }
            return newID;
        }
    }
}
