/*
 * Builds settings from an older registry location and repairs the site lists. ReadOldSettings
 * returns null when there is no old key. Otherwise each field takes its registry value or a
 * default, with titles and URLs read as two separate lists. Normalize then makes the two lists the
 * same length with at least one site. ParseCommaText reads the older comma-text form of those
 * lists.
 */
using System;
using System.Collections.Generic;
using Ixsavik.Shared;

namespace WebsiteVisitor
{
    internal sealed partial class WebsiteVisitorSettings
    {
        private const string OldRegistryKeyName = "WebsiteVisitor";

        internal void Normalize()
        {
            // Titles drive the length. With 3 titles and 1 URL, two "about:blank" URLs are added.
            // With 1 title and 3 URLs, RemoveRange(1, 2) drops the extra URLs.
            SiteTitles ??= [];
            SiteUrls ??= [];
            while (SiteUrls.Count < SiteTitles.Count)
            {
                SiteUrls.Add("about:blank");
            }

            if (SiteUrls.Count > SiteTitles.Count)
            {
                SiteUrls.RemoveRange(SiteTitles.Count, SiteUrls.Count - SiteTitles.Count);
            }

            // An empty list becomes one "New" / "about:blank" site, the same defaults SiteEntry
            // uses.
            if (SiteTitles.Count == 0)
            {
                SiteTitles.Add("New");
                SiteUrls.Add("about:blank");
            }
        }

        private static WebsiteVisitorSettings ReadOldSettings()
        {
            using var root = LegacySettingsMigration.OpenOldRegistryKey(OldRegistryKeyName);
            // Callers must handle null, which means there is nothing to migrate.
            if (root is null) return null;

            // Either subkey may be missing and come back null. ReadStringList handles a null key
            // through the null-conditional GetValue.
            using var settings = root.OpenSubKey("Settings");
            using var sites = root.OpenSubKey("Sites");
            return new WebsiteVisitorSettings
            {
                ViewMode = LegacySettingsMigration.ReadInt(settings, "ViewMode", 2),
                ProgressBarPosition = LegacySettingsMigration.ReadInt(settings, "ProgressBar", 2),
                AddressBarMode = LegacySettingsMigration.ReadInt(settings, "AddressBar", 1),
                HintProgressbar = LegacySettingsMigration.ReadBool(settings, "HintProgressBar", true),
                HintBrowserSelection = LegacySettingsMigration.ReadBool(settings, "HintBrowserSelection", true),
                TimerRefreshEnabled = LegacySettingsMigration.ReadBool(settings, "TimerRefreshEnabled", false),
                TimerCycleEnabled = LegacySettingsMigration.ReadBool(settings, "TimerCycleEnabled", false),
                TimerRefreshInterval = LegacySettingsMigration.ReadInt(settings, "TimerRefreshInterval", 120),
                TimerCycleInterval = LegacySettingsMigration.ReadInt(settings, "TimerCycleInterval", 10),
                SiteTitles = ReadStringList(sites, "Titles", "New"),
                SiteUrls = ReadStringList(sites, "Urls", "about:blank"),
                MainWindow = LegacySettingsMigration.ReadWindowPosition(root, "MainWindow"),
                SetupWindow = LegacySettingsMigration.ReadWindowPosition(root, "SetupWindow"),
            };
        }

        // Reads a multi-string value, or a comma text as an older version may
        // have written it; falls back to the given comma text.
        private static List<string> ReadStringList(Microsoft.Win32.RegistryKey key, string name,
            string defaultCommaText)
        {
            // A missing value, a null key, or any value type other than string or string array
            // falls through to the default text.
            var value = key?.GetValue(name);
            return value switch
            {
                string[] lines => [.. lines],
                string commaText => ParseCommaText(commaText),
                _ => ParseCommaText(defaultCommaText),
            };
        }

        // Splits a comma text. Quoted fields may hold commas, white space and
        // doubled quotes; unquoted fields end at a comma or white space. White
        // space (space, tab, new line...) around each separator is ignored.
        internal static List<string> ParseCommaText(string text)
        {
            // Characters 1 through 32 count as blank. '\0' does not, so it is kept as field
            // content.
            static bool IsBlank(char c) => c is > '\0' and <= ' ';

            var result = new List<string>();
            var i = 0;
            while (i < text.Length && IsBlank(text[i])) i++;
            while (i < text.Length)
            {
                var field = new System.Text.StringBuilder();
                // A doubled quote adds one quote to the field. A single quote closes it, and an
                // unterminated quote runs to the end of the text. For example, "a ""b""", c gives
                // a "b" and c.
                if (text[i] == '"')
                {
                    i++;
                    while (i < text.Length)
                    {
                        if (text[i] == '"')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '"')
                            {
                                field.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        field.Append(text[i++]);
                    }
                }
                else
                {
                    // A blank ends an unquoted field, so a b gives two fields.
                    while (i < text.Length && text[i] != ',' && !IsBlank(text[i]))
                    {
                        field.Append(text[i++]);
                    }
                }
                // Empty fields are kept: ",x" gives "" and "x". A trailing comma adds nothing, so
                // "a," gives only "a".
                result.Add(field.ToString());

                while (i < text.Length && IsBlank(text[i])) i++;
                // A run of blanks with no comma also separates fields. Empty text gives an empty
                // list.
                if (i < text.Length && text[i] == ',')
                {
                    i++;
                    while (i < text.Length && IsBlank(text[i])) i++;
                }
            }
            return result;
        }
    }
}
