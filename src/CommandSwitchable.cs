/*
 * Holds a checked flag and mirrors it onto the active state of the mark object.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommandSwitchable : MonoBehaviour{
    [SerializeField] private GameObject mark;
    /// <summary>
    /// Starts true, but the mark is only updated once the setter runs.
    /// </summary>
    private                  bool       isCheck = true;

    public bool IsCheck{
        get => isCheck;
        set{
            isCheck = value;
            mark.SetActive(isCheck);
        }
    }
}
