/*
 * Drives one entry of the party menu: it holds the submenu it opens and its type, shows a summary
 * value and a new badge, and can be locked into a hidden state.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class PartyMenuItem : MonoBehaviour, MenuGuide.IGuideDataSource 
{
	[SerializeField] PartyMenu.SubMenuType type;
	public PartyMenu.SubMenuType Type { get { return type; } }

	// アイコン、名前の変更
	[SerializeField] Image icon;
	[SerializeField] Text title;
	[SerializeField] Text summary;
	[SerializeField] Sprite disableSprite; //アルファでは明るい色がみえない
	[SerializeField] RawImage newBadge;

	[SerializeField] PartySubMenuBase menu;
	public PartySubMenuBase Menu { get { return menu; } }

	public void SetSummary(int value) {
		SetSummary(value.ToString());
	}

	public void SetSummary(string text) {
		summary.text = text;
	}

	public void Select() {
		GetComponent<Selectable>().Select();
	}

	public void SetLock() {
		// 変更してなかったら処理いらない
		if (!GetComponent<Selectable>().interactable) {
			return;
		}

		GetComponent<Selectable>().interactable = false;
		icon.sprite = disableSprite;
		title.text = "???";
		summary.text = "-";
		SetOutline(title, false);
		SetOutline(summary, false);
		// The badge object is deactivated, so a later SetNew(true), which only enables the image
		// component, does not show it again.
		newBadge.gameObject.SetActive(false);
	}

	public void SetNew(bool isNew = true) {
		newBadge.enabled = isNew;
	}

	void SetOutline(MonoBehaviour target, bool outline) {
		// Turns off every Outline on the text, not just the first one.
		foreach(var outlineComponents in target.GetComponents<Outline>()) {
			outlineComponents.enabled = outline;
		}
	}
	
	// guide
	[SerializeField] string shortHelp;
	public string ShortHelp { get { return shortHelp; } }
	// 上書きする操作ガイドある？
	public string Guide(CButton button) {
		return null;
	}
}
