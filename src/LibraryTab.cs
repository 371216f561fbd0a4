/*
 * Marks a library tab as selected or not by tinting its Graphic, and exposes the page that the tab
 * switches to. When the component is disabled, the tab is drawn in disableColor and IsSelected is
 * left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ライブラリ/チュートリアルのタブ
/// </summary>
[RequireComponent(typeof(Graphic))]
public class LibraryTab : MonoBehaviour
{
	[SerializeField]
	private HudPresenterFade page = default;
	public HudPresenterFade Page => page;

	[SerializeField]
	private Color selectedColor = Color.white;
	[SerializeField]
	private Color disableColor = Color.white;

	public bool IsSelected { get; private set; }

	/// <summary>
	/// 選択状態をセットする
	/// </summary>
	/// <param name="on">選択中ならtrue</param>
	public void Select(bool on)
	{
		// LibraryMenu deselects every tab before dropping disabled ones, and this branch gives
		// those tabs their disabled look.
		if (!this.enabled)
		{
			this.GetComponent<Graphic>().CrossFadeColor(disableColor, 0f, true, true);
			return;
		}

		this.IsSelected = on;
		this.GetComponent<Graphic>().CrossFadeColor(on ? selectedColor : Color.white, 0f, true, true);
	}
}
