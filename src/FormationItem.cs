/*
 * Wraps one formation entry in a selectable list. Setup stores the formation, shows its display
 * name on the label and as the GameObject name, and sets the approved icon. IsApproved and IsNew
 * read and write the icon and badge state directly, while DelaySelect and Interactable go through
 * the SelectableItem found in Setup, so Setup must run before those are used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;

[RequireComponent(typeof(SelectableItem))]
public class FormationItem : MonoBehaviour {
    [SerializeField]
    [Disabled]
    private Formation formation;
    [SerializeField]  private Text       nameText;
    [SerializeField]  private GameObject icon;
    [SerializeField]  private RawImage   newBadge;
    private                   SelectableItem selectable;
    public                    Formation      Formation     => formation;
    /// <summary>
    /// Returns false rather than failing when Setup has not run yet.
    /// </summary>
    public                    bool           IsSelected    => selectable != null && selectable.IsSelected;
    public                    bool           IsApproved {
        get => icon.activeSelf;
        set => icon.SetActive(value);
    }
    public bool IsNew {
        get => newBadge.enabled;
        set => newBadge.enabled = value;
    }

    public void Setup(Formation formation, bool approved) {
        this.formation = formation;
        selectable     = GetComponent<SelectableItem>();
        var name = SingletonBehaviour<InfoTable<Formation>>.Instance.GetInfo(formation).name;
        nameText.text = name;
        base.name = name;
        IsApproved = approved;
    }
    public void DelaySelect() { selectable.DelaySelect(); }
    public bool Interactable {
        get => selectable.interactable;
        set => selectable.interactable = value;
    }
}
