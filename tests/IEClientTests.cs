using System;
using System.Linq;
using Aras.Innovator;
using Microsoft.Win32;
using SHDocVW;
using Xunit;

namespace Tests
{
    public class IEClientTests
    {
        const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        const string Main = @"SOFTWARE\Microsoft\Internet Explorer\Main";
        static readonly string[,] Values = { { InternetSettings, "SyncMode5" }, { Main, "AllowWindowReuse" }, { Main, "TabProcGrowth" } };
        // Keys the tests make and remove, found once before any test made them.
        // Mono opens HKCU\Software even when it is absent (as an empty key), so what is removed lies below it.
        static readonly string[] Created = new[] { FirstMissing(InternetSettings), FirstMissing(Main) }.Where(k => k != null).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        // The steps Start takes under its mutex (IEClient.cs:369-396), against Mono's registry seeded with the user's
        // values; the browser's own process can't be counted here (user32), so RestartIsRequired is left out.
        static void BackupApplyRestore(SpecialIE6Settings settings, int?[] users, int?[] applied, int?[] restored)
        {
            int?[] before = Read();
            try
            {
                Write(users);
                settings.RequiredSyncMode5 = SyncMode5.EveryVisit;
                settings.BackupCurrent();
                settings.ApplyRequired();
                Assert.Equal(applied, Read());
                settings.RestoreOriginal();
                Assert.Equal(restored, Read());
            }
            finally
            {
                Write(before);
                foreach (string key in Created)
                    Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void I3_IE8SettingsAreAppliedAndTheUsersPutBack()
        {
            // SyncMode5 Automatically and TabProcGrowth absent: both come back as they were; window reuse stays denied.
            BackupApplyRestore(new SpecialIE8Settings(), new int?[] { 4, 1, null }, new int?[] { 3, 0, 0 }, new int?[] { 4, 0, null });
        }

        [Fact]
        public void I3_IE7SettingsDeleteAnAbsentSyncMode5AgainAndLeaveTabProcGrowth()
        {
            BackupApplyRestore(new SpecialIE7Settings(), new int?[] { null, null, 1 }, new int?[] { 3, 0, 1 }, new int?[] { null, 0, 1 });
        }

        [Fact]
        public void I5_ScriptSizesMovesShowsBarsAndClosesTheMainWindow()
        {
            InternetExplorerClass browser = new InternetExplorerClass();
            // As Start hands it back after a restart (IEClient.cs:411); hooking its events needs COM connection points.
            IInnovatorMainWindowComIncoming window = new InnovatorMainWindow(browser, true);
            Assert.Equal("1", browser.GetProperty("good"));
            window.Left = 10; window.Top = 20; window.Width = 800; window.Height = 600;
            window.MenuBar = false; window.StatusBar = false; window.ToolBar = false;
            Assert.Equal(new[] { 10, 20, 800, 600, 0 }, new[] { browser.Left, browser.Top, browser.Width, browser.Height, browser.ToolBar });
            Assert.False(browser.MenuBar || browser.StatusBar || window.MenuBar || window.StatusBar || window.ToolBar);
            Assert.Equal(new[] { 10, 20, 800, 600 }, new[] { window.Left, window.Top, window.Width, window.Height });
            browser.ToolBar = 2;
            Assert.True(window.ToolBar);
            Assert.True(window.NewProcessWasSpawn);
            Assert.Contains(browser, new ShellWindows().Cast<object>());
            window.Close();
            Assert.DoesNotContain(browser, new ShellWindows().Cast<object>());
        }

        static string FirstMissing(string path)
        {
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string key = string.Join("\\", parts, 0, i);
                using (RegistryKey found = Registry.CurrentUser.OpenSubKey(key))
                    if (found == null) return key;
            }
            return null;
        }

        static int?[] Read()
        {
            int?[] result = new int?[Values.GetLength(0)];
            for (int i = 0; i < result.Length; i++)
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Values[i, 0]))
                    result[i] = key == null ? null : key.GetValue(Values[i, 1]) as int?;
            return result;
        }

        static void Write(int?[] values)
        {
            for (int i = 0; i < values.Length; i++)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Values[i, 0]))
                {
                    if (values[i] == null) key.DeleteValue(Values[i, 1], false);
                    else key.SetValue(Values[i, 1], values[i].Value, RegistryValueKind.DWord);
                }
        }
    }
}
