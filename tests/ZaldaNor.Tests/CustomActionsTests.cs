using Microsoft.Win32;
using Xunit;

namespace ZaldaNor.Tests
{
    public class CustomActionsTests
    {
        private const string ITOOLS_KEY = @"Software\Evritor\Install History\iTools";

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

        [Fact]
        public void CompanionToolVersionRule()
        {
            RegistryKey found = Registry.LocalMachine.OpenSubKey(ITOOLS_KEY);
            object before = found == null ? null : found.GetValue(null);
            // The topmost key of the path that is not there yet, and is removed at the end.
            string missing = null;
            for (string path = ITOOLS_KEY; path.Contains(@"\") && Registry.LocalMachine.OpenSubKey(path) == null;
                 path = path.Substring(0, path.LastIndexOf('\\')))
            {
                missing = path;
            }
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(ITOOLS_KEY, false);
                Assert.False(CustomActions.CheckIfiToolsIsInstalled());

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
    }
}
