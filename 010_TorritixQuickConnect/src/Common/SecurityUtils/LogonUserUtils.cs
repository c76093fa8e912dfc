using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using System.Security;

namespace Torritix.QuickConnect.Common.SecurityUtils
{
    public static class LogonUserUtils
    {
        #region Win32 structures
        /// <summary>
        /// These Win32 logon type and provider values are passed straight to LogonUser; the batch
        /// type is the one that TryLogonUser answers with a grant and a retry.
        /// </summary>
        private const int LOGON32_LOGON_BATCH = 4;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        /// <summary>
        /// The token comes back as a SafeFileHandle, which closes it when disposed; SetLastError
        /// keeps the failure code available to Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LogonUser")]
        private static extern bool LogonUser(
                        string lpszUsername,
                        string lpszDomain,
                        string lpszPassword,
                        int dwLogonType,
                        int dwLogonProvider,
                        out SafeFileHandle hToken);

        /// <summary>
        /// Returns an NTSTATUS rather than a Win32 error; callers convert it with
        /// LsaNtStatusToWinError, where zero means success.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "LsaAddAccountRights")]
        private static extern uint LsaAddAccountRights(
                                            IntPtr policyHandle,
                                            IntPtr accountSid,
                                            [MarshalAs(UnmanagedType.LPArray, SizeConst=1)] LSA_UNICODE_STRING[] userRights,
                                            uint countOfRights);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "LsaOpenPolicy")]
        private static extern uint LsaOpenPolicy([In] ref LSA_UNICODE_STRING systemName,
                                    [In] ref LSA_OBJECT_ATTRIBUTES objectAttributes,
                                    int desiredAccess,
                                    [Out] out IntPtr policyHandle);

        [DllImport("advapi32", SetLastError = true, EntryPoint = "FreeSid")]
        private static extern IntPtr FreeSid(IntPtr securityIdentifier);

        [DllImport("advapi32.dll", SetLastError = true, CharSet=CharSet.Auto, EntryPoint="LookupAccountName")]
        private static extern bool LookupAccountName(
                                    string systemName,
                                    string accountName,
                                    IntPtr securityIdentifier,
                                    ref int securityIdentifierSize,
                                    StringBuilder domainName,
                                    ref int domainNameSize,
                                    ref int accountType);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "LsaClose")]
        private static extern uint LsaClose(IntPtr ObjectHandle);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "LsaNtStatusToWinError")]
        private static extern uint LsaNtStatusToWinError(uint statusCode);

        /// <summary>
        /// Policy access flags that are combined into the desiredAccess mask for LsaOpenPolicy.
        /// </summary>
        [Flags]
        private enum AccessRights : uint
        {
            PolicyViewLocalInformation = 0x00000001,
            PolicyViewAuditInformation = 0x00000002,
            PolicyGetPrivateInformation = 0x00000004,
            PolicyTrustAdmin = 0x00000008,
            PolicyCreateAccount = 0x00000010,
            PolicyCreateSecret = 0x00000020,
            PolicyCreatePrivilege = 0x00000040,
            PolicySetDefaultQuotaLimits = 0x00000080,
            PolicySetAuditRequirements = 0x00000100,
            PolicyAuditLogAdmin = 0x00000200,
            PolicyServerAdmin = 0x00000400,
            PolicyLookupNames = 0x00000800,
            PolicyNotification = 0x00001000,
            All = 0x0001FFFF
        }

        private struct LSA_OBJECT_ATTRIBUTES
        {
            internal Int32 Length;
            internal IntPtr RootDirectory;
            internal IntPtr ObjectName;
            internal Int32 Attributes;
            internal IntPtr SecurityDescriptor;
            internal IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Counted UTF-16 string in the layout LSA expects: the lengths are in bytes, Length
        /// excludes the terminating null and MaximumLength includes it.
        /// </summary>
        private struct LSA_UNICODE_STRING
        {
            public UInt16 Length;
            public UInt16 MaximumLength;
            public IntPtr Buffer;
        }
        #endregion


        /// <summary>
        /// This method attempts to add the specified user right to the specified
        /// user.
        /// </summary>
        /// <remarks>
        /// The user right names can be found by looking at ntrights.h in the 
        /// Win version SDK.  The user rights names have prefixes  SE_XX_NAME, where 
        /// XX is either DENY, INTERACTIVE, BATCH, NETWORK, SERVICE or NOTIFICATION.
        /// 
        /// The most common one is for batch jobs is SeBatchLogonRight."
        /// </remarks>
        /// <param name="accountName">
        /// The name of the account to add the user right to.
        /// </param>
        /// <param name="userRightName">
        /// The name of the user right to add.
        /// </param>
        public static void AddUserRight(string accountName, string userRightName)
        {
            // An empty right name returns without action, just as an empty account does, instead
            // of failing.
            if (String.IsNullOrEmpty(accountName) || String.IsNullOrEmpty(userRightName))
            {
                // SKIP empty accounts (local syatem account)
                return;
            }

            // first, get the SID for the account name in question.
            IntPtr securityIdentifier = IntPtr.Zero;
            IntPtr tmpMem = IntPtr.Zero;
            int securityIdentifierSize = 0;
            StringBuilder domainName = new StringBuilder();
            int domainNameSize = 0;
            int accountType = 0;
            // first call, to determine how much memory is needed.
            LookupAccountName(null, accountName, securityIdentifier, ref securityIdentifierSize, domainName, ref domainNameSize, ref accountType);
            // The first lookup is made with zero sizes only to learn the required SID and domain
            // buffer sizes, and its result is ignored. The second call fills the buffers sized
            // here.
            domainName = new StringBuilder(domainNameSize);

            // allocate the needed memory.
            securityIdentifier = Marshal.AllocHGlobal(securityIdentifierSize);

            // call to get SID.
            bool resultHandle = LookupAccountName(null, accountName, securityIdentifier, ref securityIdentifierSize, domainName, ref domainNameSize, ref accountType);

            // The buffer came from AllocHGlobal and is released with FreeHGlobal on every path.
            if (!resultHandle)
            {
                // free the SID memory, raise an exception.
                int lastErr = Marshal.GetLastWin32Error();
                // The SID buffer is released before throwing, so a failed lookup does not keep the
                // allocation.
                Marshal.FreeHGlobal(securityIdentifier);
                if (tmpMem != IntPtr.Zero)
                {
                    lastErr = Marshal.GetLastWin32Error();
                }
                throw new Win32Exception(lastErr);
            }

            // now, open a handle to the LSA policy
            LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
            systemName = new LSA_UNICODE_STRING();
            // Requests account creation, privilege creation and name lookup access; the system
            // name and object attributes stay zeroed.
            AccessRights access = AccessRights.PolicyCreateAccount | AccessRights.PolicyCreatePrivilege | AccessRights.PolicyLookupNames;
            IntPtr lsaHandle = IntPtr.Zero;
            LSA_OBJECT_ATTRIBUTES lsa_attr = new LSA_OBJECT_ATTRIBUTES();
            lsa_attr = new LSA_OBJECT_ATTRIBUTES();
            lsa_attr.Length = 0;
            lsa_attr.RootDirectory = IntPtr.Zero;
            lsa_attr.Attributes = 0;
            lsa_attr.SecurityDescriptor = IntPtr.Zero;
            lsa_attr.SecurityQualityOfService = IntPtr.Zero;

            uint ret = LsaOpenPolicy(ref systemName, ref lsa_attr, (int)access, out lsaHandle);

            // if lsa policy code is not zero, throw exception.
            if (ret != 0)
            {
                // LsaOpenPolicy returns an NTSTATUS, so it is converted to a Win32 error code for
                // the exception, and the SID buffer is freed before throwing.
                int lastErr = (int)LsaNtStatusToWinError(ret);
                Marshal.FreeHGlobal(securityIdentifier);
                if (tmpMem != IntPtr.Zero)
                {
                    lastErr = Marshal.GetLastWin32Error();
                }
                throw new Win32Exception(lastErr);
            }

            // now, actually add the user right.
            LSA_UNICODE_STRING[] userRightsToAdd = new LSA_UNICODE_STRING[1];
            userRightsToAdd[0] = new LSA_UNICODE_STRING();
            // The right name is copied into unmanaged UTF-16 memory. For "SeBatchLogonRight" (17
            // characters), Length is 34 bytes and MaximumLength is 36, the extra two bytes
            // covering the terminating null.
            userRightsToAdd[0].Buffer = Marshal.StringToHGlobalUni(userRightName);
            userRightsToAdd[0].Length = (ushort)(userRightName.Length * 2);
            userRightsToAdd[0].MaximumLength = (ushort)((userRightName.Length + 1) * 2);
            // The result is held rather than checked here, so that the policy handle is closed and
            // the SID freed before any exception is thrown.
            ret = LsaAddAccountRights(lsaHandle, securityIdentifier, userRightsToAdd, 1);

            // close LSA policy
            uint lsaCloseResult = LsaClose(lsaHandle);

            Marshal.FreeHGlobal(securityIdentifier);
            // free SID memory
            if (tmpMem != IntPtr.Zero)
            {
                // handle exception
                int lastErr = Marshal.GetLastWin32Error();
                throw new Win32Exception(lastErr);
            }

            // if LsaClose failed, raise exception
            if (lsaCloseResult != 0)
            {
                // A failure to close the policy is reported ahead of a failure to add the right,
                // because it is checked first.
                int lastErr = (int)LsaNtStatusToWinError(lsaCloseResult);
                throw new Win32Exception(lastErr);
            }

            // if LsaAddAccountRights failed, raise exception
            int err = (int)LsaNtStatusToWinError(ret);
            // Zero after conversion means the right was added.
            if (err != 0)
            {
                throw new Win32Exception(err);
            }
        }


        public static bool LogonAccount(string accountName, string accountPassword, bool remoteLogon, ref WindowsIdentity windowsIdentity)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                //skip empty (Local system becomes impersonated as well)
                return true;
            }
            // Batch logon is used for the local machine. New-credentials logon, chosen for a
            // remote host, keeps the current local identity and applies the given credentials to
            // outbound network access.
            var logonType = remoteLogon ? LOGON32_LOGON_NEW_CREDENTIALS : LOGON32_LOGON_BATCH;
            var logonProvider = LOGON32_PROVIDER_WINNT50;


            var accountNameWithoutDomain = accountName;
            string domain_server = null;
            var parts = accountName.Split('\\');
            if (parts.Length == 2)
            {
                domain_server = parts[0];
                accountNameWithoutDomain = parts[1];
            }

            SafeFileHandle resultHandle;
            var result = TryLogonUser(accountNameWithoutDomain, domain_server, accountPassword, logonType, logonProvider, out resultHandle);

            // On failure windowsIdentity keeps whatever value the caller passed in.
            if (!result)
            {
                return false;
            }

            // WindowsIdentity duplicates the token, so the logon handle can be closed right after
            // it is built.
            windowsIdentity = new WindowsIdentity(resultHandle.DangerousGetHandle());
            resultHandle.Dispose();

            return true;
        }

        public static bool LogonAccount(string dnsName, string accountName, string accountPassword, ref WindowsIdentity windowsIdentity)
        {
            if (string.IsNullOrEmpty(accountName))
            {
                //skip empty (Local system becomes impersonated as well)
                return true;
            }
            // A host whose resolved addresses overlap the local machine's addresses gets batch
            // logon; any other host, including one that cannot be resolved, gets new-credentials
            // logon.
            if (IsLocalHost(dnsName))
            {
                return LogonAccount(accountName, accountPassword, false, ref windowsIdentity);
            }
            else
            {
                return LogonAccount(accountName, accountPassword, true, ref windowsIdentity);
            }
        }

        public static bool TryLogonUser(string account, string domain, string accountPassword, int dwLogonType, int dwLogonProvider, out SafeFileHandle safeHandle)
        {
            bool result = true;
            // trying to logon
            if (!LogonUser(account, domain, accountPassword, dwLogonType, dwLogonProvider, out safeHandle))
            {
                result = false;
                // a fail may be caused by lack of Batch Logon rights
                // checking for logonType == LOGON32_LOGON_BATCH is enough as we haven't had another options
                if (dwLogonType == LOGON32_LOGON_BATCH)
                {
                    // Any exception from building the account name or granting the right is
                    // swallowed and result stays false; a successful retry replaces safeHandle and
                    // sets result to true.
                    try
                    {
                        // With an empty account name the grant is skipped, but the logon is still
                        // retried once.
                        if (!string.IsNullOrEmpty(account))
                        {
                            // NTAccount.Value yields "domain\account" when a domain is given, and
                            // that name is what AddUserRight resolves through LookupAccountName.
                            NTAccount nts = null;
                            if (string.IsNullOrEmpty(domain))
                                nts = new NTAccount(account);
                            else
                                nts = new NTAccount(domain, account);
                            // adding rights
                            AddUserRight(nts.Value, "SeBatchLogonRight");
                        }
                        // trying to logon again
                        if (LogonUser(account, domain, accountPassword, dwLogonType, dwLogonProvider, out safeHandle)) 
                        {
                            result = true;
                        }
                    }
                    catch (Exception)
                    {
                        // 'adding rights' has failed but logon impersonation isn't critical
                        // just ignoring exception and not breaking the flow
                    }
                }
            }
            // The returned flag, not safeHandle, tells whether a usable token was obtained.
            return result;
        }


        private static bool IsLocalHost(string dnsName)
        {
            // Both arrays start empty, so a resolution failure in either lookup, which is
            // swallowed below, makes the host count as remote.
            var addresses = new IPAddress[0];
            var localAddresses = new IPAddress[0];
            try
            {
                addresses = Dns.GetHostAddresses(dnsName);
                // Resolving an empty string returns the local machine's own addresses.
                localAddresses = Dns.GetHostAddresses(String.Empty);
            }
            catch (Exception)
            {
            }
            foreach (var address in addresses)
            {
                foreach (var localAddress in localAddresses)
                {
                    // The static Equals defers to IPAddress.Equals, which compares address values;
                    // one shared address is enough to treat the host as local.
                    if (Equals(address, localAddress))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
