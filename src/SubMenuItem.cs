/*
 * Colours one popup entry: the icon is tinted by the selectable state, and the title by both the
 * highlight and the selectable state.
 */
using UnityEngine;
using UnityEngine.UI;

public class SubMenuItem : MonoBehaviour {
	[SerializeField] Image icon;
	[SerializeField] Text titleText;
	[SerializeField] Color disableColor;
	[SerializeField] Color highlightColor;

	bool highlighted;
	public bool Highlighted {
		get { return highlighted; }
		set {
			highlighted = value;
			UpdateColor();
		}
	}

	bool selectable = true;
	public bool Selectable {
		get { return selectable; }
		set {
			selectable = value;
			// Tints are applied instantly, with zero duration, to every Graphic under the icon.
			var color = selectable ? Color.white : disableColor;
			foreach(var image in icon.GetComponentsInChildren<Graphic>()) {
				image.CrossFadeColor(color, 0f, true, true);
			}
			UpdateColor();
		}
	}

	void UpdateColor() {
		// ハイライト状態と非アクティブ状態で色を変える
		var color = highlighted ? highlightColor : Color.white;
		// ハイライト反映された非アクティブ表現にしたい
		if(!selectable) {
			// A disabled title averages its colour with disableColor and multiplies the alphas;
			// white with a half-grey, half-alpha disableColor gives 0.75 grey at alpha 0.5.
			var alpha = color.a * disableColor.a;
			color = (color + disableColor) / 2f;
			color.a = alpha;
		}
		titleText.CrossFadeColor(color, 0f, true, true);
	}

	public void SetTitle(string title) {
		titleText.text = title;
	}
}
