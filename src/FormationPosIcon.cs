/*
 * Represents one slot of a formation on screen. Setup gives the slot its FormationPos and index,
 * names the GameObject after the index and places it at half the position's offset. SetData then
 * shows the assigned member's mini pose sprite with the configured material, or the normal sprite
 * with no material when the slot is empty, and in both cases turns the outline highlight off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class FormationPosIcon : MonoBehaviour {
    [SerializeField] private Material material;
    [SerializeField] private Sprite   normalSprite;

    public FormationPos Pos { get; private set; }
    public int      Index  { get; private set; }
    public MemberData Member { get; private set; }

    private UnityEngine.UI.Image   image;
    private UnityEngine.UI.Outline highlight;
    private SelectableItem   selectable;

    public void Setup(FormationPos pos, int index) {
        Pos = pos;
        Index = index;
        name  = index.ToString();
        // Offsets are halved, so an offset of (40, -20) places the icon at (20, -10).
        transform.localPosition = new Vector3(pos.offset.x / 2, pos.offset.y / 2, 0);
    }

    public void SetData(MemberData data) {
        Member = data;
        // Image and Outline are looked up lazily, so SetData works whether or not Setup has run
        // first.
        if (image == null) { image  = GetComponent<UnityEngine.UI.Image>(); }
        if (Member != null) {
            image.sprite   = CharaLoader.Sp.GetSprites(Member.Data.Race).miniPoses[MiniPose.mid];
            image.material = material;
        } else {
            image.sprite   = normalSprite;
            image.material = null;
        }
        Highlight(false);
    }

    private void Highlight(bool on) {
        if (highlight is null) { highlight = GetComponent<UnityEngine.UI.Outline>(); }
        highlight.enabled = on;
    }
}
