/*
 * Inspector holder pairing a target save slot with a PlaySaveData value.
 */
using UnityEngine;

public class SaveDataEditor : MonoBehaviour
{
    public enum Target
    {
        autoSlot, slot1, slot2, slot3
    }

    [SerializeField] private Target target;

    [SerializeField] private PlaySaveData data;
}
