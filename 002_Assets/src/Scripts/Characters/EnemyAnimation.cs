/*
 * Enemy animation whose character metrics come from the object's NPCController, or null without
 * one.
 */
using UnityEngine;

[AddComponentMenu("Characters/Enemies/Enemy Animation")]
public class EnemyAnimation : CharacterAnimationBase
{
	protected override ICharacterMetrics GetCharacterController()
	{
		return GetComponent(typeof(NPCController)) as ICharacterMetrics;
	}
}
