/*
 * Fills one skill card from an optional CharaSkill. Setup picks one of four looks. A null skill or
 * SkillID.none gives an empty locked slot. When known is false, the name and description are
 * masked. A skill with a lock target shows the lock sprite and its unlock condition. Any other
 * skill shows its plain name and description. The icon follows the skill grade unless the lock
 * sprite replaces it, outlines are turned off only in the lock case, and SetArrow passes a
 * direction to the attached UpDownArrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillPanel : MonoBehaviour
{
    [SerializeField] Image panelImage;
    [SerializeField] Image iconImage;
    [SerializeField] Text nameText;
    [SerializeField] Text descText;
    [SerializeField] RawImage newBadge;
    [SerializeField] Color lockColor;
    [SerializeField] Sprite lockSprite;
    [SerializeField] Sprite goldSprite;
    [SerializeField] Sprite silverSprite;
    [SerializeField] Sprite unlockSprite;
    [SerializeField] Color equipColor;
    [SerializeField] UpDownArrow arrow;

    //新技表記
    public bool IsNew {
        // When there is no badge, the getter reads as not new and the setter does nothing.
        get => newBadge?.enabled ?? false;
        set {
            if (newBadge != null) {
                newBadge.enabled = value;
            }
        }
    }

    public void Setup(CharaSkill? optionalSkill, bool known = true) {

        // A missing skill and SkillID.none are both shown as an empty locked slot and leave the
        // method early.
        if (optionalSkill == null || optionalSkill.Value.id == SkillID.none) {
            if (panelImage != null) {
                panelImage.color = lockColor;
            }
            if (newBadge != null) {
                newBadge.enabled = false;
            }
            // iconImage and nameText are used without a null check here, while panelImage,
            // newBadge and descText are optional.
            iconImage.gameObject.SetActive(false);
            nameText.text = "-";
            SetOutline(nameText, false);
            if (descText != null) {
                descText.text = "";
            }

            return;
        }

        //存在する技
        var skill = optionalSkill.Value;

        iconImage.gameObject.SetActive(true);
        IsNew = skill.locks.IsNew;

        //装備中は背景色を変更する
        if (panelImage != null) {
            // The lock color below may still replace this.
            panelImage.color = skill.isEquiped ? equipColor : Color.white;
        }

        // Grade A gets the silver sprite, S and X get the gold sprite, and every other grade gets
        // the plain unlock sprite.
        iconImage.sprite = skill.id.Grade() switch {
            SkillGrade.A => silverSprite,
            SkillGrade.S => goldSprite,
            SkillGrade.X => goldSprite,
            _ => unlockSprite,
        };

        InfoData info = SingletonBehaviour<InfoTable<SkillID>>.Instance.GetInfo(skill.id);
        bool outline = true;
        // The unknown check comes before the lock check, so an unknown locked skill shows masked
        // text with its grade icon, its equip color and outlines kept.
        if (!known) {
            //未知の技はマスク表記する
            nameText.text = info.name.Masked();
            if (descText != null) {
                descText.text = info.description.Masked();
            }
        }
        else if (skill.locks.target != ConditionTarget.none) {
            //使用条件がある
            if (panelImage != null) {
                panelImage.color = lockColor;
            }
            iconImage.sprite = lockSprite;

            // systemLock masks the name, while other lock targets show the real name; in both
            // cases the description shows UnlockKey.
            if (skill.locks.target == ConditionTarget.systemLock) {
                //システム側で未実装技
                nameText.text = info.name.Masked();
            }
            else {
                nameText.text = info.name;
            }

            if (descText != null) {
                descText.text = skill.UnlockKey();
            }

            outline = false;
        }
        else {
            nameText.text = info.name;
            if (descText != null) {
                descText.text = info.description;
            }
        }

        //マスク・ロックを示す際は縁を消す
        SetOutline(nameText, outline);
        if (descText != null) {
            SetOutline(descText, outline);
        }
    }

    public void SetArrow(int up) {
        arrow.Set(up);
    }

    private void SetOutline(MonoBehaviour target, bool outline) {
        // Every Outline component on the object is toggled together.
        foreach (var c in target.GetComponents<Outline>()) {
            c.enabled = outline;
        }
    }
}
