/*
 * Shows a tooltip for whatever is under the pointer. A UI button is checked first and is shown at
 * once. Otherwise a 3D object is found by a raycast from the selected camera, and its tooltip
 * appears only after the pointer has lingered 0.5 s. Tooltip text comes from the
 * localisation.toolTips items keyed by button or object name. A 3D tooltip also attaches a
 * camera-facing emphasis marker sized to the object. onGUI draws a grey box and the text just
 * above the pointer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToolTips : TreeItem 
{	
	public ToolTips()
        : base()
    {
        toolTipLocalisations = new Dictionary<string, string>();
    }
	
	private static string GUI_STYLE_NAME = "whiteLbl14";
	private static float TOOLTIP_WAIT_TIME = 0.5f;	
	private static Color BACKGROUND_COLOUR = new Color(0.3f, 0.3f, 0.3f);
	private static string BACKGROUND_STYLE_NAME = string.Empty;	
	private static float BOX_HEIGHT = 20.0f;
	/// <summary>
	/// Box width in pixels per character; a 10-character text gives a 120 × 20 box.
	/// </summary>
	private static float BOX_WIDTH_MULTIPLYER = 12.0f;
	
	private TreeItem toolTipLocalTreeItem;
	
    /// <summary>
    /// Filled once from localisation; update retries the fill while it is still empty.
    /// </summary>
    private Dictionary<string, string> toolTipLocalisations;
	
    private Camera mainCamera;
    private string lastMouseOverName;
    
    private GameObject emphasisPrefab;
    private GameObject emphasis;
    
    private float currentToolTipWaitTime;
    private bool isToolTipShowing;
    
    private string textShown;
    private Vector2 screenPos;
    private Vector2 boxDimensions;
    private Texture2D backgroundMat;
    
    /// <summary>
    /// When set, any hit object shows its raw name even without a localisation entry.
    /// </summary>
    private bool debug3D;
    /// <summary>
    /// When set, every button under the pointer shows a tooltip, using its name if no localisation
    /// entry exists.
    /// </summary>
    private bool debugMenu;

    public override void init()
    {
        base.init();
        initDictionary();
        debug3D = getItem("debug3D").Value.Bool;
        debugMenu = getItem("debugGUI").Value.Bool;
        // Two-step lookup: the "lookUp.Emphasis" item holds a path string, which is then resolved
        // to the prefab GameObject.
        emphasisPrefab = FacadeManager.Instance.getItem(FacadeManager.Instance.getItem("lookUp.Emphasis").Value.String).Value.GameObject;
    }

    private void initDictionary()
    {
        // Already filled, so nothing is reloaded.
        if (toolTipLocalisations.Count != 0)
        {
            return;
        }
        
        toolTipLocalTreeItem = FacadeManager.Instance.getItem("localisation.toolTips");

        if (toolTipLocalTreeItem == null)
        {
            return;
        }

        foreach (TreeItem i in toolTipLocalTreeItem.items)
        {
            // Dictionary.Add throws on a duplicate id, so item ids under localisation.toolTips
            // must be unique.
            toolTipLocalisations.Add(i.getId(), i.Value.String);
        }
    }
	
	private void initMainCamera()
	{
		// May yield null; update retries each frame until a camera is found.
		mainCamera = FacadeManager.gameSceneFacade.findSelectedCamera();
	}
	
	public void update()
    {        
        ButtonSuperclass button = FacadeManager.screenFacade.getButtonOver();
        if (button != null)
        {
            // Button tooltips return before the raycast and wait timer, so they show with no delay
            // and get no emphasis marker.
            if (debugMenu || toolTipLocalisations.ContainsKey(button.name)) 
            {
                showToolTip(button.name);
                return;
            }
        }
        
        // A full-screen menu hides 3D tooltips, but the button check above still runs first.
        if (FacadeManager.screenFacade.isFullScreenMenuShowing())
        {
            hideToolTip();
            return;
        }

        if (mainCamera == null)
        {
			initMainCamera();
            if (mainCamera == null)
            {
                hideToolTip();
                return;
            }
        }
        
        if (toolTipLocalisations.Count == 0)
        {
            initDictionary();
            if (toolTipLocalisations.Count == 0)
            {
                hideToolTip();
                return;
            }
        }

        RaycastHit hit;
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit))
        {
            String name = hit.collider.gameObject.name;
            // && binds tighter than ||, so this reads as (not debug3D and no entry for the name)
            // or distance below 1.0; objects closer than one unit never show a tooltip.
            if (!debug3D && !toolTipLocalisations.ContainsKey(name) || hit.distance < 1.0f)
            {
                hideToolTip();
                return;
            }
            
            // On the first frame over a new object its name is recorded; later frames on the same
            // object add Time.deltaTime until 0.5 s is reached, after which the tooltip is shown
            // each frame.
            if (name != lastMouseOverName)
            {
                hideToolTip();              
                lastMouseOverName = name;
            }
            else if (currentToolTipWaitTime >= TOOLTIP_WAIT_TIME)
            {
                showToolTip(name);
                // showToolTip skips rebuilding when the text is unchanged, and setEmphasis returns
                // while a marker already exists, so repeated frames create nothing new.
                setEmphasis(hit.collider.gameObject, hit.point);
            }
            else
            {
                currentToolTipWaitTime += Time.deltaTime;
            }
        }
        else
        {
            hideToolTip();
        }
    }
    
    private void setEmphasis(GameObject objectToAddEmphasisTo, Vector3 contactpoint)
    {
        if (emphasis != null || emphasisPrefab == null)
        {
            return;
        }
        
        Renderer renderer = (Renderer)objectToAddEmphasisTo.GetComponentInChildren(typeof(Renderer));
        bool hasNoRenderer = (renderer == null);
        Bounds bounds = hasNoRenderer ? new Bounds() : renderer.bounds;
        // The marker is centred on the renderer bounds, or at the ray hit point when the object
        // has no renderer in its children.
        Vector3 emphasisPos = hasNoRenderer ? contactpoint : bounds.center;
        
        emphasis = new GameObject();
        emphasis.transform.position = emphasisPos;

				
        emphasis.transform.LookAt(mainCamera.transform);
        GameItem_FaceTargetScript faceTarget = (GameItem_FaceTargetScript)emphasis.AddComponent(typeof(GameItem_FaceTargetScript));
        faceTarget.target = mainCamera.transform;
		
        GameObject emphasisVisual = (GameObject)UnityEngine.Object.Instantiate(emphasisPrefab);
        // LookAt points the holder's forward at the camera, so subtracting it places the visual
        // one unit further from the camera than the centre.
        emphasisVisual.transform.position = emphasisPos - emphasis.transform.forward;
        
        emphasisVisual.transform.LookAt(mainCamera.transform);
        // Uses the largest bounds dimension, so bounds of 2 × 0.5 × 3 give a uniform scale of 3.
        float scale = hasNoRenderer ? 1.0f : Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
        emphasisVisual.transform.localScale = new Vector3(scale, scale, scale);
        
        emphasisVisual.transform.parent = emphasis.transform;
        // Parenting to the hovered object makes the marker follow it.
        emphasis.transform.parent = objectToAddEmphasisTo.transform;
    }
    
    private void removeEmphasis()
    {
        emphasis.transform.parent = null;
        UnityEngine.Object.Destroy(emphasis);
    }
    
    private void showToolTip(string key)
    {
        // Falls back to the raw key in debug3D mode or when no localisation exists.
        string text = (debug3D || !toolTipLocalisations.ContainsKey(key)) ? key : toolTipLocalisations[key];
        // When the same text is already showing, the box keeps the position it first appeared at.
        if (isToolTipShowing && text == textShown)
        {
            return;
        }
		
        textShown = text;
        
        screenPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        
        isToolTipShowing = true;
        
        boxDimensions = new Vector2(textShown.Length * BOX_WIDTH_MULTIPLYER, BOX_HEIGHT);
        // Centres the box horizontally on the pointer and places it just above it, turning Unity's
        // bottom-up mouse y into top-down GUI y. For example, "Hello" with the mouse at (400, 300)
        // on a 600-pixel-high screen gives a 60 × 20 box at (370, 280).
        screenPos = new Vector2(Input.mousePosition.x - (boxDimensions.x / 2.0f), Screen.height - Input.mousePosition.y - boxDimensions.y);
        
        // A new texture is built each time the text changes; it is filled pixel by pixel and
        // uploaded by Apply.
        backgroundMat = new Texture2D(Mathf.FloorToInt(boxDimensions.x), Mathf.FloorToInt(boxDimensions.y));
        for (int i = 0; i < boxDimensions.x; ++i)
        {
            for (int j = 0; j < boxDimensions.y; ++j)
            {
                backgroundMat.SetPixel(i, j, BACKGROUND_COLOUR);
            }
        }
        backgroundMat.Apply();
    }
    
    private void hideToolTip()
    {
        // Hiding when nothing is showing leaves the wait timer untouched.
        if (!isToolTipShowing)
        {
            return;
        }
        
        if (emphasis != null)
        {
            removeEmphasis();
        }
        
        currentToolTipWaitTime = 0.0f;
        
        isToolTipShowing = false;
    }
    
    public void onGUI()
    {
        if (!isToolTipShowing)
        {
            return;
        }
        
        // The hero manager's GUI skin supplies the text style named by GUI_STYLE_NAME.
        GUI.skin = FacadeManager.Instance.getItem("prototypes.screens.heroManager.heroSkin").Value.GUISkin;
        // With no background style name, the generated grey texture is drawn instead.
        if (string.IsNullOrEmpty(BACKGROUND_STYLE_NAME))
        {
            // The background is shifted 8 pixels right and 4 pixels up from the text rectangle.
            GUI.Label(new Rect(screenPos.x + 8, screenPos.y - 4, boxDimensions.x, boxDimensions.y), backgroundMat);
        }
        else
        {
            GUI.Label(new Rect(screenPos.x + 8, screenPos.y - 4, boxDimensions.x, boxDimensions.y), string.Empty, BACKGROUND_STYLE_NAME);
        }
        GUI.Label(new Rect(screenPos.x, screenPos.y, boxDimensions.x, boxDimensions.y), textShown, GUI_STYLE_NAME);
    }
}
