/*
 * Shows a name and description in two Text fields, falling back to "-" and an empty description
 * when the data is null.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoTexts : MonoBehaviour
{
	[SerializeField]
	private Text nameText = null;
	[SerializeField]
	private Text descText = null;

	private void Awake()
	{
		// Starts in the empty state.
		Set((InfoData)null);
	}

	public void Set(InfoData data)
	{
		if (data == null)
		{
			Set("-", "");
			return;
		}
		Set(data.name, data.description);
	}
	public void Set(string name, string desc)
	{
		nameText.text = name;
		descText.text = desc;
	}
}
