/*
 * Drives one selectable node that fades in and out and draws a 3D line through its waypoints.
 * Waypoint 3 is rebound to the current hero's skeleton connector. Tree events switch the node
 * between hidden, active and dimmed-disabled. Hover and exit shift the mesh UVs and fade the line.
 * A click dispatches a node-press event carrying the node id. Each frame Update refreshes the
 * connector and level icon, waits out any fade delay, rebuilds the line and steps the alpha state
 * machines.
 */
using System;
using UnityEngine;

// enumeration for the node states
public enum ENodeState
{
	FADING_IN,
	IN,
	FADING_OUT,
	OUT
}

// enumeration for the line states
public enum ELineState
{
	FADING_IN,
	IN,
	FADING_OUT,
	OUT
}

public class GameItem_node : GameItem
{
	int lineWidth = 5;
	
	public string id;
	
	public Color lineColour;
	public Material lineMat;
	
	public Transform[] waypointObjectArray;
	
	//The delay before this node renders in.
	public int fadeDelay = 0;
	/// <summary>
	/// Counts down by ceil(deltaTime*100) per frame, so fadeDelay 50 at deltaTime 0.016 drops 2 per
	/// frame and lasts 25 frames.
	/// </summary>
	private int currentFadeDelay;
	
	private Vector3[] linePointArray;
	private VectorLine nodeLine;
	
	//Current state of the node.
	public ENodeState currentState;
	private ELineState currentLineState;
    
    private float nodeAlpha;
    private float lineAlpha;
    
	private bool isOver = false;

    private string currentSkeletonName;
    private SkeletonCon skeletonNode;	

    /// <summary>
    /// Indexed by the hero item's state.level, with index 0 used when there is no hero item.
    /// </summary>
    private static Vector2[] TEXTURE_OFFSET_BY_LEVEL = new Vector2[] { new Vector2(0.6666f, 0), new Vector2(0, 0.75f), new Vector2(0.3333f, 0.75f), new Vector2(0.6666f, 0.75f), new Vector2(0, 0.5f), new Vector2(0.3333f, 0.5f), new Vector2(0.6666f, 0.5f), new Vector2(0, 0.25f), new Vector2(0.3333f, 0.25f), new Vector2(0.6666f, 0.25f) };

    private MeshCollider nodeMeshCollider;

    private GameObject levelIcon;
    private Material levelIconMaterial;

	private float targetAlpha;
	private bool isActive = false;
	
	/// <summary>
	/// When false, updateLine returns at once and line alpha changes only through updateNode.
	/// </summary>
	private static bool doFadeLinesIndependantly = true;
	private static float FADE_SPEED = 0.1f;
	private static float LINE_FADE_OUT_SPEED = 0.05f;
	
	/// <summary>
	/// Lets the node set itself up even without a tree item.
	/// </summary>
	private void Start()
	{
		init(null);
	}
	
    public override void init(TreeItem treeItemReference)
    {
		base.init(treeItemReference);
		
		Vector.SetCamera3D(FacadeManager.gameSceneFacade.findMainCamera());
		
		this.nodeMeshCollider = (MeshCollider)gameObject.GetComponent("MeshCollider");
		
		lineColour = new Color(75f / 255f, 210f / 255f, 249f / 255f);
		currentState = ENodeState.FADING_OUT;
		currentFadeDelay = fadeDelay;
		currentLineState = ELineState.FADING_OUT;
		nodeAlpha = 0f;
		lineAlpha = 0f;
		lineColour.a = lineAlpha;
		
		linePointArray = new Vector3[waypointObjectArray.Length];
		targetAlpha = 1;
		
		isActive = true;
		
		// The node starts FADING_OUT at alpha 0, so this call moves it straight to OUT and it
		// stays hidden until an optionsToNodes event.
		updateNode();
		
		for(int i=0; i<gameObject.transform.childCount; i++)
        {
            if (((Transform)gameObject.transform.GetChild(i)).gameObject.name == "itemLvlMesh")
            {
                // Takes the first child of the child named itemLvlMesh as the level icon.
                levelIcon = gameObject.transform.GetChild(i).GetChild(0).gameObject;
                break;
            }
        }


        if (levelIcon != null)
        {
            // Gives this icon its own material copy so its texture offset does not change other
            // icons sharing the material.
            levelIconMaterial = new Material(levelIcon.transform.renderer.material);
            levelIcon.transform.renderer.material = levelIconMaterial;
        }

        // If no connector is assigned yet, skeleton and line setup are skipped and Update retries
        // through findSkeletonConnector.
        if (waypointObjectArray[3] == null)
        {
            return;
        }
		
        skeletonNode = new SkeletonCon(this);
        skeletonNode.skeletonCon = waypointObjectArray[3].gameObject;

        skeletonNode.findHeroItem();

        // This is a bit slow for lots of objects, but currently there 
        // are only a few nodes and should be ok
        for (int n = 0; n < waypointObjectArray.Length; ++n)
        {
            linePointArray[n] = waypointObjectArray[n].position;
        }
        // The previous line is destroyed before a new one is made; Update repeats this every frame
        // while active.
        Vector.DestroyLine(nodeLine);
        setLine();
        updateLine();
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        string curEvent = treeItem.getItem("event").Value.String;
        switch (curEvent)
        {
            case "nodesToOptions":
				fade(false);
                break;

            case "optionsToNodes":
				if (Debug.isDebugBuild) Debug.Log ( base.name + " ENABLED");
				isActive = true;
				findSkeletonConnector();
				fade(true);
                break;
			
			// A disabled node still fades in, but only to alpha 0.15, and the mouse handlers
			// ignore it.
			case "optionsToNodes_disabled":
				if (Debug.isDebugBuild) Debug.Log ( base.name + " disabled");
				isActive = false;
				
				findSkeletonConnector();
				
				fade(true);
				break;

            case "Over":
                mouseOver();
                break;

            case "Exit":
                mouseExit();
                break;

            case "Click":
                mouseUp();
                break;
        }
    }

    public void mouseUp()
    {
    	if(currentState != ENodeState.IN || !isActive)
    		return;
    	
        // Writes this node's id into the shared event item before dispatching it, then sends a
        // plain nodePress event.
        TreeItem tItem = FacadeManager.Instance.getItem("events.HeroManager.nodePressScreen");

        tItem.getItem("node").Value.String = id;
        FacadeManager.Instance.publicDispatchEvent(tItem);
        FacadeManager.Instance.publicDispatchEvent("HeroManager.nodePress");
        
        FacadeManager.audioFacade.PlaySFX("button_click");
    }

    public void mouseOver()
    {
    	if(currentState != ENodeState.IN || !isActive) //Do not respond unless node is fully in, and is activated
    		return;
    	
    	// The line fades in on every hover call, but the UV shift is guarded by isOver so it
    	// happens only once.
    	currentLineState = ELineState.FADING_IN;
    	if(isOver) 
    		return;
    	
    	FacadeManager.audioFacade.PlaySFX("button_rollover");
    	
        MeshFilter fil = (MeshFilter)gameObject.GetComponent("MeshFilter");
        Vector2[] uvArray = fil.mesh.uv;

        for (int i = 0; i < uvArray.Length; ++i)
        {
            // Shifts u by 0.5; mouseExit subtracts the same amount, and isOver keeps the two
            // paired so the UVs do not drift.
            uvArray[i] = new Vector2(uvArray[i].x + 0.5f, uvArray[i].y);
        }
		
        fil.mesh.uv = uvArray;
		
        isOver = true;
    }

    public void mouseExit()
    {
    	if(!isActive)
    		return;
    		
    	currentLineState = ELineState.FADING_OUT;
    	if(!isOver) //makes sure this is only applied once
    		return;

        MeshFilter fil = (MeshFilter)gameObject.GetComponent("MeshFilter");
        Vector2[] uvArray = fil.mesh.uv;

        for (int i = 0; i < uvArray.Length; ++i)
        {
            uvArray[i] = new Vector2(uvArray[i].x - 0.5f, uvArray[i].y);
        }

        fil.mesh.uv = uvArray;
		
        isOver = false;
    }

    public void hit()
    {
    }
	
	private void fade(bool doFadeIn)
	{
		// Fading out starts at once, while fading in waits fadeDelay.
		currentFadeDelay = doFadeIn ? fadeDelay : 0;
		currentState = doFadeIn ? ENodeState.FADING_IN : ENodeState.FADING_OUT;
		currentLineState = ELineState.FADING_OUT;
		
		
		targetAlpha = isActive ? 1 : .15f;
		
		if(!doFadeIn)
		{
			// Removes the collider so a fading node cannot be hit; updateNode adds it back once
			// the node is fully IN.
			removeCollider();
		}
	}

    private void Update()
    {
        // Rebinds waypoint 3 whenever the player switches hero.
        if (FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentHero != currentSkeletonName)
        {
            findSkeletonConnector();
        }

        if (skeletonNode == null)
        {
            findSkeletonConnector();
        }

        if (skeletonNode == null)
        {
            return;
        }

        skeletonNode.update();

        if (levelIcon != null)
        {
            levelIcon.transform.renderer.material.mainTextureOffset = TEXTURE_OFFSET_BY_LEVEL[skeletonNode.heroItem == null || skeletonNode.heroItem.name == "noHeroItem" ? 0 : skeletonNode.heroItem.state.level];
        }
		if(currentFadeDelay > 0)
		{
			currentFadeDelay -= Mathf.CeilToInt(Time.deltaTime * 100.0f);
			return;
		}
		
		if(isActive)
		{
			// While active, the line is rebuilt every frame so it follows moving waypoints and the
			// current lineAlpha.
			Vector.DestroyLine (nodeLine);
			setLine();
			updateLine();
		}
		updateNode();
    }
    
    private void findSkeletonConnector()
    {
        ThirdPersonController tPC = FacadeManager.gameSceneFacade.findPlayer();

        if (tPC == null)
        {
            return;
        }

        GameObject player = tPC.gameObject;

        if (player == null)
        {
            return;
        }

        currentSkeletonName = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentHero;

        GameItem_PlayerSkeleton playerSkeleton = player.GetComponent<GameItem_PlayerSkeleton>();

        foreach (GameObject connector in playerSkeleton.connectors)
        {
            if (connector != null)
            {
                // Matches connectors named CON_ plus the id, except that id "10" maps to CON_17.
                if (connector.name == "CON_" + (id == "10" ? "17" : id))
                {
                    waypointObjectArray[3] = connector.transform;
                }
            }
        }

        if (waypointObjectArray[3] == null)
        {
            return;
        }

        if (skeletonNode == null)
        {
            skeletonNode = new SkeletonCon(this);
        }

        skeletonNode.skeletonCon = waypointObjectArray[3].gameObject;

        skeletonNode.findHeroItem();
    }
    
    private void updateNode()
    {
    	if(currentState != ENodeState.FADING_IN && currentState != ENodeState.FADING_OUT)
    		return;
    		
		// Steps 0.1 per call, so a fade from 0 to 1 takes 10 calls.
		nodeAlpha += currentState == ENodeState.FADING_IN ? FADE_SPEED : -FADE_SPEED;
		// Clamps alpha to the range 0 to targetAlpha. A disabled node therefore stops at 0.15,
		// never reaches 1, stays FADING_IN and gets no collider.
		nodeAlpha = Mathf.Max(Mathf.Min(nodeAlpha, targetAlpha), 0);
		
		
		// During fade-in the line copies the node alpha; during fade-out it is only pulled down to
		// match.
		if(currentState == ENodeState.FADING_IN)
			lineAlpha = nodeAlpha;
		
		
		if(currentState == ENodeState.FADING_OUT && nodeAlpha < lineAlpha)
			lineAlpha = nodeAlpha;
        
        
		setNodeAlpha(nodeAlpha);
		
		if(currentState == ENodeState.FADING_IN && nodeAlpha >= 1)
		{
			currentState = ENodeState.IN;
			
			addCollider();
		}
		
		if(currentState == ENodeState.FADING_OUT && nodeAlpha <= 0)
			currentState = ENodeState.OUT;
    }
    
    private void addCollider()
    {
    	// Adding is idempotent: an existing collider is kept.
    	if(nodeMeshCollider != null)
    		return;
    	
    	nodeMeshCollider = (MeshCollider)gameObject.AddComponent("MeshCollider");
    }
    
    private void removeCollider()
    {
    	if(nodeMeshCollider == null)
    		return;
    	
    	GameObject.Destroy(nodeMeshCollider);
    	nodeMeshCollider = null;
    }
    
    private void updateLine()
    {
    	// Skips the independent line fade while the node fades in, because updateNode drives
    	// lineAlpha then.
    	if(currentState == ENodeState.FADING_IN || !doFadeLinesIndependantly || (currentLineState != ELineState.FADING_IN && currentLineState != ELineState.FADING_OUT))
    		return;
		// Fades in at 0.1 per call, and fades out at 0.1 above 0.5 and 0.05 below it, so fading
		// from 1 takes 5 steps to reach 0.5 and 10 more to reach 0.
		lineAlpha += currentLineState == ELineState.FADING_IN ? FADE_SPEED : lineAlpha > 0.5 ? -FADE_SPEED : -LINE_FADE_OUT_SPEED;
		lineAlpha = Mathf.Max(Mathf.Min(lineAlpha, 1), 0);
		
		if(currentLineState == ELineState.FADING_OUT && lineAlpha <= 0)
			currentLineState = ELineState.OUT;
    }
    
    private void setLine()
    {
        if(linePointArray == null)
        	return;
        
        for (int n = 0; n < waypointObjectArray.Length; ++n)
        {
            linePointArray[n] = waypointObjectArray[n].position;
        }
        
    	// The alpha is put into the colour before SetLineParameters so the new line uses it.
    	lineColour.a = lineAlpha;
    	
    	Vector.SetLineParameters(lineColour, lineMat, lineWidth, 0, 0, LineType.Continuous, Joins.Open);
        nodeLine = Vector.MakeLine(id, linePointArray);
    	Vector.DrawLine3D(nodeLine);
    }
    
    private void setNodeAlpha(float alpha)
    {
    	FacadeManager.setAlphaOnAllChildernOf(this.gameObject, alpha);
    }
}
