// The animation states of an AnimatedComponentGroup, named both as AnimatedComponentGroup.EAnimationState and as EAnimationState.
global using EAnimationState = AnimatedComponentGroup.EAnimationState;

public partial class AnimatedComponentGroup
{
	public enum EAnimationState
	{
		NOT_ANIMATING,
		INTRO,
		MAIN_LOOP,
		OUTRO
	}
}
