/*
 * Maps the selected Unity Localization locale to the Language enum by parsing its code
 * case-insensitively. It falls back to Language.ja when no locale is set or the code names no enum
 * member.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public static class LocalizationExt
{
	public static Language CurrentLang {
		get{
			if(LocalizationSettings.SelectedLocale != null) {
				if(System.Enum.TryParse(LocalizationSettings.SelectedLocale.Identifier.Code, true, out Language ret)) {
					return ret;
				}
			}
			return Language.ja;
		}
		set{
			// The setter starts the async change without awaiting it, so the new locale may not be
			// ready when the setter returns.
			ChangeSelectedLocale(value);
		}
	}

	private static async Task ChangeSelectedLocale(Language locale)
	{
		LocalizationSettings.SelectedLocale = Locale.CreateLocale(locale.ToString());
		await LocalizationSettings.InitializationOperation.Task;
	}
}
