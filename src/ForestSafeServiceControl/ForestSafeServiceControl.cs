/*
 * Grants the "log on as a service" right to the account the ForestSafe service runs under.
 * SeServiceLogonRight reads that account from the service's registry key and finds it as a user
 * principal in either the domain or the local machine. It then hands the account's SID to
 * LsaSecurityWrapper, writing timestamped progress lines to the supplied writer. The wrapper opens
 * the local LSA policy, passes the SID and right name in native form to LsaAddAccountRights, and
 * turns a nonzero status into a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32;

namespace ForestSafeServiceControl
{
    public class ForestSafeServiceControl
    {
        /// <summary>
        /// isLocalAuthentication picks ContextType.Machine for a local account and
        /// ContextType.Domain otherwise. The method throws if the registry value is missing or the
        /// principal cannot be found.
        /// </summary>
        public static void SeServiceLogonRight(bool isLocalAuthentication, StreamWriter sw)

        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\ForestSafe");
            // ObjectName under a service key holds the account the service logs on as.
            object svcUser = regKey.GetValue("ObjectName");
            regKey.Close();
            if (svcUser == null)
            {
                throw new Exception("Unable to retrieve logon user for ForestSafe service from registry");
            }
            string svcUserAcccount = svcUser.ToString();
            sw.WriteLine(DateTime.Now.ToString() + " Service User is " + svcUserAcccount);
            ContextType userContextType = ContextType.Domain;
            if (isLocalAuthentication)
            {
                userContextType = ContextType.Machine;
            }
            using (var principalContext = new PrincipalContext(userContextType))
            using (var userPrincipal = UserPrincipal.FindByIdentity(principalContext, svcUserAcccount))
            {
                if (userPrincipal == null)
                {
                    throw new Exception($"Could not find UserPricipal for {svcUserAcccount}"); 
                }
                else
                {
                    sw.WriteLine(DateTime.Now.ToString() + $" User Principal is {svcUserAcccount}");
                }

                // The right is granted to the SID, not the name, so it stays with the account if
                // the account is renamed.
                LsaSecurityWrapper.AddAccountRights(userPrincipal.Sid,"SeServiceLogonRight");
                sw.WriteLine(DateTime.Now.ToString() + $" Granted SeServiceLogonRight to {svcUserAcccount}");
            }
        }


        public sealed class LsaSecurityWrapper
        {
#pragma warning disable IDE1006 // Naming Styles
            /// <summary>
            /// The LSA functions return an NTSTATUS value directly, where 0 means success. The
            /// status is reported as is rather than through the last-error value.
            /// </summary>
            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int AccessMask, out IntPtr PolicyHandle);

            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaAddAccountRights(IntPtr PolicyHandle, IntPtr pSID, LSA_UNICODE_STRING[] UserRights, int CountOfRights);

            [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
            internal static extern uint LsaRemoveAccountRights(
                IntPtr PolicyHandle, 
                IntPtr AccountSid, 
                bool AllRights, 
                LSA_UNICODE_STRING[] UserRights, 
                int CountOfRights);

            [DllImport("advapi32")]
            internal static extern int LsaClose(IntPtr PolicyHandle);
#pragma warning restore IDE1006 // Naming Styles

            /// <summary>
            /// Access masks for LsaOpenPolicy; only POLICY_ALL_ACCESS is used below.
            /// </summary>
            private enum Access
            {
                POLICY_READ = 131078,
                POLICY_ALL_ACCESS = 987135,
                POLICY_EXECUTE = 133121,
                POLICY_WRITE = 133112
            }

            /// <summary>
            /// rights is a single right name; the whole string becomes one LSA_UNICODE_STRING
            /// entry.
            /// </summary>
            public static void AddAccountRights(SecurityIdentifier sid, string rights)
            {
                IntPtr LsaPolicyHandle;

                LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
                objectAttributes.RootDirectory = IntPtr.Zero;
                objectAttributes.ObjectName = IntPtr.Zero;
                objectAttributes.Attributes = 0;
                objectAttributes.SecurityDescriptor = IntPtr.Zero;
                objectAttributes.SecurityQualityOfService = IntPtr.Zero;
                // All members are zeroed and only Length is set, to the structure's marshaled
                // size.
                objectAttributes.Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));

                LsaPolicyHandle = IntPtr.Zero;

                // A null system name opens the local machine's policy.
                uint status = LsaOpenPolicy(null, ref objectAttributes, (int)Access.POLICY_ALL_ACCESS, out LsaPolicyHandle);

                if (status == 0U)
                {
                    // The SID is copied into unmanaged memory because LsaAddAccountRights takes a
                    // raw pointer to it.
                    byte[] sidBytes = new byte[sid.BinaryLength];
                    sid.GetBinaryForm(sidBytes, 0);
                    IntPtr sidPointer = Marshal.AllocHGlobal(sid.BinaryLength);
                    Marshal.Copy(sidBytes, 0, sidPointer, sid.BinaryLength);
                    LSA_UNICODE_STRING[] rightsArr = new LSA_UNICODE_STRING[1];
                    var rightString = default(LSA_UNICODE_STRING);
                    rightString.Buffer = rights;
                    // Lengths are in bytes of UTF-16 text. "SeServiceLogonRight" has 19
                    // characters, giving Length 38 and MaximumLength 40 to leave room for a
                    // terminator.
                    rightString.Length = (ushort)(rights.Length * 2);
                    rightString.MaximumLength = (ushort)(rightString.Length + 2);
                    rightsArr[0] = rightString;
                    status = LsaAddAccountRights(LsaPolicyHandle, sidPointer, rightsArr, rightsArr.Length);
                    // The handle is closed and the SID buffer freed before the status check, so
                    // the throw below does not skip them.
                    LsaClose(LsaPolicyHandle);
                    Marshal.FreeHGlobal(sidPointer);
                    if (status != 0U)
                    {
                        // The message shows the raw NTSTATUS number in decimal.
                        throw new Win32Exception("LsaAddAccountRights failed with error code: " + status.ToString());
                    }
                }
                else
                {
                    throw new Win32Exception("LsaOpenPolicy failed with error code: " + status.ToString());
                }
            }
        }


#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// No StructLayout is given, so a C# struct's default sequential layout applies. The field
        /// order matches the native attribute structure.
        /// </summary>
        internal struct LSA_OBJECT_ATTRIBUTES
        {
            internal int Length;
            internal IntPtr RootDirectory;
            internal IntPtr ObjectName;
            internal int Attributes;
            internal IntPtr SecurityDescriptor;
            internal IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Buffer is marshaled as a pointer to a UTF-16 string, while Length and MaximumLength
        /// count bytes, not characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct LSA_UNICODE_STRING
        {
            internal ushort Length;
            internal ushort MaximumLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string Buffer;
        }
#pragma warning restore IDE1006 // Naming Styles
    }
}
