/*
 * Tests two ZaldaNor custom actions against the real registry: the companion tool version check is
 * called directly, while CloseEPackFWTool runs in a child process through msiexec.exe under mono.
 * Each test records the registry state it finds first. Its finally block then deletes the topmost
 * key it created, or restores the earlier default value.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ZaldaNor.Tests
{
    public class CustomActionsTests
    {
        private const string ITOOLS_KEY = @"Software\Evritor\Install History\iTools";
        // The key as the 32-bit registry view shows it: under Wow6432Node on a 64-bit Windows, at this
        // path on a 32-bit one and under Mono, which has one view.
        private const string SETTINGS_KEY = @"SOFTWARE\Evritor\EvritorFirmwareManagementTool";

        /// <summary>
        /// A null version deletes the key's default value instead of writing one, and no error is
        /// raised if that value is already absent.
        /// </summary>
        private static void SetiToolsVersion(object version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ITOOLS_KEY))
            {
                if (version != null)
                {
                    key.SetValue("", version);
                }
                else
                {
                    key.DeleteValue("", false);
                }
            }
        }

        /// <summary>
        /// The topmost key of the path that is not there yet, for a test to remove at its end.
        /// </summary>
        private static string TopmostMissingKey(string key)
        {
            // Trims the last segment while the path still has a backslash and fails to open. For
            // example, if only Software\Evritor exists, this returns Software\Evritor\Install
            // History. It returns null when the full key already exists.
            string missing = null;
            for (string path = key; path.Contains(@"\") && Registry.LocalMachine.OpenSubKey(path) == null;
                 path = path.Substring(0, path.LastIndexOf('\\')))
            {
                missing = path;
            }
            return missing;
        }

        [Fact]
        public void CompanionToolVersionRule()
        {
            RegistryKey found = Registry.LocalMachine.OpenSubKey(ITOOLS_KEY);
            // GetValue(null) reads the default value, so before is null both when the key is
            // absent and when it has no default value.
            object before = found == null ? null : found.GetValue(null);
            string missing = TopmostMissingKey(ITOOLS_KEY);
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(ITOOLS_KEY, false);
                Assert.False(CustomActions.CheckIfiToolsIsInstalled());

                // Versions 9.85 and above count as installed; 9.84, 9.0 and 9 do not.
                foreach (var version in new[] { "10.0", "9.99", "9.85" })
                {
                    SetiToolsVersion(version);
                    Assert.True(CustomActions.CheckIfiToolsIsInstalled(), version);
                }
                foreach (var version in new[] { "9.84", "9.0", "9" })
                {
                    SetiToolsVersion(version);
                    Assert.False(CustomActions.CheckIfiToolsIsInstalled(), version);
                }
            }
            finally
            {
                // If part of the path was created here, the whole new branch goes; otherwise the
                // earlier default value is written back, or deleted if there was none.
                if (missing != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(missing, false);
                }
                else
                {
                    SetiToolsVersion(before);
                }
            }
        }

        /// <summary>
        /// Runs one action through the Windows Installer stand-in; returns its exit code and output.
        /// </summary>
        private static Tuple<int, string> RunAction(string entryPoint)
        {
            // The exit code is 0 only when the action returns Success, and the output ends with
            // the result's name.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "msiexec.exe") + "\" " + entryPoint)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process msiexec = Process.Start(start))
            {
                // Reading to the end before WaitForExit keeps a full output pipe from blocking the
                // child process.
                string output = msiexec.StandardOutput.ReadToEnd();
                msiexec.WaitForExit();
                return Tuple.Create(msiexec.ExitCode, output);
            }
        }

        [Fact]
        public void CloseToolActionEndsTheToolAndRemovesItsSettings()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string tool = Path.Combine(folder, "EvritorFirmwareManagementTool");
            Directory.CreateDirectory(folder);
            // A copy of sleep named like the tool gives the action processes to end, and two
            // copies check that it ends more than one.
            File.Copy("/bin/sleep", tool);
            var running = new[]
            {
                Process.Start(new ProcessStartInfo(tool, "60") { UseShellExecute = false }),
                Process.Start(new ProcessStartInfo(tool, "60") { UseShellExecute = false })
            };
            string missing = TopmostMissingKey(SETTINGS_KEY);
            // The settings key is created so the action has a key to remove.
            Registry.LocalMachine.CreateSubKey(SETTINGS_KEY).Close();
            try
            {
                Tuple<int, string> run = RunAction("CloseEPackFWTool");
                Assert.Contains("Begin  CloseEPackFWTool CustomAction", run.Item2);
                Assert.EndsWith("Success", run.Item2.Trim());
                Assert.Equal(0, run.Item1);
                foreach (Process proc in running)
                {
                    // Each copy would sleep 60 seconds, so exiting within 10 seconds shows the
                    // action ended it.
                    Assert.True(proc.WaitForExit(10000));
                }
                Assert.Null(Registry.LocalMachine.OpenSubKey(SETTINGS_KEY));

                // Nothing running and no key: the action still succeeds.
                run = RunAction("CloseEPackFWTool");
                Assert.EndsWith("Success", run.Item2.Trim());
                Assert.Equal(0, run.Item1);
            }
            finally
            {
                // Survivors are killed so a failed assertion leaves no processes behind.
                foreach (Process proc in running)
                {
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
                if (missing != null)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(missing, false);
                }
                Directory.Delete(folder, true);
            }
        }
    }
}
