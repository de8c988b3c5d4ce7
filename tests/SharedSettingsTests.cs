/*
 * Tests that the language and skin settings readers return defaults while their registry key is
 * absent, then pick up values written under that key and raise change events for them. Each test
 * clears the key, builds the reader, checks defaults, writes values with CreateSubKey and waits on
 * a BlockingCollection that its event handlers fill. The finally block deletes the key again, so
 * no test's values reach another test.
 */
using Gigabyte.MultiLanguage;
using Gigabyte.SkinColor;
using Gigabyte.WinRegistry;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using Xunit;

namespace DualBiosRescue.Tests
{
    public class SharedSettingsTests
    {
        /// <summary>
        /// Bounds each wait for an event, so a missing event fails its assertion after ten seconds
        /// instead of hanging the test.
        /// </summary>
        private static readonly TimeSpan EventTimeout = TimeSpan.FromSeconds(10);

        /// <summary>The shared settings' key, emptied: Mono keeps the registry in files of its own.</summary>
        private static string SettingsKey(string productName)
        {
            string parentSubKey, subKey;
            // Only subKey is used; passing false below means an absent key is not an error.
            RegistryGigabyteKeyPath.Get(productName, true, out parentSubKey, out subKey);
            Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
            return subKey;
        }

        [Fact]
        public void MultiLanguagePathReadsTheStoredLanguageAndRaisesItsChange()
        {
            string subKey = SettingsKey(MultiLanguagePath.PRODUCT_NAME);
            try
            {
                using (var path = new MultiLanguagePath())
                {
                    // Handlers may run on another thread; the collection queues each event until
                    // TryTake takes it, so an event raised before the wait is not lost.
                    var changes = new BlockingCollection<MultiLanguageChangedEventArgs>();
                    path.MultiLanguageChanged += (s, e) => changes.Add(e);
                    string language;
                    path.GetLanguage(out language);
                    // With the key deleted, nothing is stored, so this is the reader's default.
                    Assert.Equal("eng", language);

                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
                    {
                        key.SetValue(MultiLanguagePath.VALUE_LANGUAGE, "cht");
                    }
                    MultiLanguageChangedEventArgs changed;
                    // The event's arguments are not inspected; the stored language is read again
                    // instead.
                    Assert.True(changes.TryTake(out changed, EventTimeout));
                    path.GetLanguage(out language);
                    Assert.Equal("cht", language);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
            }
        }

        [Fact]
        public void GuiSkinInfoReadsTheStoredSkinAndRaisesEachChange()
        {
            string subKey = SettingsKey(GuiSkinInfo.PRODUCT_NAME);
            try
            {
                using (var skin = new GuiSkinInfo())
                {
                    var colors = new BlockingCollection<GuiAccentColors>();
                    var themes = new BlockingCollection<AppThemeTypes>();
                    skin.GuiAccentColorChanged += (s, e) => colors.Add(e.AccentColor);
                    skin.GuiAppThemeChanged += (s, e) => themes.Add(e.AppTheme);
                    GuiAccentColors color;
                    AppThemeTypes theme;
                    MotherboardProductTypes board;
                    skin.GetColor(out color);
                    skin.GetAppTheme(out theme);
                    skin.GetMotherboardType(out board);
                    Assert.Equal(GuiAccentColors.Blue, color);
                    Assert.Equal(AppThemeTypes.Default, theme);
                    // No board value is ever written here, so only this default is checked.
                    Assert.Equal(MotherboardProductTypes.UNKNOWN, board);

                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey))
                    {
                        key.SetValue(GuiSkinInfo.VALUE_ACCENT_COLOR, (int)GuiAccentColors.Orange, RegistryValueKind.DWord);
                        key.SetValue(GuiSkinInfo.VALUE_APP_THEME, (int)AppThemeTypes.Dark, RegistryValueKind.DWord);
                    }
                    // These reads are checked before any event is awaited.
                    skin.GetColor(out color);
                    skin.GetAppTheme(out theme);
                    Assert.Equal(GuiAccentColors.Orange, color);
                    Assert.Equal(AppThemeTypes.Dark, theme);

                    GuiAccentColors changedColor;
                    AppThemeTypes changedTheme;
                    // Colors and themes go to separate collections, so the order of the two events
                    // does not matter.
                    Assert.True(colors.TryTake(out changedColor, EventTimeout));
                    Assert.Equal(GuiAccentColors.Orange, changedColor);
                    Assert.True(themes.TryTake(out changedTheme, EventTimeout));
                    Assert.Equal(AppThemeTypes.Dark, changedTheme);
                }
            }
            finally
            {
                // Runs even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
            }
        }
    }
}
