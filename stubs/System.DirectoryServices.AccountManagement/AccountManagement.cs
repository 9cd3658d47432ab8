// Stand-in for the .NET Framework's System.DirectoryServices.AccountManagement, which Mono does not
// have, with no domain controller or Windows account database behind it. Its account store is the
// registry: HKEY_LOCAL_MACHINE\SAM\<ContextType> holds one string value per account, named as the
// account is written (e.g. CORP\svc-forestsafe), whose data is the account's SID.
using System.Security.Principal;
using Microsoft.Win32;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1
    }

    public class PrincipalContext : IDisposable
    {
        internal readonly ContextType contextType;

        public PrincipalContext(ContextType contextType)
        {
            this.contextType = contextType;
        }

        // No directory connection is held here, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class UserPrincipal : IDisposable
    {
        public SecurityIdentifier Sid { get; private set; }

        /// <summary>
        /// Returns null when the context holds no account of that name.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            using (RegistryKey accounts = Registry.LocalMachine.OpenSubKey(@"SAM\" + context.contextType))
            {
                object sid = accounts?.GetValue(identityValue);
                return sid == null ? null : new UserPrincipal { Sid = new SecurityIdentifier(sid.ToString()) };
            }
        }

        // No directory object is held here, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
