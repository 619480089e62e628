/*
 * Base class for one UI screen. It owns a list of component groups and a list of animated
 * component groups, keeps a visibility flag, and turns keyboard keys into presses of optional
 * navigation buttons. Both group lists share one display counter, so the order in which groups are
 * added sets their drawing order. showScreen and hideScreen set the flag and pass visibility to
 * every group, and update and onGUI do nothing while the flag is false. Subclasses react through
 * onButtonPress and receiveEvent, and must let the base init run for showHelpPopUp to work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ScreenSuperclass
{      
    public EScreenType name;
    public bool isVisible;
    
    /// <summary>
    /// Next display index to hand out; it equals the number of groups added through the two add
    /// methods.
    /// </summary>
    private int currentDisplayIndex;
    
    /// <summary>
    /// When set by a subclass, update presses it on Space or Return; the buttons below map W/Up,
    /// Escape/S/Down, Escape/Backspace, A/Left and D/Right the same way.
    /// </summary>
    protected ButtonSuperclass actionBtn;
    protected ButtonSuperclass forwardBtn;
    protected ButtonSuperclass backwardBtn;
    protected ButtonSuperclass escBtn;
    protected ButtonSuperclass leftBtn;
    protected ButtonSuperclass rightBtn;

    public List<ComponentGroup> componentGroups;
    public List<AnimatedComponentGroup> animatedComponentGroups;
    
    /// <summary>
    /// Loaded from "localisation." + screenName in initLocalisation or lazily in showScreen.
    /// </summary>
    public TreeItem localisationScreen;
    
    /// <summary>
    /// Used both as the localisation key suffix and as the name matched by
    /// ScreenManager.addRemoveEmphasisOn; left unchanged, the key is "localisation.default".
    /// </summary>
    public string screenName = "default";
    public string skinPath = "default";
    /// <summary>
    /// Fetched in init and reused by showHelpPopUp, so init must run first.
    /// </summary>
    private TreeItem helpPopUpEventItem;
    
    public ScreenSuperclass(EScreenType name)
    {        
        this.name = name;
        componentGroups = new List<ComponentGroup>();
        animatedComponentGroups = new List<AnimatedComponentGroup>();
        currentDisplayIndex = 0;
    }
    
    public virtual void init()
    {
        helpPopUpEventItem = FacadeManager.Instance.getItem("events.Global.helpPopUp");
    }
    
    public virtual void initLocalisation()
    {
        localisationScreen = FacadeManager.Instance.getItem("localisation." + screenName);
        
        foreach (ComponentGroup cg in componentGroups)
        {
            cg.initLocalisation();
        }
        
        foreach (AnimatedComponentGroup acg in animatedComponentGroups)
        {
            acg.initLocalisation();
        }
    }
    
    /// <summary>
    /// Shares the counter with addComponentGroup; adding group A, then animated group B, then group
    /// C gives indexes 0, 1 and 2, and onGUI draws them in that order.
    /// </summary>
    public virtual void addAnimatedComponentGroup(AnimatedComponentGroup animatedComponentGroup)
    {
        animatedComponentGroup.displayIndex = currentDisplayIndex;
        animatedComponentGroups.Add(animatedComponentGroup);
        currentDisplayIndex++;
    }
    
    public virtual void addComponentGroup(ComponentGroup componentGroup)
    {
        componentGroup.displayIndex = currentDisplayIndex;
        componentGroups.Add(componentGroup);
        currentDisplayIndex++;
    }

    /// <summary>
    /// "moveUP" is accepted silently; any other action is ignored apart from a warning in debug
    /// builds.
    /// </summary>
    public virtual void specialAction(string specialAction)
    {
        switch (specialAction)
        {
            case "moveUP" :
                break;
            default :
                if (Debug.isDebugBuild) { Debug.LogWarning("No Special action [" + specialAction + "] for screen [" + name + "]"); }
                break;
        }
    }
    
    public virtual void receiveEvent(TreeItem eventTreeItem)
    {
    }
    
    public virtual void onButtonPress(ButtonSuperclass btnPressed)
    {
    }
    
    public virtual void showScreen()
    {
        // Covers screens shown before initLocalisation has run.
        if (localisationScreen == null)
        {
            localisationScreen = FacadeManager.Instance.getItem("localisation." + screenName);
        }
        
        isVisible = true;
        
        foreach (ComponentGroup cg in componentGroups)
        {
            cg.setVisiblity(true);
        }
        
        foreach (AnimatedComponentGroup acg in animatedComponentGroups)
        {
            acg.setVisiblity(true);
        }
    }
    
    public virtual void hideScreen()
    {
        isVisible = false;
        
        foreach (ComponentGroup cg in componentGroups)
        {
            cg.setVisiblity(false);
        }
        
        foreach (AnimatedComponentGroup acg in animatedComponentGroups)
        {
            acg.setVisiblity(false);
        }
    }
    
    /// <summary>
    /// Does nothing on an empty path; otherwise pops one component name and passes the remaining
    /// path to every group in both lists with that name.
    /// </summary>
    public void addRemoveEmphasisOn(Stack<string> path, bool doAdd)
    {
        if (path.Count == 0)
        {
            return;
        }
        
        string componentName = path.Pop();
        foreach (ComponentGroup componentGroup in componentGroups)
        {
            if (componentGroup.name == componentName)
            {
                componentGroup.addRemoveEmphasisOn(path, doAdd);
            }
        }
        
        foreach (AnimatedComponentGroup animatedComponentGroup in animatedComponentGroups)
        {
            if (animatedComponentGroup.name == componentName)
            {
                animatedComponentGroup.addRemoveEmphasisOn(path, doAdd);
            }
        }
    }
    
    /// <summary>
    /// Visible regular groups are checked first and visible animated groups after them, so an
    /// animated group's button replaces a regular group's button found earlier.
    /// </summary>
    public ButtonSuperclass getButtonOver()
    {
        ButtonSuperclass selectBtn = null;
        foreach (ComponentGroup cg in componentGroups)
        {
            if (cg.isVisible)
            {
                ButtonSuperclass tempBtn = cg.getButtonOver(Vector2.zero);
                if (tempBtn != null)
                {
                    selectBtn = tempBtn;
                }
            }
        }
        
        foreach (AnimatedComponentGroup acg in animatedComponentGroups)
        {
            if (acg.isVisible)
            {
                ButtonSuperclass tempBtn = acg.getButtonOver(Vector2.zero);
                if (tempBtn != null)
                {
                    selectBtn = tempBtn;
                }
            }
        }
        
        return selectBtn;
    }

    public virtual void moveIn()
    {
    }
    
    public virtual void moveOut()
    {
    }
    
    public void showHelpPopUp(string helpId)
    {
        // Writes the id into the shared event item's "helpId" child before dispatching it, so the
        // latest id is the one sent.
        helpPopUpEventItem.getItem("helpId").Value.String = helpId;
        FacadeManager.Instance.publicDispatchEvent(helpPopUpEventItem);
    }
    
    public virtual void update(int elapsedTime)
    {
        if (!isVisible)
        {
            return;
        }
        
        // Groups are updated before key input is checked each frame.
        foreach (ComponentGroup cg in componentGroups)
        {
            cg.update();
        }
        
        foreach (AnimatedComponentGroup acg in animatedComponentGroups)
        {
            acg.update();
        }
        
        if (actionBtn != null)
        {
            // GetKeyUp is true only on the frame the key is released, so each release presses the
            // button once.
            if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return))
            {
                onButtonPress(actionBtn);
            }
        }

        if (forwardBtn  != null)
        {
            if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.UpArrow))
            {
                onButtonPress(forwardBtn);
            }
        }
        
        if (backwardBtn != null)
        {
            // Escape is also bound to escBtn below, so when both buttons are set one Escape
            // release presses backwardBtn first and then escBtn.
            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.S) || Input.GetKeyUp(KeyCode.DownArrow))
            {
                onButtonPress(backwardBtn);
            }
        }
        
        if (escBtn  != null)
        {
            if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Backspace))
            {
                onButtonPress(escBtn);
            }
        }

        if (leftBtn  != null)
        {
            if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.LeftArrow))
            {
                onButtonPress(leftBtn);
            }
        }
        
        if (rightBtn != null)
        {
            if (Input.GetKeyUp(KeyCode.D) || Input.GetKeyUp(KeyCode.RightArrow))
            {
                onButtonPress(rightBtn);
            }
        }
    }
    
    public virtual void onGUI()
    {
        if (!isVisible)
        {
            return;
        }
        
        // Walks display indexes in ascending order and scans both lists at each index, so groups
        // added earlier are drawn before later ones whichever list they are in.
        for (int i = 0; i <= currentDisplayIndex; ++i)
        {
            foreach (ComponentGroup cg in componentGroups)
            {
                if (cg.displayIndex == i)
                {
                    cg.onGUI();
                }
            }
            
            foreach (AnimatedComponentGroup acg in animatedComponentGroups)
            {
                if (acg.displayIndex == i)
                {
                    acg.onGUI();
                }
            }
        }
    }
}
