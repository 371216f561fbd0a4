/*
 * Empty PropertyAttribute subclass that only marks a field; any behaviour belongs to whatever
 * reads it.
 */
using UnityEngine;

public class DisabledAttribute : PropertyAttribute
{
}
