// Stand-in of the Unity engine for this build (not Unity's code): Localization package (selected locale, string database).
using System;
using System.Threading.Tasks;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) { Code = code; }
        public override string ToString() => Code;
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier(code) };
        public override string ToString() => Identifier.Code;
    }
}

namespace UnityEngine.Localization.Tables
{
    public class StringTableEntry
    {
        public string Value { get; set; }
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings, DontUseFallback, UseFallback }

    // The selected locale starts as "ja"; setting another one raises SelectedLocaleChanged.
    public class LocalizationSettings
    {
        private static readonly LocalizationSettings instance = new LocalizationSettings();
        private static Locale selected = Locale.CreateLocale("ja");

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                if (ReferenceEquals(selected, value)) return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        // Nothing loads in the background here: initialization is always complete.
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
            => new AsyncOperationHandle<LocalizationSettings>(instance);

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    // String tables are engine assets, absent from this build: every entry is missing (Entry null).
    public class LocalizedStringDatabase
    {
        public struct TableEntryResult
        {
            public StringTableEntry Entry { get; }
        }

        public TableEntryResult GetTableEntry(string tableReference, string tableEntryReference, Locale locale = null,
            FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings) => default;
    }
}
