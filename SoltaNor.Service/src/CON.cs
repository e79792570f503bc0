using SoltaNor.Service.Properties;
using System;
using System.Linq;
using System.Text;

namespace SoltaNor.Service
{
    /// <summary>
    /// bundles fromquent console operations into one class for convenience
    /// </summary>
    internal static class CON
    {
        /// <summary>
        /// writes string to console
        /// </summary>
        /// <param name="text">text</param>
        public static void W(string text)
        {
            Console.Write(text);
        }

        /// <summary>
        /// writes line to console
        /// </summary>
        /// <param name="text">text</param>
        public static void WL(string text)
        {
            Console.WriteLine(text);
        }

        /// <summary>
        /// writes an empty line
        /// </summary>
        public static void WL()
        {
            Console.WriteLine();
        }

        /// <summary>
        /// writes an error text to console
        /// </summary>
        /// <param name="text">text</param>
        public static void ERR(string text)
        {
            // The previous colour is saved so that later output goes back to the user's console
            // colour instead of staying red.
            ConsoleColor current = Console.ForegroundColor;

            Console.ForegroundColor = ConsoleColor.Red;
            W(text);
            Console.ForegroundColor = current;
        }

        /// <summary>
        /// writes an error line to console
        /// </summary>
        /// <param name="text">text</param>
        public static void ERRL(string text)
        {
            ConsoleColor current = Console.ForegroundColor;
            
            Console.ForegroundColor = ConsoleColor.Red;
            WL(text);
            Console.ForegroundColor = current;
        }

        /// <summary>
        /// writes an empty error line
        /// </summary>
        public static void ERRL()
        {
            // Nothing visible is written, so the colour is left unchanged.
            WL();
        }

        /// <summary>
        /// write the app header to console
        /// </summary>
        public static void Header()
        {
            Console.WriteLine(Resources.Header);
            Console.Write(Resources.StartupTime + ": ");
            // DateTime.ToString() formats with the thread's current culture, so the timestamp
            // follows a --locale override, which Main applies before the header is written.
            Console.WriteLine(DateTime.Now.ToString());
            Console.WriteLine();
        }

        /// <summary>
        /// write the app footer to console
        /// </summary>
        public static void Footer()
        {
            Console.WriteLine();
            Console.WriteLine(Resources.Footer);
            Console.WriteLine();
        }

        /// <summary>
        /// write the app's help text to console
        /// </summary>
        public static void Help()
        {
            Console.WriteLine(Resources.file_HelpText);
            Console.WriteLine();
        }

        /// <summary>
        /// write the app info to console
        /// </summary>
        public static void Info()
        {
            // These are the runtime library, the node core library and this host, in the order
            // they are printed.
            System.Reflection.AssemblyName mscorlib = typeof(object).Assembly.GetName();
            System.Reflection.AssemblyName dncore = typeof(Core.IRuntime).Assembly.GetName();
            System.Reflection.AssemblyName dnconsole = typeof(Program).Assembly.GetName();

            Headline(Resources.Info_Head);
            Console.WriteLine("{0}: {1}", Resources.MaschineName, Environment.MachineName);
            Console.WriteLine("{0}: {1}", Resources.UserName, Environment.UserName);
            Console.WriteLine("{0}: {1}", Resources.OS, Environment.OSVersion);
            Console.WriteLine("{0}: {1}", Resources.Processors, Environment.ProcessorCount);

            // The first argument is only the simple name of the assembly, and it is used as the
            // label.
            Version(mscorlib.Name, mscorlib);
            Version(dncore.Name, dncore);
            Version(dnconsole.Name, dnconsole);

            Console.WriteLine();
        }

        /// <summary>
        /// write version to console
        /// </summary>
        /// <param name="a">assembly file name</param>
        /// <param name="n">assembly name</param>
        private static void Version(string a, System.Reflection.AssemblyName n)
        {
            // The version comes from the assembly name, not from the file version.
            Console.WriteLine("{0}: {1}", a, n.Version);
        }

        /// <summary>
        /// write headline to console
        /// </summary>
        /// <param name="txt">headline text</param>
        public static void Headline(string txt)
        {
            Console.Write(" ");
            Console.WriteLine(txt);
            StringBuilder sb = new StringBuilder();
            // The underline is two dashes longer than the text to cover the leading space. For
            // example, "Versions" (8 characters) gets 10 dashes. A null txt fails on Length.
            for (int i = 0; i < txt.Length + 2; i++)
            {
                sb.Append("-");
            }
            Console.WriteLine(sb.ToString());
        }

        /// <summary>
        /// writes a line that indicates that the nodeEditor has started up
        /// </summary>
        public static void StartUp()
        {
            Console.WriteLine(Resources.Bootup_Started);
        }
    }
}
