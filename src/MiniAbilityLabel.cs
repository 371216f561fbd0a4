/*
 * Shows one skill or battle command as its name, an empty list as "-", and longer lists as a row
 * of up to three icons followed by a label. The label's x position is its offset times 12, so it
 * sits just after the icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniAbilityLabel : MonoBehaviour
{
    [SerializeField]
    private Image icon = null;
    [SerializeField]
    private Text label = null;

    public void SetEmpty()
    {
        SetLabel("-", 1);
    }

    public void Set(SkillID skill)
    {
        SetLabel(InfoTable<SkillID>.Instance.GetInfo(skill).name);
    }

    public void Set(List<SkillID> skills)
    {
        if (skills.Count == 0)
        {
            SetEmpty();
            return;
        }

        if (skills.Count == 1)
        {
            Set(skills[0]);
            return;
        }

        SetMoreIcons(skills.Count, (index, icon) =>
        {
        });
    }

    public void Set(BattleCommand command)
    {
        SetLabel(InfoTable<BattleCommand>.Instance.GetInfo(command).name);
    }

    public void Set(List<BattleCommand> commands)
    {
        if (commands.Count == 0)
        {
            SetEmpty();
            return;
        }

        if (commands.Count == 1)
        {
            Set(commands[0]);
            return;
        }

        SetMoreIcons(commands.Count, (index, icon) =>
        {
        });
    }

    private void SetLabel(string text, int offset = 1)
    {
        label.text = text;
        label.rectTransform.anchoredPosition = new Vector2(offset * 12, 0);
    }

    private void SetMoreIcons(int count, System.Action<int, Image> action)
    {
        var idx = 0;
        // Example: five entries keep the original icon in place, add copies at x 12 and 24, and
        // put a "..." label at 36. Two entries give one copy and an empty label at 24.
        var c = Mathf.Min(3, count);
        Image ico = null;
        for (idx = 0; idx < c; idx++)
        {
            if (ico == null)
            {
                ico = icon;
            }
            else
            {
                // Each copy is cloned from the previous icon into the same parent.
                ico = GameObject.Instantiate(ico, icon.transform.parent);
                ico.rectTransform.anchoredPosition = new Vector2(idx * 12, 0);
            }
            action.Invoke(idx, ico);
        }
        SetLabel(c < count ? "..." : "", c);
    }
}
