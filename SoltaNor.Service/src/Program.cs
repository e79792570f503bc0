using SoltaNor.Core;
using SoltaNor.Service.Properties;
using System.Globalization;
using System.Threading;

namespace SoltaNor.Service
{
    /// <summary>
    /// main class of the application
    /// </summary>
    class Program
    {
        /// <summary>
        /// the console core object
        /// </summary>
        public static ConsoleCore cc;

        /// <summary>
        /// main method of the application
        /// </summary>
        /// <param name="args">arguments</param>
        static void Main(string[] args)
        {
            // get startup parameter
            StartupSettings ss = new StartupSettings();

            // do localization if required
            LocalizeCurrentThread(ss);

            // write app header
            if (!ss.NoUI)
            {
                // The header comes after localization so that it and every later resource string
                // appear in the requested language.
                CON.WL();
                CON.Header();
            }

            // show error msg
            if (ss.HasParseError)
            {
                // Parse errors are shown even with NoUI set, because CON.ERRL is not guarded by
                // it.
                CON.ERRL(ss.ParseErrorMsg);
            }

            // show help test
            if (ss.HelpText)
            {
                CON.Help();
            }

            // show app info
            if (ss.Info)
            {
                CON.Info();
            }

            // show startup settings
            if (ss.ShowSettings)
            {
                CON.Headline(Resources.Settings_Head);
                CON.WL(ss.ToString());
            }

            // settings with invalid combination lead to halting before initialization
            bool halt =
                ss.HelpText ||
                ss.StartupFile == null ||
                ss.HasParseError;

            // startup has been properly configured
            if (!halt)
            {
                // write invitation for initialization
                if (!ss.NoUI) CON.StartUp();

                // console core
                cc = new ConsoleCore(ss);

                // init node editor
                if (cc.Initialize())
                {
                    // writes a line that indicates that the nodeEditor has started up
                    if (!ss.NoUI) CON.WL(Resources.Bootup_Finished);

                    // run node editor
                    cc.Run();
                }

                // shut down node editor gracefully, also after a failed initialization
                cc.Dispose();
            }
            // something unusual has occured
            else
            {
                // startup error
                if (!ss.NoUI)
                {
                    // The hint is offered only when the user asked for no output. This leaves a
                    // missing startup file or a parse error as the reasons for halting.
                    if (!ss.HelpText && !ss.Info && !ss.ShowSettings)
                    {
                        CON.WL(Resources.OfferHelp);
                    }
                    CON.Footer();
                }
            }
        }

        /// <summary>
        /// if the startup settings request it, the relevant culture info will be set to current thread
        /// </summary>
        /// <param name="ss">startup settings</param>
        private static void LocalizeCurrentThread(StartupSettings ss)
        {
            // Without an override, the culture inherited from the system is used unchanged.
            if (ss.LocalizationOverride == null)
            {
                return;
            }

            CultureInfo ci;
            try
            {
                // An unknown name throws CultureNotFoundException. The error is reported, the
                // thread keeps its default culture and startup continues.
                ci = CultureInfo.GetCultureInfo(ss.LocalizationOverride);
            }
            catch (CultureNotFoundException)
            {
                // write error to console
                CON.ERR(Resources.ProgramLocalizationFailed);

                // leave method
                return;
            }

            // Both cultures are set. CurrentCulture affects date and number formatting, and
            // CurrentUICulture selects the resource strings, because Resources.Culture is never
            // assigned and lookups fall back to the thread's UI culture.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
