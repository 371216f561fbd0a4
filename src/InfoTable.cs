/*
 * Per-key table of localized names and descriptions. It loads lazily from the text resource named
 * "_" plus the key type's name, and rebuilds whenever the selected locale changes. Each key's
 * strings come from MessageTextLoader.LoadHints: the first two lines are the default name and
 * description, and lines three and four are used for English.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.TextCore.Text;

public class InfoData {
	public readonly string name;
	public readonly string description;

	public InfoData(string name, string description){
		this.name = name;
		this.description = description;
	}
}

public class InfoTable<KEY> : SingletonBehaviour<InfoTable<KEY>>
	where KEY : struct
{
	private Dictionary<KEY, InfoData> infos = null;

	public InfoTable() : base()
	{
		// Subscribing here ties the handler to the single instance that SingletonBehaviour
		// constructs.
		LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
	}

	private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
	{
		Setup();
	}

	public InfoData GetInfo(KEY key)
	{
		if(infos == null){
			Setup();
		}
		// A key missing from the file throws KeyNotFoundException.
		return infos[key];
	}

	private void Setup()
	{
		infos = new Dictionary<KEY, InfoData>();
		string filename = GetFilename(typeof(KEY));
		if(filename == null) {
			return;
		}

		// 日英
		foreach(var pair in MessageTextLoader.LoadHints<KEY>(filename))
		{
			var index = 0;
			if(LocalizationExt.CurrentLang == Language.en){ index = 2; }
			// With fewer than four lines English falls back to the first pair; for [name, desc],
			// index 2 gives 3 >= 2, so index 0.
			if(index+1 >= pair.Value.Length){ index = 0; }

			var info = new InfoData(pair.Value[index], pair.Value[index+1]);
			infos.Add(pair.Key, info);
		}
	}

	private string GetFilename(Type type)
	{
		return "_" + type.Name;
	}
}
