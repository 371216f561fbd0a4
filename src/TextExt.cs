using UnityEngine;
using UnityEngine.UI;

public static class TextExt
{
	/// <summary>
	/// Shortens the text until it fits the rect width, replacing the last two characters with an
	/// ellipsis each time. Shortening stops once fewer than 2 characters remain.
	/// </summary>
	public static void SetOmitText(this Text text, string str)
	{
		float w = text.rectTransform.sizeDelta.x;
		while(true) {
			text.text = str;
			if( text.preferredWidth <= w || str.Length < 2 ) {
				break;
			}

			str = str.Remove(str.Length-2) + "…";
		}
		text.text = str;
	}
}
