/*
 * Converts lists of structs to and from comma-separated text. The header row holds the lowercased
 * field names, and each row holds the field values in invariant culture. Both directions share the
 * column list from Columns, so file columns must follow field declaration order. Deserialize logs
 * an error and returns null when the header's count or names differ.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class CsvSerializer
{
	public static string Serialize<T>(List<T> lines) where T : struct
	{
		var members = Columns(typeof(T));

		// Header row; for example, fields Id and Name give "id,name".
		var content = string.Join(",", Array.ConvertAll(members, f => f.Name.ToLower()));
		foreach( T line in lines){
			content += "\n";
			content += string.Join(",", Array.ConvertAll(members, f =>{
				object value = f.GetValue(line);
				// Strings and enums are written as they are. Other values are converted to the
				// field type and printed in invariant culture, so 1.5f becomes "1.5" in any
				// locale.
				if(value == null){ return ""; }
				if(value is string ret){ return ret; }
				if(value is System.Enum enm){ return enm.ToString(); }

				Type type = f.FieldType;
				return Convert.ToString(Convert.ChangeType(value, type, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			}));
		}

		return content;
	}

	public static List<T> Deserialize<T>(string fullCsv) where T : struct
	{
		var members = Columns(typeof(T));

		// Splitting on both \n and \r with RemoveEmptyEntries handles CRLF and drops blank lines,
		// so the first remaining line is the header.
		var lines = fullCsv.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		var header = lines[0].Split(',');

		if(header.Length != members.Length) {
			Debug.LogError("invalid header column");
			return null;
		}
		for(int i=0;i<members.Length;i++){
			// Names are compared case-insensitively, matching the lowercased header that Serialize
			// writes.
			if(header[i].ToLower() != members[i].Name.ToLower()) {
				Debug.LogError($"invalid header name: {header[i]} != {members[i].Name}");
				return null;
			}
		}
		var contents = new List<T>();

		foreach( var line in lines[1..] ) {
			// Cells are split on every comma with no quoting, so text values must not contain
			// commas.
			var attr = line.Split(',');

			// The struct is boxed so FieldInfo.SetValue changes this one boxed copy, which is
			// unboxed once all fields are set.
			object obj = Activator.CreateInstance(typeof(T));
			for(int i=0;i<members.Length;i++){
				var member = members[i];
				// For a Nullable<X> field the cell is parsed as X, and an empty cell becomes null.
				var nullType = Nullable.GetUnderlyingType(member.FieldType);
				if(nullType != null) {
					member.SetValue(obj, ConvertValue(attr[i], nullType, true) );
				} else {
					member.SetValue(obj, ConvertValue(attr[i], member.FieldType));
				}
			}

			contents.Add((T)obj);
		}

		return contents;
	}

	// Columns are the instance fields, public and private, in declaration order; static fields
	// and compiler-made backing fields are not columns.
	private static System.Reflection.FieldInfo[] Columns(Type type) => Array.FindAll(
		type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance),
		f => !f.IsDefined(typeof(CompilerGeneratedAttribute), false));

	private static object ConvertValue(string str, Type type, bool nullable = false)
	{
		// Nullable fields turn an empty cell into null.
		if(nullable && str == "")
			return null;

		if(type.IsEnum) {
			// Enum names parse case-insensitively, so they read back what Enum.ToString wrote.
			return Enum.Parse(type, str, true);
		}

		return Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
	}
}
