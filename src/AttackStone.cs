/*
 * Thrown attack that adds nothing to what AttackThrowObject provides.
 */
using UnityEngine;

public class AttackStone : AttackThrowObject
{
}
