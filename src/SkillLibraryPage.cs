/*
 * Lists every skill in CharaSkillExt.All, known from SystemSaveData.KnownSkills, and hands each
 * selection to the skill panel as a new CharaSkill with its known flag.
 */
using UnityEngine;

/// <summary>
/// スキル情報ライブラリ
/// </summary>
public class SkillLibraryPage : LibraryPageBase<SkillID>
{
	[SerializeField]
	private SkillPanel skillPanel = default;

	private void Start()
	{
		AddMenu(CharaSkillExt.All, SystemSaveData.KnownSkills);
	}

	protected override void OnSelectImpl(SkillID key, bool known)
	{
		skillPanel.Setup(new CharaSkill(key), known);
	}
}
