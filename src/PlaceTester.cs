/*
 * Scene component exposing Apply, ApplyChara for a player and enemy team, and RunEvents.
 */
using UnityEngine;

public class PlaceTester : MonoBehaviour
{
    public void Apply()
    {
    }

    public void ApplyChara(TeamObject playerTeam, TeamObject enemyTeam)
    {
    }

    public void RunEvents()
    {
    }
}
