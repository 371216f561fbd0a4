/*
 * Marks one option in an OptionColumn; key is the value that option stands for.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionColumnItem : MonoBehaviour
{
    public string key;
}
