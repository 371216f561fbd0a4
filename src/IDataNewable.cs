/*
 * Decides whether a data object counts as new by using reflection to inspect its public fields
 * whose type implements IDataNewable, and recursing into each child's IsNew. A list extension
 * applies the same test to its elements, with an optional filter.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public interface IDataNewable
{
    public bool IsNew => IsChildNew(this);

    public static bool IsChildNew(object obj)
    {
        var fields = obj.GetType().GetFields();
        foreach (var field in fields)
        {
            if (typeof(IDataNewable).IsAssignableFrom(field.FieldType))
            {
                var child = field.GetValue(obj) as IDataNewable;
                // Null children are skipped, and the first new child ends the search.
                if (child is not null && child.IsNew)
                    return true;
            }
        }
        return false;
    }
}

public static class NewableListExtensions
{
    public static bool IsAnyChildNew<T>(this List<T> list, Func<T, bool> check = null) where T : IDataNewable
    {
        return list.Exists(d => (check is null || check(d)) && d.IsNew);
    }
}
