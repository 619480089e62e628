/*
 * Wraps one entry of a settings tree as a set of clips on a Unity Animation. A leaf entry gives a
 * single clip, and an entry with non-attribute children gives one clip per child, one of which can
 * be marked as the default. The constructor resolves every clip and marks the state inactive if
 * the entry or any clip is missing. While inactive, each public method returns early or returns
 * null. Select picks the current clip by rule or by name, Selected exposes it, and SetSpeed scales
 * all clips by the optional param value.
 */
using UnityEngine;
using System.Collections;

class AnimState : IEnumerable
{
    public enum Selection
    {
        Default,
        Random,
        RandomNotDefault
    };

    private Animation animation;
    private TreeItem anim;
    private TreeItem[] anims;
    private TreeItem param;
    /// <summary>
    /// Index of the selected clip in anims. defaultAnim is the child marked with a "default" item,
    /// or 0 when no child is marked.
    /// </summary>
    private int currentAnim;
    private int defaultAnim;
    /// <summary>
    /// False until the constructor has resolved every clip, and it stays false on every early
    /// return.
    /// </summary>
    private bool active;

    private AnimationState currentAnimationState;

    public AnimState(Animation _animation, TreeItem settings, string path)
    {
        if(settings == null || _animation == null) {
		    if(Debug.isDebugBuild)
                Debug.LogError("AnimState statics are not set -- coder error");
            return;
        }

	    animation = _animation;

	    anim = null;
	    if(!System.String.IsNullOrEmpty(path))
		    anim = settings.getItem(path);

	    // An empty path or an unknown entry leaves the state inactive with no clips, so
	    // GetEnumerator yields nothing and param stays null.
	    if(anim == null) {
            active = false;
            return;
	    }
	    else {
		    int count = 0;
		    // Attribute children hold settings rather than clips, so only the other children are
		    // counted and stored.
		    foreach(TreeItem child in anim.items) if(!child.isAttribute) ++count;

		    if(count > 0) {
			    anims = new TreeItem[count];
			    int pos = 0;
			    defaultAnim = 0;
			    foreach(TreeItem child in anim.items) {

				    if(child.isAttribute)
					    continue;
				
				    // Each child's value names a clip. One missing clip disables the whole state
				    // rather than leaving a gap in anims.
				    AnimationState state = animation[child.Value.String];
				    if(state == null) {
                        if(Debug.isDebugBuild)
        					Debug.LogError("Child animation not found, setting the whole animation state to inactive for " + anim.getId());

					    active = false;
					    return;
				    }

				    // Every clip of the state starts on layer 0, and callers raise layers
				    // afterwards as needed.
				    state.layer = 0;

				    // If several children carry "default", the last one wins.
				    if(child.getItem("default") != null) defaultAnim = pos;

				    anims[pos] = child;
				    ++pos;
			    }

			    if(pos == 0) {
				    if(Debug.isDebugBuild)
        				Debug.LogError("No valid anim children found, setting the whole animation state to inactive");

				    active = false;
				    return;
			    }

                currentAnim = defaultAnim;
			    active = true;
		    }
		    else {
                // With no clip children, the entry's own value is the one clip, stored at index 0.
                AnimationState state = animation[anim.Value.String];

                if (state == null) {
                    active = false;
                    return;
                }

			    if(anim == null || anim.Value.String == null) {
        			if(Debug.isDebugBuild)
					    Debug.LogError("Anim is null, aborting");

				    return;
			    }

			    state.layer = 0;

			    anims = new TreeItem[1];
			    anims[0] = anim;
                defaultAnim = 0;
                currentAnim = 0;

                active = true;
		    }
	    }

	    SelectCurrent();
	    // Optional speed multiplier, read by Param and SetSpeed.
	    param = anim.getItem("param");
    }

    public void Select(Selection selection) {
        if(!active) return;

	    switch(selection) {
            case Selection.Default:
                currentAnim = defaultAnim;
                break;
            case Selection.Random:
            {
                // Integer Random.Range gives 0 to 99, which the modulo folds onto the clip count.
                currentAnim = Random.Range(0,100) % anims.Length;
                break;
            }
            case Selection.RandomNotDefault:
            {
			    if(anims.Length == 1) {
                    currentAnim = 0;
			    }
			    else {
				    // Draws from one fewer slot and shifts values at or past the default up by
				    // one, so the default is never chosen. With 3 clips and default 1, draws of 0
				    // or 1 become clips 0 or 2.
				    int randomAnim = Random.Range(0,100) % (anims.Length - 1);

				    currentAnim = randomAnim;
				    if(currentAnim >= defaultAnim)
					    ++currentAnim;
			    }
                break;
            }
        }

	    SelectCurrent();
    }

    public void Select(string name) {
        if(!active) return;
        int pos = 0;
	    // Children are matched by IdEquals on the name's hash. An unknown name leaves the current
	    // clip unchanged.
	    int hash = name.GetHashCode();
        foreach(TreeItem child in anims) {
            if(child.IdEquals(hash)) {
                currentAnim = pos;
                SelectCurrent();
                return;
            }
            ++pos;
        }
    }

    private void SelectCurrent() {
        currentAnimationState = animation[anims[currentAnim].Value.String];
    }

    public AnimationState Selected {
        get { return currentAnimationState; }
    }

    public AnimationState this[string id] {
        get {
            if(!active) {
                if(Debug.isDebugBuild)
                    Debug.LogWarning("Code requested a child from an inactive state, subsequent code may fail");

                return null;
            }

		    // Looks the child up by id in the settings entry, not in anims, and returns the clip
		    // named by that child's value.
		    TreeItem child = anim.getItem(id);
		    if(child == null) {
                if(Debug.isDebugBuild)
                    Debug.LogWarning("Code requested a non-present child, returning NULL, subsequent code may fail");

			    return null;
		    }

		    return animation[child.Value.String];
	    }
    }

    public bool Active { get { return active; } }

    /// <summary>
    /// Without a "param" item the multiplier is 1.
    /// </summary>
    public float Param { get { return (param == null) ? 1f : param.Value.Float; } }

    public void SetSpeed(float speed) {
	    if(!active) return;

	    // Every clip gets the same normalizedSpeed: speed 2 with param 1.5 gives 3.
	    float newSpeed = speed * Param;
	    foreach(TreeItem subAnim in anims) {
            animation[subAnim.Value.String].normalizedSpeed = newSpeed;
        }
    }

    public IEnumerator GetEnumerator() {
	    // anims is still null when the constructor returned before building it.
	    if(anims == null) return new TreeItem[0].GetEnumerator();

	    return anims.GetEnumerator();
    }
}
