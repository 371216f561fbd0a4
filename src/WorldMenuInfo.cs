using UnityEngine;

/// <summary>
/// Shows or hides the new badge object according to the flag.
/// </summary>
public class WorldMenuInfo : MonoBehaviour
{
    [SerializeField] GameObject newBadge;

    public void SetNew(bool isNew) => newBadge.SetActive(isNew);
}
