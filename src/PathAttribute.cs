/*
 * Property attribute carrying a base path, "Assets/Resources" unless the constructor gives
 * another.
 */
using UnityEngine;

public class PathAttribute : PropertyAttribute
{
	public string basePath = "Assets/Resources";

	public PathAttribute(string basePath) : base()
	{
		this.basePath = basePath;
	}

	public PathAttribute() : base()
	{
	}
}
