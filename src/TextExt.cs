using UnityEngine;
using UnityEngine.UI;

public static class TextExt
{
	/// <summary>
	/// Shortens the text until it fits the rect width, replacing the last two characters with an
	/// ellipsis each time. A string shorter than 2 characters throws.
	/// </summary>
	public static void SetOmitText(this Text text, string str)
	{
		float w = text.rectTransform.sizeDelta.x;
		while(true) {
			text.text = str;
			if( text.preferredWidth <= w ) {
				break;
			}

			str = str.Remove(str.Length-2) + "…";
		}
		text.text = str;
	}
}
