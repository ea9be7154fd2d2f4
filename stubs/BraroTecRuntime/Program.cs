// Stand-in for BraroTecRuntime.exe, the product's packaged GUI runtime, a host program that
// can't be had here. It echoes what the launcher hands it (arguments on stdout, the BRAROTEC_*
// variables on stderr) and exits with 0, or with the code in BRAROTEC_STUB_EXIT_CODE.
using System;
using System.Collections;
using System.Globalization;

namespace BraroTec.Stubs.Runtime
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.Out.WriteLine("BraroTecRuntime stand-in started");
            for (int index = 0; index < args.Length; index++)
            {
                Console.Out.WriteLine("arg[" + index.ToString(CultureInfo.InvariantCulture) + "]=" + args[index]);
            }
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                string name = Convert.ToString(variable.Key, CultureInfo.InvariantCulture);
                if (name.StartsWith("BRAROTEC_", StringComparison.Ordinal))
                {
                    Console.Error.WriteLine(name + "=" + variable.Value);
                }
            }
            int exitCode;
            string requested = Environment.GetEnvironmentVariable("BRAROTEC_STUB_EXIT_CODE");
            return Int32.TryParse(requested, NumberStyles.Integer, CultureInfo.InvariantCulture, out exitCode) ? exitCode : 0;
        }
    }
}
