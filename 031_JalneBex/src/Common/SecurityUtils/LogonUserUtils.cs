using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;

namespace JalneBex.Common.SecurityUtils
{
    /// <summary>
    /// Provides ability to take the identity of the account
    /// </summary>
    public static class LogonUserUtils
    {
        // logon types
        private const int LOGON32_LOGON_BATCH = 4;
        /// <summary>
        /// Type 9 keeps the local identity and uses the given credentials only for outbound network
        /// access. Batch logon (type 4) creates a full local token but needs SeBatchLogonRight.
        /// </summary>
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        // logon providers
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        // Logon user
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            out SafeFileHandle hToken);

        #region LSA Policy P/Invoke Methods

        /// <summary>
        /// Adds privileges under the given user account name.
        /// </summary>
        /// <param name="policyHandle">Handle to the Policy Object returned by 
        /// the LsaOpenPolicy function.</param>
        /// <param name="accountSid">Pointer to the buffer containing the SID to which
        /// one or more privileges are to be added.</param>
        /// <param name="userRights">Pointer to an array of USER_RIGHTS_ASSIGNMENT
        /// structures, each identifying a privilege account to be assigned to the account
        /// represented by the SID pointed to by the AccountSID parameter. Note that each
        /// account name in the structure must be a null-terminated Unicode string.</param>
        /// <param name="countOfRights">Specifies the number of account rights to be added.</param>
        /// <returns>Returns STATUS_SUCCESS if successful. Otherwise, returns one of 
        /// the error codes defined in Winerror.h in the Platform SDK.</returns>
        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle,
            IntPtr accountSid, LSA_UNICODE_STRING[] userRights, uint countOfRights);


        /// <summary>
        /// Opens the policy on the specified computer.
        /// </summary>
        /// <param name="systemName">System name pointer.</param>
        /// <param name="objectAttributes">Object attributes.</param>
        /// <param name="desiredAccess">Desired access.</param>
        /// <param name="policyHandle">Policy handle.</param>
        /// <returns>Returns STATUS_SUCCESS if successful. Otherwise, returns one of 
        /// the error codes defined in Winerror.h in the Platform SDK.</returns>
        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern uint LsaOpenPolicy(
            ref LSA_UNICODE_STRING systemName,
            ref LSA_OBJECT_ATTRIBUTES objectAttributes,
            int desiredAccess,
            out IntPtr policyHandle
            );


        /// <summary>
        /// Defines the LSA object attributes.
        /// </summary>
        private struct LSA_OBJECT_ATTRIBUTES
        {
            internal int Length;
            internal IntPtr RootDirectory;
            internal IntPtr ObjectName;
            internal int Attributes;
            internal IntPtr SecurityDescriptor;
            internal IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Defines the LSA_UNICODE_STRING.
        /// </summary>
        private struct LSA_UNICODE_STRING
        {
            public UInt16 Length;
            public UInt16 MaximumLength;
            public IntPtr Buffer;
        }

        #endregion

        [DllImport("advapi32", SetLastError = true)]
        private static extern IntPtr FreeSid(IntPtr securityIdentifier);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool LookupAccountName(string systemName, string accountName,
            IntPtr securityIdentifier,
            ref int securityIdentifierSize, StringBuilder domainName,
            ref int domainNameSize, ref int accountType);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern UInt32 LsaClose(IntPtr ObjectHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern UInt32 LsaNtStatusToWinError(UInt32 statusCode);

        #region Access Rights

        /// <summary>
        /// Defines the access rights.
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

        #endregion


        #region Helper functions

        /// <summary>
        /// Adds the user right.
        /// </summary>
        /// <param name="accountName">Account name.</param>
        /// <param name="userRightName">UserRight name.</param>
        public static void AddUserRight(string accountName, string userRightName)
        {
            // Empty input is ignored silently and nothing is thrown.
            if (string.IsNullOrEmpty(accountName) || string.IsNullOrEmpty(userRightName))
                return;

            IntPtr securityIdentifier = IntPtr.Zero;
            IntPtr bufProt = IntPtr.Zero;

            int securityIdentifierSize = 0;
            StringBuilder referencedDomainName = new StringBuilder();
            int unrefDomNameSize = 0;
            int accountType = 0;

            // First retrieve the securityIdentifiersize
            LookupAccountName(null, accountName, securityIdentifier, ref securityIdentifierSize,
                referencedDomainName, ref unrefDomNameSize, ref accountType);

            // Create the securityIdentifier and referencedDomainName values
            referencedDomainName = new StringBuilder(unrefDomNameSize);
            // The SID buffer comes from AllocHGlobal and is released with FreeHGlobal, which
            // reports no result, so bufProt stays zero.
            securityIdentifier = Marshal.AllocHGlobal(securityIdentifierSize);
            
            // Make the call to get the securityIdentifier
            bool retVal = LookupAccountName(null, accountName, securityIdentifier, ref securityIdentifierSize,
                referencedDomainName, ref unrefDomNameSize, ref accountType);

            int error;
            if (!retVal)
            {
                error = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(securityIdentifier);

                if (bufProt != IntPtr.Zero)
                    error = Marshal.GetLastWin32Error();

                throw new Win32Exception(error);
            }

            // Open policy to get a new LsaHandle.
            LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
            AccessRights rights = AccessRights.PolicyCreateAccount | 
                AccessRights.PolicyCreatePrivilege | AccessRights.PolicyLookupNames;
            IntPtr LsaHandle = IntPtr.Zero;

            LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
            objectAttributes.Length = 0;
            objectAttributes.RootDirectory = IntPtr.Zero;
            objectAttributes.Attributes = 0;
            objectAttributes.SecurityDescriptor = IntPtr.Zero;
            objectAttributes.SecurityQualityOfService = IntPtr.Zero;

            // Now call LSAOpenPolicy
            uint resultPolicy = LsaOpenPolicy(ref systemName, ref objectAttributes, (int)rights, out LsaHandle);

            // LSA calls return NTSTATUS, not Win32 codes, so each one is converted with
            // LsaNtStatusToWinError before Win32Exception is thrown.
            if (resultPolicy != 0)
            {
                // We need to uninitialize everything before exiting the function
                uint lastPInvokeError = LsaNtStatusToWinError(resultPolicy);
                Marshal.FreeHGlobal(securityIdentifier);

                if (bufProt != IntPtr.Zero)
                    lastPInvokeError = (uint)Marshal.GetLastWin32Error();

                throw new Win32Exception((int)lastPInvokeError);
            }

            // Now, call AddAccountRights with the rights string
            LSA_UNICODE_STRING[] rightsArray = new LSA_UNICODE_STRING[1];
            rightsArray[0] = new LSA_UNICODE_STRING();
            rightsArray[0].Buffer = Marshal.StringToHGlobalUni(userRightName);
            // LSA string lengths are counted in bytes of UTF-16 without the terminator. For
            // example, "SeBatchLogonRight" (17 characters) gives Length 34 and MaximumLength 36.
            rightsArray[0].Length = (UInt16)(userRightName.Length * 2);
            rightsArray[0].MaximumLength = (UInt16)((userRightName.Length + 1) * 2);

            resultPolicy = LsaAddAccountRights(LsaHandle, securityIdentifier, rightsArray, 1);

            // The policy handle is closed and the SID is freed before any result is checked. The
            // error checks then run in the order: free, close, add rights.
            uint closePolicyResult = LsaClose(LsaHandle);
            uint errorCode;

            Marshal.FreeHGlobal(securityIdentifier);
            if (bufProt != IntPtr.Zero)
            {
                errorCode = (uint)Marshal.GetLastWin32Error();
                throw new Win32Exception((int)errorCode);
            }

            if (closePolicyResult != 0)
            {
                errorCode = LsaNtStatusToWinError(closePolicyResult);
                throw new Win32Exception((int)errorCode);
            }

            errorCode = LsaNtStatusToWinError(resultPolicy);
            if (errorCode != 0)
                throw new Win32Exception((int)errorCode);
        }


        /// <summary>
        /// Tries to logon user using account specified.
        /// </summary>
        /// <param name="accountName">Account name.</param>
        /// <param name="accountPassword">Account password.</param>
        /// <param name="remoteLogon">If set to <c>true</c> perform a remote logon.</param>
        /// <param name="windowsIdentity">User identity.</param>
        /// <returns>true if user logged in else false</returns>
        public static bool LogonAccount(string accountName, string accountPassword,
            bool remoteLogon, ref WindowsIdentity windowsIdentity)
        {
            // An empty account means "use the current identity". It reports success and leaves
            // windowsIdentity as it is.
            if (string.IsNullOrEmpty(accountName))
                return true;

            int logonType = remoteLogon ? LOGON32_LOGON_NEW_CREDENTIALS : LOGON32_LOGON_BATCH;
            int logonProvider = LOGON32_PROVIDER_WINNT50;

            string userName = accountName;
            string domainName = null;
            string[] accountNameParts = accountName.Split(new char[] { '\\' });
            if (accountNameParts.Length == 2)
            {
                domainName = accountNameParts[0];
                userName = accountNameParts[1];
            }

            SafeFileHandle safeHandle;
            if (!TryLogonUser(userName, domainName, accountPassword, logonType, logonProvider, out safeHandle))
                return false;

            // WindowsIdentity holds its own duplicate of the token, so the original handle can be
            // released right away.
            windowsIdentity = new WindowsIdentity(safeHandle.DangerousGetHandle());
            safeHandle.Dispose();

            return true;
        }

        /// <summary>
        /// Tries to logon user using account specified.
        /// </summary>
        /// <param name="dnsName">DNS name.</param>
        /// <param name="accountName">Account name.</param>
        /// <param name="accountPassword">Account password.</param>
        /// <param name="windowsIdentity">User identity.</param>
        /// <returns>true if user logged in else false</returns>
        public static bool LogonAccount(string dnsName, string accountName, string accountPassword, 
            ref WindowsIdentity windowsIdentity)
        {
            if (string.IsNullOrEmpty(accountName))
                return true;

            // A local target uses batch logon; a remote target uses new-credentials logon. If DNS
            // resolution fails, the host counts as remote.
            if (IsLocalHost(dnsName))
                return LogonAccount(accountName, accountPassword, false, ref windowsIdentity);
            else
                return LogonAccount(accountName, accountPassword, true, ref windowsIdentity);

        }


        /// <summary>
        /// If a batch logon fails, this grants SeBatchLogonRight to the account and tries the logon
        /// once more. Errors from granting the right are swallowed, so the result is simply false,
        /// and safeHandle may hold an invalid handle.
        /// </summary>
        public static bool TryLogonUser(string account, string domain, string accountPassword,
            int dwLogonType, int dwLogonProvider, out SafeFileHandle safeHandle)
        {
            bool result = true;

            if (!LogonUser(account, domain, accountPassword, dwLogonType, dwLogonProvider, out safeHandle))
            {
                result = false;

                // Try to add SeBatchLogonRight right first
                if (dwLogonType == LOGON32_LOGON_BATCH)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(account))
                        {
                            NTAccount ntAccount = null;
                            if (string.IsNullOrEmpty(domain))
                                ntAccount = new NTAccount(account);
                            else
                                ntAccount = new NTAccount(domain, account);
                            AddUserRight(ntAccount.Value, "SeBatchLogonRight");
                        }

                        if (LogonUser(account, domain, accountPassword, dwLogonType, dwLogonProvider, out safeHandle))
                            result = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Checks whether specified host name is local or not
        /// </summary>
        /// <param name="dnsName">Host name to check.</param>
        /// <returns>true if local else false</returns>
        private static bool IsLocalHost(string dnsName)
        {
            // Empty arrays make a failed lookup fall through to false.
            IPAddress[] targetAddresses = new IPAddress[] { };
            IPAddress[] localAddresses = new IPAddress[] { };

            try
            {
                targetAddresses = Dns.GetHostAddresses(dnsName);
                // An empty host name resolves to the addresses of this machine.
                localAddresses = Dns.GetHostAddresses(String.Empty);
            }
            catch (Exception)
            {
            }

            foreach (IPAddress address in targetAddresses)
            {
                foreach (IPAddress localAddress in localAddresses)
                {
                    if (Object.Equals(address, localAddress))
                        return true;
                }
            }

            return false;
        }

        #endregion
    }
}
