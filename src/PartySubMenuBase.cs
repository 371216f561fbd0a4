/*
 * Base for the party submenus: it holds the parent menu by weak reference along with the shared
 * party data, and on Show it runs SetupMenu with isFirst true only on the first show.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(HudPresenterFade))]
public abstract class PartySubMenuBase : MonoBehaviour {
    bool first = true;
    WeakReference<PartyMenu.IParentMenu> parentMenu;

    public PartyMenu.IParentMenu ParentMenu {
        protected get{ 
            // Returns null once the parent has been collected.
            if(!parentMenu.TryGetTarget(out var target)) {
                return null;
            }
            return target;
        }
        set {
            parentMenu = new WeakReference<PartyMenu.IParentMenu>(value);
        }
    }
    
    public MenuPartyData SharedData { protected get; set; }

    public virtual void Show(bool show, bool selection = true) {
        GetComponent<HudPresenter>().Play(show, show);
        if(show) {
            SetupMenu(first);

            // 他のメニューから戻ってくる時これあるとカーソル戻ってしまう
            if(selection) {
                // With selection false neither the cursor nor the guide is touched, but first
                // still becomes false.
                SelectFirst();
                ParentMenu.UpdateGuide();
            }
            first = false;
        }
    }

    protected abstract void SetupMenu(bool isFirst);
    protected abstract void SelectFirst();

	// true: 認識済み, false: メニュー有効時でも無視した入力
    public abstract bool UpdateInput();
}
