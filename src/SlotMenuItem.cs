/*
 * One entry in a save-slot list, showing a PlaySaveData summary: slot name, timestamp, mode icon,
 * team power, place name and up to charaCount character thumbnails. SetData clears the labels when
 * data is null. Otherwise it reads the active team through PlaySaveDataIO and passes its members
 * to SetCharaImages, which sorts them and lays them out in two staggered rows. The Selectable
 * property copies its flag to the Selectable component on the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SlotMenuItem : MonoBehaviour
{
    [SerializeField] Slot slot;
    [SerializeField] Text slotName;
    [SerializeField] Text timeLabel;
    [SerializeField] Text powerLabel;
    [SerializeField] Image stateImage;
    [SerializeField] Sprite battleIcon;
    [SerializeField] Sprite worldIcon;
    [SerializeField] Sprite rogueIcon;
    [SerializeField] Text placeLabel;
    [SerializeField] RectTransform charaContainer;
    [SerializeField] Vector2 charaOffset = new Vector2(18, 4);
    [SerializeField] int charaCount = 8;
    [SerializeField] Material spriteMaterial;

    public Slot Slot => slot;

    PlaySaveData data;
    public PlaySaveData Data => data;
    /// <summary>
    /// Null when no save data is set.
    /// </summary>
    public System.DateTime? Timestamp => data == null ? (System.DateTime?)null : data.timestamp;

    bool isSelectable = true;
    public bool Selectable {
        get {
            return isSelectable;
        }
        set {
            isSelectable = value;
            // Needs a Selectable component on the same GameObject.
            GetComponent<Selectable>().interactable = value;
        }
    }

    //表示データを更新する
    public void SetData(PlaySaveData data) {
        this.data = data;
        // Slot 0 is named the auto save; any other slot shows its numeric value.
        slotName.text = slot == 0 ? "auto save" : $"save {(int)slot}";
        // Two rows of charaCount/2 thumbnails at a stride of 2 × charaOffset.x, with the second
        // row shifted by charaOffset.x, plus 32. With 8 thumbnails and x = 18: 3×36 + 18 + 32 =
        // 158.
        charaContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (charaCount / 2 - 1) * charaOffset.x * 2 + charaOffset.x + 32);

        if (data == null) {

            timeLabel.text = "";
            powerLabel.text = "";
            stateImage.enabled = false;
            placeLabel.text = "";

            SetCharaImages(null, false);
        }
        else {
            // The culture's short date followed by a space and the 24-hour time.
            timeLabel.text = data.timestamp.ToString("d") + data.timestamp.ToString(" HH:mm");
            stateImage.enabled = true;
            // Rogue mode takes the rogue icon before the battle/world check is made.
            if (data.IsRogueMode) {
                stateImage.sprite = rogueIcon;
            }
            else {
                stateImage.sprite = PlaySaveDataIO.IsBattle(data) ? battleIcon : worldIcon;
            }

            var team = PlaySaveDataIO.ActiveTeam(data);
            int power = team.members.Sum(c => BattleMath.CalcPower(c));
            // "#,0" groups thousands, so 12345 shows as "12,345".
            powerLabel.text = "power " + power.ToString("#,0");
            placeLabel.text = SingletonBehaviour<InfoTable<PlaceID>>.Instance.GetInfo(data.place).name;

            // A new list is passed because SetCharaImages sorts in place; team.members keeps its
            // order.
            SetCharaImages(new List<CharaData>(team.members), PlaySaveDataIO.IsBattle(data));
        }
    }

    //上部から下部へ2列組み合わせのオフセットで画像を設定する
    void SetCharaImages(List<CharaData> charas, bool isBattle) {
        // Includes inactive thumbnails so hidden ones can be reused.
        var thumbnails = charaContainer.GetComponentsInChildren<CharaThumbnail>(true).ToList();
        if (charas == null || charas.Count == 0) {
            //データがない場合は非表示
            thumbnails.ForEach(t => t.gameObject.SetActive(false));
            return;
        }

        int count = Math.Min(charas.Count, charaCount);
        // thumbnails[0] is read here, so the container must hold at least one thumbnail whenever
        // there are characters.
        Util.ResizeItems(ref thumbnails, count, thumbnails[0], charaContainer.transform);

        //特殊キャラクターを一番先頭に持ってくる
        charas.Sort((a, b) => {
            if (a.unique != UniqueID.none && b.unique == UniqueID.none) {
                return -1;
            }
            else if (a.unique == UniqueID.none && b.unique != UniqueID.none) {
                return 1;
            }
            else {
                return a.id.CompareTo(b.id);
            }
        });

        var material = spriteMaterial.Apply(PartyColor.player);
        var pos = Vector2.zero;
        var offset = charaOffset;
        pos.y -= offset.y / 2;
        for (int i = 0; i < count; i++) {
            var t = thumbnails[i];
            // Each thumbnail is moved to the front of the sibling order, so earlier characters end
            // up later and are drawn on top.
            t.transform.SetAsFirstSibling();//子指定順序を逆にする

            var race = charas[i].Race;
            // The first character of a battle save shows an attack pose; every other character
            // shows its main sprite.
            t.sprite = i == 0 && isBattle ? CharaLoader.Sp.GetSprites(race).poses[Pose.Attack1] : CharaLoader.Sp.MainSprite(race);
            t.gameObject.SetActive(true);
            t.material = material;
            t.name = charas[i].name;
            t.GetComponent<RectTransform>().anchoredPosition = pos;

            // Trace with count 5 and offset (18, 4): items 0–2 go to (0,-2), (36,-2) and (72,-2).
            // Then pos becomes (18,2), and items 3–4 go to (18,2) and (54,2). With an odd count,
            // the first row gets the extra item.
            if (i + 1 == (count + 1) / 2) {
                //近接列から次は遠隔列になるのでオフセットを調整
                pos = offset;
                pos.y = offset.y / 2;
            }
            else {
                pos.x += offset.x * 2;
            }
        }
    }
}
