/*
 * List entry for one member. UpdateData loads the race's sprite set and shows the configured pose,
 * the first-team mark, the new badge and a shortened name; a null member clears all of these.
 * IsFirst also shows the Walk2 pose while checked, provided the mark object is active and a member
 * is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaSummaryItem : MonoBehaviour
{
    [SerializeField]
    private CharaThumbnail thumbnail;
    [SerializeField]
    private Text label;
    [SerializeField]
    private BattleMark mark;
    [SerializeField, Space]
    private RawImage newBadge;
    [SerializeField]
    private Pose pose = Pose.Idling1; 
    
    private MemberData data;
    private CharaSprites sps;

    /// <summary>
    /// ID reads data directly, so it needs a member to have been set.
    /// </summary>
    public int ID => data.Data.id;
    public bool IsFirst
    {
        get => mark.IsChecked;
        set
        {
            mark.IsChecked = value;
            // Before the first UpdateData call, sps is unset; the data null check keeps the pose
            // swap from touching it.
            if (mark.gameObject.activeSelf && data != null)
            {
                thumbnail.sprite = value ? sps.poses[Pose.Walk2] : sps.poses[pose];
            }
        }
    }
    public bool IsNew
    {
        get => newBadge.enabled;
        set => newBadge.enabled = value;
    }

    public void Setup(MemberData data, Material material)
    {
        thumbnail.material = material;
        UpdateData(data);
    }

    public void UpdateData(MemberData data)
    {
        this.data = data;
        if (data != null)
        {
            name = data.Data.name;
            sps = CharaLoader.Sp.GetSprites(data.Data.Race);
            thumbnail.sprite = sps.poses[pose];
            IsFirst = data.InFirstTeam;
            IsNew = data.Data.IsNew;
            label.SetOmitText(data.Data.name);
        }
        else
        {
            // A null member renames the object "null" and the label shows a fixed placeholder
            // text.
            name = "null";
            thumbnail.sprite = null;
            IsFirst = false;
            IsNew = false;
            label.text = "なし";
        }
    }
}
