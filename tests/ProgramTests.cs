/*
 * Runs the built InstallerConsole executable as a child process and checks its German console
 * output. Each run points Mono's event log at a fresh temporary directory through
 * MONO_EVENTLOG_TYPE. Dispose removes every such directory afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstallerConsole.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Every directory created by NewStore, deleted recursively in Dispose.
        /// </summary>
        private readonly List<string> stores = new List<string>();

        private string NewStore()
        {
            string store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(store);
            stores.Add(store);
            return store;
        }

        public void Dispose()
        {
            foreach (string store in stores)
            {
                Directory.Delete(store, true);
            }
        }

        private static string Run(string store, string argument = "")
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallerConsole.exe"), argument);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            // "local:" plus a path selects Mono's file-based event log in that directory, so runs
            // stay off the machine's real logs and each test starts empty.
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + store;

            using (Process process = Process.Start(startInfo))
            {
                // Closing stdin at once gives the program end of input if it reads. Output is read
                // fully before WaitForExit so a full pipe cannot stall the child.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void InstallCreatesTheLogOnceAndReportsItAfterwards()
        {
            string store = NewStore();

            Assert.Contains("Anwendungsprotokoll AIC wurde erstellt.", Run(store));
            // The created log shows up as a subdirectory named after it inside the store.
            Assert.True(Directory.Exists(Path.Combine(store, "AIC")));
            Assert.Contains("Anwendungsprotokoll AIC existiert bereits.", Run(store));
        }

        [Fact]
        public void DeleteEventDeletesTheLogInAnyCaseAndInstallsEvenWhenTheDeleteFails()
        {
            string store = NewStore();
            Run(store);

            string reinstall = Run(store, "DeleteEvent");
            Assert.Contains("Das Protokoll AIC wurde gelöscht.", reinstall);
            Assert.Contains("Anwendungsprotokoll AIC wurde erstellt.", reinstall);

            // A fresh store holds no AIC log, so the delete fails. The lowercase argument shows
            // the switch still matches.
            string failedDelete = Run(NewStore(), "deleteevent");
            Assert.Contains("Das Protokoll AIC konnte nicht gelöscht werden.", failedDelete);
            Assert.Contains("Anwendungsprotokoll AIC wurde erstellt.", failedDelete);
        }
    }
}
