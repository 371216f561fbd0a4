/*
 * Shows a place's name and description in a fading HUD panel, looking them up in the PlaceID info
 * table when it is given a WorldPlace.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HudPresenterFade))]
public class PlaceInfo : MonoBehaviour
{
    [SerializeField] private Text nameText = default;
    [SerializeField] private Text descText = default;

    private HudPresenterFade presenter;

    public void SetTarget(WorldPlace place)
    {
        var info = SingletonBehaviour<InfoTable<PlaceID>>.Instance.GetInfo(place.ID);
        SetTarget(info.name, info.description);
    }

    public void SetTarget(string name, string desc)
    {
        if (presenter == null)
        {
            presenter = GetComponent<HudPresenterFade>();
        }
        // The panel is hidden at once before the texts change and then shown with animation, so
        // every new target restarts the fade-in.
        presenter.Play(false, false);

        nameText.text = name;
        descText.text = desc;

        presenter.Play(true, true);
    }
}
