/*
 * Lists every craftable item and forges the selected one from materials in the party inventory.
 * The nested Recipe builds two caches on first use by scanning every ItemID: the list of items
 * that have required materials, and a map from each one to its materials. The menu shows every
 * craftable item and checks each with IsForgable, shows the selected item's spec and material
 * slots, and on OK asks for confirmation in a coroutine. While that runs, input and overlay cancel
 * are blocked. After a forge, the list and material view are rebuilt from the updated inventory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static SingletonBehaviour<InfoTable<CharaRace>>;

public class ForgeMenu : MonoBehaviour, Overlay.IBlockCancelDelegate, SelectableItem.IListener
{
    struct Recipe
    {
        /// <summary>
        /// Both caches are assigned together by SetupRecipes, so each getter can check only its own
        /// field.
        /// </summary>
        static List<ItemID> s_ForgeItems;
        static Dictionary<ItemID, List<ItemID>> s_Recipes;

        public static List<ItemID> Items
        {
            get
            {
                if (s_ForgeItems == null)
                {
                    SetupRecipes();
                }
                return s_ForgeItems;
            }
        }
        public static List<ItemID> Mats(ItemID item)
        {
            if (s_Recipes == null)
            {
                SetupRecipes();
            }
            // Throws KeyNotFoundException for an item that has no recipe.
            return s_Recipes[item];
        }
        static void SetupRecipes()
        {
            s_ForgeItems = new List<ItemID>();
            s_Recipes = new Dictionary<ItemID, List<ItemID>>();
            foreach (ItemID item in Enum.GetValues(typeof(ItemID)))
            {
                var mats = item.RequiredItems();
                // Items whose RequiredItems is null or empty get no entry and are not forgeable.
                if (mats != null && mats.Length > 0)
                {
                    s_ForgeItems.Add(item);
                    s_Recipes.Add(item, new List<ItemID>(mats));
                }
            }
        }
    }

    [SerializeField]
    private ItemSelectPanel itemPanel;
    [SerializeField]
    private ItemSpecInfo specInfo;
    [SerializeField]
    private Transform materialContainer;
    [SerializeField]
    private DialogFactory msgContainer;

    Coroutine forging;
    List<ItemMenuItem> matItems;
    
    /// <summary>
    /// Cancelling the overlay is blocked while a forge is in progress.
    /// </summary>
    public bool IsOverlayCancellable => forging == null;

    // Start is called before the first frame update
    void Start()
    {
        // The slots already in the container are the starting pool, and the first one is the
        // template when resizing.
        matItems = new List<ItemMenuItem>(materialContainer.GetComponentsInChildren<ItemMenuItem>());

        itemPanel.RegisterListener(this);

        itemPanel.ActivateCheck = IsForgable;

        SetupForgeItems();

        itemPanel.Select(0);
    }

    void FixedUpdate()
    {
        if (forging != null) { return; }

        if (FluffyInput.IsDown(CButton.OK))
        {
            var item = itemPanel.SelectedItem;
            // An empty selection or a missing material rings the buzzer and starts nothing.
            if (item == null || !IsForgable(item.Value))
            {
                SoundPlayer.Ring(SE.boo);
                return;
            }
            SoundPlayer.Ring(SE.ok);
            forging = StartCoroutine(Forge(item.Value, ForgeMenu.Recipe.Mats(item.Value)));
        }
    }
    void SetupForgeItems()
    {
        var table = FluffySession.PartyAllItems;
        // Every recipe item is listed even if the party holds none, using a zero-count ItemData in
        // its place.
        var items = ForgeMenu.Recipe.Items.ConvertAll(r =>
        {
            var i = table.FindIndex(a => a.id == r);
            return i >= 0 ? table[i] : new PartyData.ItemData(r, 0, null, true);
        });
        itemPanel.SetupItems(items);
    }
    bool IsForgable(ItemID item)
    {
        // True only when PartyHasItem holds for every material in the recipe.
        return ForgeMenu.Recipe.Mats(item).TrueForAll(m => FluffySession.PartyHasItem(m, out _));
    }
    IEnumerator Forge(ItemID item, List<ItemID> mats)
    {
        var nameTo = InfoTable<ItemID>.Instance.GetInfo(item).name;
        var task = msgContainer.ShowChoice(transform, $"{nameTo} を作ります\nよろしいですか？", "作る", ChoiceDialog.Item.Cancel);
        yield return new WaitUntil(() => task.IsCompleted);
        // Choice 0 is "作る"; any other result, including cancel, leaves the inventory untouched.
        if (task.Result == 0)
        {
            FluffySession.PartyForgeItem(mats, item);
            yield return msgContainer.PopMessage(null, "", $"{nameTo} を手に入れた！");
            // Both refreshes show counts and forgeability after the materials were consumed.
            SetupForgeItems();
            UpdateItemInfo(item);
        }
        // Cleared on both paths, which re-enables input and overlay cancel.
        forging = null;
    }
    public void OnSelect(SelectableItem item, bool isSelect)
    {
        // Only gaining selection refreshes the details.
        if (isSelect == false) { return; }
        
        var selected = itemPanel.SelectedItem;
        if (selected == null) { return; }
        UpdateItemInfo(selected.Value);
    }
    void UpdateItemInfo(ItemID item)
    {
        specInfo.Set(item);
        var mats = ForgeMenu.Recipe.Mats(item);
        var items = FluffySession.PartyAllItems;
        // Slots are resized to the material count using the first slot as template, so matItems
        // must start with at least one entry.
        Util.ResizeItems(ref matItems, mats.Count, matItems[0], materialContainer);
        for (int i = 0; i < mats.Count; ++i)
        {
            var mat = mats[i];
            var index = items.FindIndex(d => d.id == mat);
            if (index >= 0)
            {
                matItems[i].Setup(items[index]);
                // A material slot is active only while the party holds at least one of it.
                matItems[i].IsActiveItem = items[index].count > 0;
            }
            else
            {
                matItems[i].Setup(new PartyData.ItemData(mat, 0, null, true));
                matItems[i].IsActiveItem = false;
            }
        }
    }
}
