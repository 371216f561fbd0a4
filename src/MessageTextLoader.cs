/*
 * Parses a text resource into string blocks keyed by enum values. A line naming an enum member
 * starts a block, and the lines after it become that block's strings. ArraySplit groups lines for
 * any line classifier. LoadHints supplies the enum-header rule and an edit that drops each content
 * line's first character and turns backslash-n into a newline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public static class MessageTextLoader
{
	public static Dictionary<T, string[]> LoadHints<T>(string filename)
		where T : struct
	{
		var msgDict = new Dictionary<T, string[]>();

		var content = Util.LoadText("texts/"+filename);
		if(content == null) {
			// A missing file gives an empty dictionary rather than null.
			return msgDict;
		}

		return ArraySplit<T>(
			array: content.Replace("\r", "").Split('\n'),
			action: (line) => {
				if(line.StartsWith("\t")) {
					return null;
				}
				if(!Enum.TryParse(line, true, out T key)) {
					return null;
				}
				return (key, null);
			},
			edit: (edit) => edit.Remove(0, 1).Replace("\\n", "\n")
		);
	}


	public static Dictionary<T, string[]> ArraySplit<T>(string[] array, Func<string, (T,string)?> action, Func<string, string> edit = null)
		where T : struct
	{
		T? currentKey = null;
		var strList = new List<string>();
		var dic = new Dictionary<T, string[]>();

		// Running one step past the end flushes the last open block without needing a trailing
		// header.
		for(int i=0;i<=array.Length;i++) {
			(T,string)? ret = null;
			if(i < array.Length) {
				// Empty lines and lines starting with // are skipped everywhere, even inside a
				// block.
				if(array[i].Length <= 0 || array[i].StartsWith("//")) {continue;}
				ret = action( array[i] );
			}

			// A header closes the current block. For example, "Foo", "\tA", "\tB", "Bar" yields
			// Foo→[A,B] and Bar→[]; a repeated key throws in Dictionary.Add.
			if(i >= array.Length || ret != null)
			{
				if(currentKey != null) {
					dic.Add(currentKey.Value, strList.ToArray());
				}
				currentKey = ret?.Item1;
				strList.Clear();
				if(currentKey != null) {
					if(ret?.Item2 != null) {
						strList.Add(ret.Value.Item2);
					}
				}
				continue;
			}

			if(edit != null) {
				strList.Add(edit(array[i]));
			} else {
				strList.Add(array[i]);
			}
		}

		return dic;
	}
}
