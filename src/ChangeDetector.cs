/*
 * Holds the last value and reports whether a new value differs from it, using the type's default
 * equality comparer.
 */
using System.Collections.Generic;

public class ChangeDetector<T>
{
	public T Value { get; private set; }

	public ChangeDetector(T def_value)
	{
		Value = def_value;
	}

	public bool Update(T new_value)
	{
		if(EqualityComparer<T>.Default.Equals(Value, new_value)) {
			return false;
		}
		Value = new_value;
		return true;
	}
}
