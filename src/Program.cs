/*
 * Sets up a Windows event log and event source for the application, with a console dialogue in
 * German. Main first checks membership in the Administrators role; without it, the program starts
 * a second copy of itself through the elevation prompt and exits. With it, an optional first
 * argument "deleteevent" removes the existing log, and CreateEventLog then creates the source if
 * needed, caps the log size and writes a welcome entry. Every failure is reported on the console
 * instead of ending the program with an exception.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace InstallerConsole
{
    class Program
    {
        /// <summary>
        /// Size limit in kilobytes for the log: 10240 KB is 10 MB.
        /// </summary>
        private const int LogMaximumKilobytes = 10240;
        private const string LogName = "AIC";
        private const string SourceName = "AIC";

        static void Main(string[] args)
        {
            Console.WriteLine("+++ Alarm-Info-Center +++");
            Console.WriteLine();

            if (!IsAdministrator())
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The "runas" verb only takes effect when the start goes through the shell.
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = Environment.CurrentDirectory;
                startInfo.FileName = Assembly.GetExecutingAssembly().Location;
                startInfo.Verb = "runas";
                if (args != null && args.Length > 0)
                {
                    // Only the first argument is passed on, and any others are dropped.
                    startInfo.Arguments = args[0];
                }

                try
                {
                    // This process does not wait for the elevated copy, so its own run ends right
                    // after the start.
                    Process.Start(startInfo);
                }
                catch
                {
                    Console.WriteLine("Sie benötigen Administratorrechte um die Windows Ereignisanzeige zu konfigurieren.");
                    Console.ReadKey();
                    return;
                }
            }
            else
            {
                // Lowering the case makes "DeleteEvent" or "DELETEEVENT" select deletion too.
                bool deleteEvent = (args != null && args.Length > 0 && args[0].ToLower() == "deleteevent");
                CreateEventLog(deleteEvent);
                Console.WriteLine("Drücken Sie eine beliebige Taste um die Installation abzuschließen.");
                Console.ReadKey();
            }
        }

        private static bool IsAdministrator()
        {
            // Starts as false, so a failed check counts as non-admin and leads to a relaunch.
            bool isAdmin = false;

            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception e)
            {
                Console.WriteLine("Die Rechte des aktuellen Users konnten nicht geprüft werden.");
                Console.WriteLine(e.Message);
            }

            return isAdmin;
        }

        private static void CreateEventLog(bool deleteLog)
        {
            // Deletion comes first so the steps below can create the log anew, and a failed
            // deletion still lets setup continue.
            if (deleteLog)
            {
                try
                {
                    EventLog.Delete(LogName);
                    Console.WriteLine("Das Protokoll " + LogName + " wurde gelöscht.");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Das Protokoll " + LogName + " konnte nicht gelöscht werden.");
                    Console.WriteLine(e.Message);
                }

                Console.WriteLine();
            }

            Console.WriteLine("Windows Ereignisanzeige wird geprüft...");

            try
            {
                // A source that already exists is kept, so rerunning the program does not fail on
                // creation.
                if (EventLog.SourceExists(SourceName))
                {
                    Console.WriteLine("Anwendungsprotokoll " + LogName + " existiert bereits.");
                }
                else
                {
                    EventLog.CreateEventSource(SourceName, LogName);
                    Console.WriteLine("Anwendungsprotokoll " + LogName + " wurde erstellt.");
                }

                using (EventLog eventLog = new EventLog(LogName))
                {
                    eventLog.Source = SourceName;
                    eventLog.MaximumKilobytes = LogMaximumKilobytes;

                    // The overflow policy is only rewritten when it differs from
                    // overwrite-as-needed.
                    if (eventLog.OverflowAction != OverflowAction.OverwriteAsNeeded)
                    {
                        eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
                    }

                    eventLog.WriteEntry("Welcome to Alarm-Info-Center!");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Es ist ein Fehler beim Erstellen des Protokolls der Ereignisanzeige aufgetreten.");
                Console.WriteLine(e.Message);
            }

            Console.WriteLine();
        }
    }
}
