/*
 * Animation component for the third-person player whose character metrics come from a component
 * looked up by a type name, so setControllerType must be called before that lookup runs.
 */
using UnityEngine;
using System;

[AddComponentMenu("Characters/Player/Third Person Player Animation")] 
[RequireComponent(typeof(ThirdPersonController))]
public class ThirdPersonPlayerAnimation : CharacterAnimationBase
{
	private String characterControllerType;
	
	public void setControllerType( String type )
    {
		this.characterControllerType = type;
	}
	
	protected override ICharacterMetrics GetCharacterController()
	{
		return (GetComponent(characterControllerType) as ICharacterMetrics);
	}
}
