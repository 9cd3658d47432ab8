/*
 * Dispatches a command-line verb to one of three library calls and turns the outcome into an exit
 * code. It returns 0 on success, 1 when granting the logon right throws, and 2 for an unknown verb
 * or a missing host argument. The logon-right branch hands the library a console-backed writer as
 * its log.
 */
using System;
using System.IO;
using ForestSafeDNSClientLib;

namespace SecurityExample
{
    /// <summary>
    /// Calls the libraries as their callers do: logon-right [local], lookup HOST [FQDN],
    /// addresses HOST.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // An empty verb matches none of the branches below and falls through to the usage
            // message.
            string verb = args.Length > 0 ? args[0] : "";
            if (verb == "logon-right")
            {
                // An installer hands its log file in; here the log goes to the console.
                using (var sw = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true })
                {
                    try
                    {
                        // Only the exact second argument "local" selects local authentication; any
                        // other value, or none, passes false.
                        ForestSafeServiceControl.ForestSafeServiceControl.SeServiceLogonRight(args.Length > 1 && args[1] == "local", sw);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                        return 1;
                    }
                }
                return 0;
            }
            if (verb == "lookup" && args.Length > 1)
            {
                // The optional third argument goes to the client's constructor; without it the
                // constructor gets an empty string.
                Console.WriteLine(new ForestSafeDNSClient(args.Length > 2 ? args[2] : "").DNSLookup(args[1]));
                return 0;
            }
            if (verb == "addresses" && args.Length > 1)
            {
                foreach (string address in DNSUtils.GetAllHostIPAddresses(args[1], true))
                {
                    Console.WriteLine(address);
                }
                return 0;
            }
            Console.Error.WriteLine("usage: SecurityExample logon-right [local] | lookup HOST [FQDN] | addresses HOST");
            return 2;
        }
    }
}
