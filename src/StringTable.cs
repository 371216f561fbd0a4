/*
 * Text helpers: Masked replaces every character with a mask character. StringTable.Value looks up
 * a localized entry and returns the entry name itself when none is found.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public static class StringExt
{
	public static string Masked(this string s, char mask = '?')
	{
		// For example, "abc".Masked() gives "???".
		return new string(mask, s.Length);
	}
}

public class StringTable
{
	public static string Value(string collectionName, string entryName)
	{
		var op = LocalizationSettings.StringDatabase.GetTableEntry(collectionName, entryName, null, UnityEngine.Localization.Settings.FallbackBehavior.UseProjectSettings);
		return op.Entry != null ? op.Entry.Value : entryName;
	}
}
