/*
 * Declares the COM interop types this program uses from the Windows certificate enrollment
 * library. The enums carry type-library identities through TypeIdentifier, so they can be matched
 * against the embedded types of another assembly. The two interfaces are bound by interface GUID
 * and dispatch IDs, and the runtime forwards their calls to the COM object. Callers set
 * private-key properties and encode distinguished names through them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace CERTENROLLLib
{
    /// <summary>
    /// Members have implicit values: ContextNone 0, ContextUser 1, ContextMachine 2,
    /// ContextAdministratorForceMachine 3.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509CertificateEnrollmentContext")]
    public enum X509CertificateEnrollmentContext
    {
        ContextNone,
        ContextUser,
        ContextMachine,
        ContextAdministratorForceMachine
    }
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.ObjectIdPublicKeyFlags")]
    public enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0,
        /// <summary>
        /// The enum's underlying type is int, so the top bit (0x80000000) appears as -2147483648.
        /// The encrypt flag is bit 30.
        /// </summary>
        XCN_CRYPT_OID_INFO_PUBKEY_SIGN_KEY_FLAG = -2147483648,
        XCN_CRYPT_OID_INFO_PUBKEY_ENCRYPT_KEY_FLAG = 1073741824,
    }
    /// <summary>
    /// ComImport with this Guid binds the interface to the native COM interface. Every member is
    /// dispatched by its DispId rather than by vtable position among these declarations.
    /// </summary>
    [ComImport]
    [Guid("728AB30C-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX509PrivateKey
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743809)]
        void Create();

        /// <summary>
        /// The property is marshaled as a BSTR in both directions. The setter's In attribute means
        /// the string is only passed to the COM object.
        /// </summary>
        [DispId(1610743826)]
        string ProviderName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743826)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743826)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743834)]
        X509KeySpec KeySpec
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743834)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743834)]
            [param: In]
            set;
        }
        /// <summary>
        /// Length is a plain int passed straight to the COM object; nothing here checks its range.
        /// </summary>
        [DispId(1610743836)]
        int Length
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743836)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743836)]
            [param: In]
            set;
        }
        [DispId(1610743838)]
        X509PrivateKeyExportFlags ExportPolicy
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743838)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743838)]
            [param: In]
            set;
        }
        [DispId(1610743844)]
        bool MachineContext
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743844)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743844)]
            [param: In]
            set;
        }
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509KeySpec")]
    public enum X509KeySpec
    {
        XCN_AT_NONE = 0,
        XCN_AT_KEYEXCHANGE = 1,
        XCN_AT_SIGNATURE = 2
    }

    /// <summary>
    /// Values are distinct powers of two, so they can be OR-ed. Allowing export plus plaintext
    /// export gives 3.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509PrivateKeyExportFlags")]
    public enum X509PrivateKeyExportFlags
    {
        XCN_NCRYPT_ALLOW_EXPORT_NONE = 0,
        XCN_NCRYPT_ALLOW_EXPORT_FLAG = 1,
        XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 2,
        XCN_NCRYPT_ALLOW_ARCHIVING_FLAG = 4,
        XCN_NCRYPT_ALLOW_PLAINTEXT_ARCHIVING_FLAG = 8
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X500NameFlags")]
    public enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.AlgorithmFlags")]
    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0,
        AlgorithmFlagsWrap = 1
    }
    /// <summary>
    /// Values run 0 to 2 in order of how much of the chain is included.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.PFXExportOptions")]
    public enum PFXExportOptions
    {
        PFXExportEEOnly = 0,
        PFXExportChainNoRoot = 1,
        PFXExportChainWithRoot = 2
    }
    [ComImport]
    [Guid("728AB303-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX500DistinguishedName
    {
        /// <summary>
        /// NameFlags defaults to XCN_CERT_NAME_STR_NONE (0), so callers can pass just the name
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743809)]
        void Encode([In] [MarshalAs(UnmanagedType.BStr)] string strName, [In] X500NameFlags NameFlags = X500NameFlags.XCN_CERT_NAME_STR_NONE);
    }
    /// <summary>
    /// Distinct bit values: allowing an untrusted certificate and an untrusted root together gives
    /// 2|4 = 6.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.InstallResponseRestrictionFlags")]
    public enum InstallResponseRestrictionFlags
    {
        AllowNone = 0,
        AllowNoOutstandingRequest = 1,
        AllowUntrustedCertificate = 2,
        AllowUntrustedRoot = 4
    }
    /// <summary>
    /// Several members share values. XCN_CRYPT_FIRST_ALG_OID_GROUP_ID equals the hash group (1),
    /// XCN_CRYPT_LAST_ALG_OID_GROUP_ID equals the sign group (4), and the two 268369920 masks are
    /// identical.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.ObjectIdGroupId")]
    public enum ObjectIdGroupId
    {
        XCN_CRYPT_ANY_GROUP_ID = 0,
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1,
        XCN_CRYPT_ENCRYPT_ALG_OID_GROUP_ID = 2,
        XCN_CRYPT_PUBKEY_ALG_OID_GROUP_ID = 3,
        XCN_CRYPT_SIGN_ALG_OID_GROUP_ID = 4,
        XCN_CRYPT_RDN_ATTR_OID_GROUP_ID = 5,
        XCN_CRYPT_EXT_OR_ATTR_OID_GROUP_ID = 6,
        XCN_CRYPT_ENHKEY_USAGE_OID_GROUP_ID = 7,
        XCN_CRYPT_POLICY_OID_GROUP_ID = 8,
        XCN_CRYPT_TEMPLATE_OID_GROUP_ID = 9,
        XCN_CRYPT_LAST_OID_GROUP_ID = 10,
        XCN_CRYPT_FIRST_ALG_OID_GROUP_ID = 1,
        XCN_CRYPT_LAST_ALG_OID_GROUP_ID = 4,
        /// <summary>
        /// The mask keeps the low 16 bits, so a group id combined with a high flag can be
        /// recovered. For example, (3 | 1073741824) &amp; 65535 gives 3.
        /// </summary>
        XCN_CRYPT_GROUP_ID_MASK = 65535,
        XCN_CRYPT_OID_PREFER_CNG_ALGID_FLAG = 1073741824,
        XCN_CRYPT_OID_DISABLE_SEARCH_DS_FLAG = -2147483648,
        XCN_CRYPT_OID_INFO_OID_GROUP_BIT_LEN_MASK = 268369920,
        /// <summary>
        /// A value shifted left by 16 lands in the bit-length mask's bits. For example, 2048
        /// &lt;&lt; 16 = 134217728, which lies inside 268369920.
        /// </summary>
        XCN_CRYPT_OID_INFO_OID_GROUP_BIT_LEN_SHIFT = 16,
        XCN_CRYPT_KEY_LENGTH_MASK = 268369920
    }
}
