/*
 * Serializable inspector holder for a debug Slot and a useData switch.
 */
using System;
using UnityEngine;

[Serializable]
public class DebugDataLoader
{
    [SerializeField] private Slot debugSlot;
    [SerializeField] private bool useData = true;
}
