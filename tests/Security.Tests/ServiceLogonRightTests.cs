/*
 * Drives the service logon grant from start to finish. Each test seeds the service's ObjectName
 * value and an account-to-SID value under SAM\<context>. It then calls the grant with a writer
 * over an in-memory log and checks the thrown exception, the log lines and the policy file's text.
 * The instance constructor points LSA_POLICY_FILE at a fresh path and deletes both key trees, so
 * every test starts with nothing seeded. Dispose removes the policy file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Runs SeServiceLogonRight against a registry folder and an LSA policy file of the tests' own.
    /// Mono reads MONO_REGISTRY_PATH once a process, so the folder is set before the first registry
    /// access, and each test clears the keys and writes the values it needs.
    /// </summary>
    public class ServiceLogonRightTests : IDisposable
    {
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\ForestSafe";

        static ServiceLogonRightTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewTempPath());
        }

        /// <summary>
        /// Every test instance gets its own path, so a file left by another test cannot satisfy the
        /// policy assertions.
        /// </summary>
        readonly string policyFile = NewTempPath();
        readonly MemoryStream log = new MemoryStream();

        public ServiceLogonRightTests()
        {
            Environment.SetEnvironmentVariable("LSA_POLICY_FILE", policyFile);
            // With false as the second argument, the delete does nothing when the key is absent,
            // as it is on the first run.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            Registry.LocalMachine.DeleteSubKeyTree("SAM", false);
        }

        public void Dispose()
        {
            File.Delete(policyFile);
        }

        static string NewTempPath()
        {
            return Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid());
        }

        static void SetServiceAccount(string account)
        {
            Registry.LocalMachine.CreateSubKey(ServiceKey).SetValue("ObjectName", account);
        }

        static void AddAccount(string context, string account, string sid)
        {
            // Writes to the same SAM\Machine or SAM\Domain key that FindByIdentity reads, with the
            // SID string as the value's data.
            Registry.LocalMachine.CreateSubKey(@"SAM\" + context).SetValue(account, sid);
        }

        void Grant(bool isLocalAuthentication)
        {
            // The writer is left undisposed, because disposing it would close the MemoryStream
            // that LogLines reads afterward. AutoFlush pushes each write into the stream at once.
            var sw = new StreamWriter(log) { AutoFlush = true };
            ForestSafeServiceControl.ForestSafeServiceControl.SeServiceLogonRight(isLocalAuthentication, sw);
        }

        string[] LogLines()
        {
            // Dropping empty entries means the trailing newline adds no extra line, and an empty
            // log yields zero lines.
            return Encoding.UTF8.GetString(log.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        string Policy()
        {
            return File.ReadAllText(policyFile);
        }

        [Theory]
        [InlineData(false, "Domain", @"CORP\svc-forestsafe", "S-1-5-21-1004336348-1177238915-682003330-1105")]
        [InlineData(true, "Machine", @"HOST\svc-local", "S-1-5-21-3623811015-3361044348-30300820-1013")]
        public void GrantsTheAccountOfItsOwnContextOnly(bool isLocalAuthentication, string context, string account, string sid)
        {
            SetServiceAccount(account);
            AddAccount(context, account, sid);

            Grant(isLocalAuthentication);

            // The policy must hold exactly one line: the SID, a space, the right's name and a
            // newline.
            Assert.Equal(sid + " SeServiceLogonRight\n", Policy());
            string[] lines = LogLines();
            Assert.Equal(3, lines.Length);
            Assert.EndsWith(" Service User is " + account, lines[0]);
            Assert.EndsWith(" User Principal is " + account, lines[1]);
            Assert.EndsWith(" Granted SeServiceLogonRight to " + account, lines[2]);

            // The other context's key never received the account, so its lookup fails. The policy
            // text must stay as the first grant left it.
            var e = Assert.Throws<Exception>(() => Grant(!isLocalAuthentication));
            Assert.Equal("Could not find UserPricipal for " + account, e.Message);
            Assert.Equal(sid + " SeServiceLogonRight\n", Policy());
        }

        [Fact]
        public void ThrowsWithoutObjectName()
        {
            // The service key exists but has no ObjectName value.
            Registry.LocalMachine.CreateSubKey(ServiceKey);

            var e = Assert.Throws<Exception>(() => Grant(false));

            Assert.Equal("Unable to retrieve logon user for ForestSafe service from registry", e.Message);
            // The grant fails before anything is logged, so the log stays empty.
            Assert.Empty(LogLines());
        }

        [Fact]
        public void ThrowsWhenLsaRefusesToOpenThePolicy()
        {
            SetServiceAccount(@"CORP\svc-forestsafe");
            AddAccount("Domain", @"CORP\svc-forestsafe", "S-1-5-21-1004336348-1177238915-682003330-1105");
            // With LSA_POLICY_FILE unset, the test expects opening the policy to fail with the
            // code checked below.
            Environment.SetEnvironmentVariable("LSA_POLICY_FILE", null);

            var e = Assert.Throws<Win32Exception>(() => Grant(false));

            Assert.Equal("LsaOpenPolicy failed with error code: " + 0xC0000022, e.Message);
            // Two lines mean the service user and the user principal were logged before the
            // failure, and no grant line followed.
            Assert.Equal(2, LogLines().Length);
        }
    }
}
