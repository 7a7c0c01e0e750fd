// Plays the COM host of Sellalor.SAMLLogin: configures it from the command line, then calls InitSSO, ReceiveSSO and
// InitSLO and prints what each returns or the exception it ends with.
// Usage: mono SellalorHost.exe <SP name> <ACS URL> <SP certificate .pfx> <password>
//                              <IdP name> <IdP SSO URL> <IdP SLO URL> <IdP certificate .cer> <base64 SAML response file>
using System;
using System.IO;
using Sellalor;

namespace SellalorHost
{
    internal static class Program
    {
        private static void Run(string step, Func<string> call)
        {
            try
            {
                Console.WriteLine(step + ": \"" + call() + "\"");
            }
            catch (Exception exception)
            {
                // The signature classes check the licence in their static constructors.
                Exception cause = exception is TypeInitializationException ? exception.InnerException : exception;
                Console.WriteLine(step + ": " + cause.GetType().Name + ": " + cause.Message);
            }
        }

        private static int Main(string[] args)
        {
            if (args.Length != 9)
            {
                Console.Error.WriteLine("Usage: SellalorHost.exe <SP name> <ACS URL> <SP certificate .pfx> <password> <IdP name> <IdP SSO URL> <IdP SLO URL> <IdP certificate .cer> <base64 SAML response file>");
                return 2;
            }

            SAMLLogin login = new SAMLLogin();
            login.SetServiceConfiguration(args[0], args[1], args[2], args[3]);
            login.SetPartnerConfiguration(args[4], false, args[5], args[6], args[7]);
            login.FinalizeConfiguration();
            Console.WriteLine("Configured service provider " + args[0] + " with partner identity provider " + args[4]);

            Run("InitSSO", () => login.InitSSO(args[4]));
            Run("ReceiveSSO", () => login.ReceiveSSO(File.ReadAllText(args[8]).Trim()));
            Run("InitSLO", () => login.InitSLO(args[4]));
            return 0;
        }
    }
}
