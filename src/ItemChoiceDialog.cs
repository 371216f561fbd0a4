/*
 * Runs a one-shot item picker. Show fills the panel with owned items, selects the first one and
 * awaits answer. FixedUpdate completes answer with the selected item on OK or with null on Cancel,
 * and the dialog then destroys itself. Selection changes come back through OnSelect to refresh the
 * info panel.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System;


public class ItemChoiceDialog : MonoBehaviour, SelectableItem.IListener
{
	[SerializeField]
	private ItemSelectPanel panel = null;
	[SerializeField]
	private InfoTexts infoPanel = null;
	
	private TaskCompletionSource<ItemID?> answer = new TaskCompletionSource<ItemID?>();

	public async Task<ItemID?> Show()
	{
		infoPanel.Set((InfoData)null);
		panel.RegisterListener(this);
		panel.SetupOwnedItems();
		panel.Select(0);

		var ans = await answer.Task;

		Destroy(gameObject);
		return ans;
	}

	private void FixedUpdate()
	{
		if (FluffyInput.IsDown(CButton.OK))
		{
			SoundPlayer.Ring(SE.ok);
			answer.SetResult(panel.SelectedItem);
		}
		else if (FluffyInput.IsDown(CButton.Cancel))
		{
			SoundPlayer.Ring(SE.cancel);
			answer.SetResult(null);
		}
	}

    public void OnSelect(SelectableItem item, bool isSelect)
    {
		// notify to info panel.
		if (isSelect && item.TryGetComponent<ItemMenuItem>(out var menuItem))
		{
			this.infoPanel.Set(InfoTable<ItemID>.Instance.GetInfo(menuItem.Data.id));
		}
    }
}
