/*
 * Declares the setup-rights checks: whether the current user may run setup, whether a domain login
 * is valid, and which domains exist.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRORIO.DS.NetworkSolutions.CTI.BWHosted
{
    /// <summary>
    /// Setup-rights checks, implemented by <see cref="GroupMembership"/>.
    /// </summary>
    [ComVisible(true)]
    public interface IGroupInterface
    {
        bool IsValidSetupUser();
        bool IsValidImpersonatedUser(string domain, string loginName, string password);
        string[] GetDomains();
    }
}
