/*
 * Shows the lose screen as a coroutine. It fades the curtain in and sets which recovery buttons
 * appear. For event losses it then fades straight back out; otherwise it enables the buttons,
 * whose handlers pass control to navigation calls. The backup is loaded inside ShowLose, so
 * BackupBattle depends on that call having run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(RawImage))]
[RequireComponent(typeof(CanvasGroup))]
public class LoseCurtain : MonoBehaviour
{
	[SerializeField]
	private Text text;

	[SerializeField]
	private Selectable firstButton;

	[SerializeField]
	private GameObject giveup;

	[SerializeField]
	private GameObject backup;

	private PlaySaveData backupData;

	public IEnumerator ShowLose(bool eventLose = false)
	{
		base.gameObject.SetActive(value: true);
		GetComponent<RawImage>().enabled = true;
		CanvasGroup canvas = GetComponent<CanvasGroup>();
		canvas.alpha = 0f;
		text.text = "YOU LOSE";
		giveup.SetActive(FluffySession.CanGiveUp);
		backupData = FluffySession.LoadBackup();
		backup.SetActive(backupData != null);
		float p = 0f;
		while (p < 1f)
		{
			p = Mathf.MoveTowards(p, 1f, Time.deltaTime);
			// Ease-out curve: at p = 0.5 the alpha is already 0.75. Since p rises by deltaTime,
			// the fade takes about one second of scaled time.
			canvas.alpha = 1f - (1f - p) * (1f - p);
			yield return null;
		}
		if (eventLose)
		{
			yield return new WaitForSecondsRealtime(1f);
			while (p > 0f)
			{
				// Fades out four times faster and ends without making the buttons interactable.
				p = Mathf.MoveTowards(p, 0f, Time.deltaTime * 4f);
				canvas.alpha = 1f - (1f - p) * (1f - p);
				yield return null;
			}
			yield break;
		}
		yield return new WaitForSecondsRealtime(0.2f);
		// Muting around Select silences any sound effect that the initial selection triggers.
		SoundPlayer.MuteSE = true;
		canvas.interactable = true;
		firstButton.Select();
		SoundPlayer.MuteSE = false;
	}

	public void RetryBattle()
	{
		FluffyNavi.RetryBattle();
	}

	public void GiveUpBattle()
	{
		FluffyNavi.GotoWorldMap(false);
	}

	public void BackupBattle()
	{
		// Falls back to the title screen when no backup was loaded.
		if (backupData == null)
		{
			FluffyNavi.BackToTitle();
		}
		else
		{
			FluffyNavi.ResumeGame(backupData);
		}
	}

	public void BackToTitle()
	{
		FluffyNavi.BackToTitle();
	}
}
