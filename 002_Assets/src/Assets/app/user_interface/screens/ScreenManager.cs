/*
 * Holds every UI screen in one list, creating one screen object per EScreenType in init, and
 * forwards show, hide, events, per-frame update and GUI drawing to the matching entries. Every
 * lookup is a linear scan that compares each screen's EScreenType name. The order set in init is
 * the order in which update, onGUI and events reach the screens. That order also decides which
 * button getButtonOver reports, because later screens overwrite earlier results. init must run
 * before the other calls, since the list is null until then and only onGUI checks for that.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenManager : TreeItem
{
    /// <summary>
    /// Created in init and shrunk only by removeScreen; duplicates are possible if addScreen is
    /// called twice with the same type.
    /// </summary>
    private List<ScreenSuperclass> screens;

    public ScreenManager()
        : base()
    {
    }
    
    /// <summary>
    /// Screen types that hideAllExceptTopBars leaves visible; isFullScreenMenuShowing also ignores
    /// both of them.
    /// </summary>
    private static EScreenType[] topBars = new EScreenType[]{EScreenType.HERO_FACTORY, EScreenType.HUD_SCREEN};
    
    /// <summary>
    /// Calling this again replaces the list, so previously created screens and their state are
    /// dropped and every screen is rebuilt and re-initialised.
    /// </summary>
    public override void init()
    {
        // Each addScreen call below appends, so this order is the iteration order for update,
        // onGUI, receiveEvent and getButtonOver; for example NOTIFICATION_POP_UP, added last, is
        // drawn after all others and its button wins in getButtonOver.
        screens = new List<ScreenSuperclass>();
        
        addScreen(EScreenType.HERO_POINT_CONFIRMATION_SCREEN);
        addScreen(EScreenType.HERO_POINT_ERROR_SCREEN);
        
        addScreen(EScreenType.HERO_MANAGER);
        addScreen(EScreenType.CAROSEL_SCREEN_ENTRY_BAR);
        addScreen(EScreenType.HERO_SELECT);
        addScreen(EScreenType.SELECT_MISSION_SCREEN);
        addScreen(EScreenType.HERO_FACTORY);
        addScreen(EScreenType.LEVEL_SELECT_ENTRY_BAR);
        addScreen(EScreenType.RESEARCH_AND_DEVELOPMENT_ENTRY_BAR);
        addScreen(EScreenType.RESEARCH_AND_DEVELOPMENT);
        
        addScreen(EScreenType.LOADING_SCREEN);
        addScreen(EScreenType.MISSION_BRIEFING_SCREEN);
        addScreen(EScreenType.ENTER_CODE_ENTRY_BAR);
        addScreen(EScreenType.ENTER_CODE_SCREEN);
        addScreen(EScreenType.INTRO_SCREEN);
        addScreen(EScreenType.HUD_SCREEN);
        
        addScreen(EScreenType.STATISTICS_SCREEN_ENTRY_BAR);
        addScreen(EScreenType.STATISTICS_SCREEN);
        
        addScreen(EScreenType.CONFIRMATION_POP_UP);
        addScreen(EScreenType.TRANSITION_SCREEN);
        addScreen(EScreenType.PAUSE_SCREEN);
        addScreen(EScreenType.MISSION_OUTRO_SCREEN);
        // Only added when the data facade reports a demo build; otherwise addScreen returns
        // without adding, so show and hide calls for DEMO_SCREEN do nothing and the indexer
        // returns null.
        addScreen(EScreenType.DEMO_SCREEN);
        addScreen(EScreenType.BOSS_SCREEN_BLACK_PHANTOM);
		addScreen(EScreenType.BOSS_SCREEN_JAWBLADE);
		addScreen(EScreenType.BOSS_SCREEN_TOXIC_REAPER);
		addScreen(EScreenType.BOSS_SCREEN_THORNRAXX);
		addScreen(EScreenType.BOSS_SCREEN_SPLITFACE);
        addScreen(EScreenType.HELP_POP_UP);
        addScreen(EScreenType.NOTIFICATION_POP_UP);
        
       
    }
    
    /// <summary>
    /// Returns the first screen whose type matches, or null when that type was never added or has
    /// been removed.
    /// </summary>
    public ScreenSuperclass this[EScreenType screenName] 
    {
        get
        {   
            foreach (ScreenSuperclass s in screens)
            {
                if (s.name == screenName)
                {
                    return s;
                }
            }
            return null;
        }
    }
    
    /// <summary>
    /// Forwards to every screen, visible or not; each one reloads its "localisation." + screenName
    /// item and passes localisation down to its component groups.
    /// </summary>
    public void initLocalistation()
    {
        foreach (ScreenSuperclass s in screens)
        {
            s.initLocalisation();
        }
    }
    
    /// <summary>
    /// Only visible screens receive the event; a hidden screen gets nothing from here.
    /// </summary>
    public override void receiveEvent(TreeItem eventTreeItem)
    {
        foreach (ScreenSuperclass screen in screens)
        {
            if (screen.isVisible)
            {
                screen.receiveEvent(eventTreeItem);
            }
        }
    }
    
    // no transition
    public void showScreen(EScreenType screenName, string transitionName)
    {
        // Only an empty transition name leads to a show; any non-empty name does nothing, and
        // transitionName must not be null because its Length is read.
        if (transitionName.Length == 0)
        {
            showScreen(screenName);    
        }
    }
    
    /// <summary>
    /// Shows every entry of that type without hiding any others, so several screens can be visible
    /// at once.
    /// </summary>
    public void showScreen(EScreenType screenName)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == screenName)
            {
                s.showScreen();
            }
        }
    }
    
    public void hideScreen(EScreenType screenName)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == screenName)
            {
                s.hideScreen();
            }
        }
    }
    
    /// <summary>
    /// Only visible screens are hidden, so hideScreen overrides are not re-run on screens that are
    /// already hidden.
    /// </summary>
    public void hideAll()
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.isVisible)
            {
                s.hideScreen();
            }
        }
    }
    
    /// <summary>
    /// For each visible screen the topBars list is checked; for example with HUD_SCREEN and
    /// PAUSE_SCREEN visible, only PAUSE_SCREEN is hidden.
    /// </summary>
    public void hideAllExceptTopBars()
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.isVisible)
            {
                bool hideScreen = true;
                foreach(EScreenType exception in topBars)
                {
                    if (exception == s.name)
                    {
                        hideScreen = false;
                        break;
                    }
                }
                
                if (hideScreen)
                {
                    s.hideScreen();     
                }
            }
        }
    }
    
    /// <summary>
    /// The base ScreenSuperclass implementation accepts only "moveUP" and logs a warning in debug
    /// builds for any other action.
    /// </summary>
    public void specialAction(EScreenType screenName, string specialAction)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == screenName)
            {
                s.specialAction(specialAction);
            }
        }
    }
    
    /// <summary>
    /// The matching entry is cast to NotificationPopUp; if that screen was removed, the call does
    /// nothing.
    /// </summary>
    public void showNotification(string title, string subtitle, string guiStyle)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == EScreenType.NOTIFICATION_POP_UP)
            {
                ((NotificationPopUp)s).newNotification(title, subtitle, guiStyle);
            }
        }
    }
    
    public void showHelpNotification(TreeItem notification)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == EScreenType.HELP_POP_UP)
            {
                ((HelpPopUp)s).newNotification(notification);
            }
        }
    }
    
    /// <summary>
    /// Answers from the first HELP_POP_UP entry only, and returns false when there is none.
    /// </summary>
    public bool isHelpDialogShowing()
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == EScreenType.HELP_POP_UP)
            {
                return ((HelpPopUp)s).isHelpNotificationShowing();
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Maps each type to its concrete screen class; types without a case, and DEMO_SCREEN outside
    /// demo builds, leave screenAdd null so nothing is added. A created screen is appended and then
    /// has its init run straight away, which in the base class fetches the help pop-up event item.
    /// </summary>
    public void addScreen(EScreenType screenName)
    {
        ScreenSuperclass screenAdd = null;
        switch (screenName)
        {
            case EScreenType.HERO_MANAGER :
                screenAdd = new HeroManagerScreen(screenName);
                break;
            case EScreenType.HERO_FACTORY:
                screenAdd = new HeroFactoryScreen(screenName);
                break;
            case EScreenType.HERO_SELECT:
                screenAdd = new HeroSelectScreen(screenName);
                break;
            case EScreenType.CAROSEL_SCREEN_ENTRY_BAR:
                screenAdd = new CaroselEntryBarScreen(screenName);
                break;
            case EScreenType.RESEARCH_AND_DEVELOPMENT:
                screenAdd = new ResearchAndDevelopmentScreen(screenName);
                break;
            case EScreenType.RESEARCH_AND_DEVELOPMENT_ENTRY_BAR:
                screenAdd = new RnDEntryBarScreen(screenName);
                break;
            case EScreenType.HERO_POINT_CONFIRMATION_SCREEN:
                screenAdd = new HeroPointConfirmationScreen(screenName);
                break;
            case EScreenType.HERO_POINT_ERROR_SCREEN:
                screenAdd = new HeroPointErrorScreen(screenName);
                break;
            case EScreenType.LOADING_SCREEN:
                screenAdd = new LoadingScreen(screenName);
                break;
            case EScreenType.SELECT_MISSION_SCREEN:
                screenAdd = new SelectMissionScreen(screenName);
                break;
            case EScreenType.LEVEL_SELECT_ENTRY_BAR:
                screenAdd = new LevelSelectEntryBarScreen(screenName);
                break;
            case EScreenType.NOTIFICATION_POP_UP:
                screenAdd = new NotificationPopUp(screenName);
                break;
            case EScreenType.HELP_POP_UP:
                screenAdd = new HelpPopUp(screenName);
                break;
            case EScreenType.MISSION_BRIEFING_SCREEN:
                screenAdd = new MissionBriefingScreen(screenName);
                break;
            case EScreenType.ENTER_CODE_ENTRY_BAR:
                screenAdd = new EnterCodeEntryBarScreen(screenName);
                break;
            case EScreenType.ENTER_CODE_SCREEN:
                screenAdd = new EnterCodeScreen(screenName);
                break;
            case EScreenType.INTRO_SCREEN:
                screenAdd = new IntroScreen(screenName);
                break;
            case EScreenType.HUD_SCREEN:
                screenAdd = new HudScreen(screenName);
                break;
            case EScreenType.CONFIRMATION_POP_UP:
                screenAdd = new ConfirmationPopUp(screenName);
                break;
            case EScreenType.TRANSITION_SCREEN:
                screenAdd = new TransitionScreen(screenName);
                break;
            case EScreenType.STATISTICS_SCREEN:
                screenAdd = new StatisticsScreen(screenName);
                break;
            case EScreenType.STATISTICS_SCREEN_ENTRY_BAR:
                screenAdd = new StatisticsScreenEntryBarScreen(screenName);
                break;
            case EScreenType.PAUSE_SCREEN:
                screenAdd = new pauseScreen(screenName);
                break;
            case EScreenType.MISSION_OUTRO_SCREEN:
                screenAdd = new MissionOutroScreen(screenName);
                break;
            case EScreenType.DEMO_SCREEN:
                if (FacadeManager.dataFacade.isDemo)
                {
                    screenAdd = new DemoScreen(screenName);
                }
                break;
            case EScreenType.BOSS_SCREEN_BLACK_PHANTOM:
                screenAdd = new BossScreenBlackPhantom(screenName);
                break;
            case EScreenType.BOSS_SCREEN_JAWBLADE:
                screenAdd = new BossScreenJawblade(screenName);
                break;
            case EScreenType.BOSS_SCREEN_TOXIC_REAPER:
                screenAdd = new BossScreenToxicReapa(screenName);
                break;
            case EScreenType.BOSS_SCREEN_THORNRAXX:
                screenAdd = new BossScreenThornraxx(screenName);
                break;
            case EScreenType.BOSS_SCREEN_SPLITFACE:
                screenAdd = new BossScreenSplitface(screenName);
                break;
            default:
                break;
        }
        
        if (screenAdd == null)
        {
            return;
        }
        
        screens.Add(screenAdd);
        screenAdd.init();
    }
    
    /// <summary>
    /// The top of the path is compared with each screen's string screenName, not its EScreenType.
    /// That entry is popped and the rest of the stack is handed to the matching screen, which pops
    /// the next component name. The stack must not be empty here, because Pop throws on an empty
    /// Stack.
    /// </summary>
    public void addRemoveEmphasisOn(Stack<string> path, bool doAdd)
    {
        string screenName = path.Pop();
        foreach (ScreenSuperclass screen in screens)
        {
            if (screen.screenName == screenName)
            {
                screen.addRemoveEmphasisOn(path, doAdd);    
            }
        }
    }
    
    /// <summary>
    /// Gets the button over.
    /// </summary>
    /// <returns>
    /// The button over.
    /// </returns>
    public ButtonSuperclass getButtonOver()
    {
        // Visible screens are asked in list order and each non-null answer replaces the previous
        // one. For example, if HERO_MANAGER and NOTIFICATION_POP_UP both report a button, the
        // pop-up's button is returned.
        ButtonSuperclass selectBtn = null;
        foreach (ScreenSuperclass s in screens)
        {
            if (s.isVisible)
            {
                ButtonSuperclass tempBtn = s.getButtonOver();
                if (tempBtn != null)
                {
                    selectBtn = tempBtn;
                }
            }
            
        }
        return selectBtn;
    }
    
    /// <summary>
    /// Removes only the first match; the break is needed because continuing a foreach after
    /// changing the list would throw.
    /// </summary>
    public void removeScreen(EScreenType screenName)
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == screenName)
            {
                screens.Remove(s);
                break;
            }
        }
    }
    
    public void update()
    {
        // Converts Unity's frame time in seconds to whole milliseconds, so 0.0167 s becomes 17.
        // Every screen receives it, and the base update ignores it while the screen is hidden.
        int elapsedTime = Mathf.RoundToInt(Time.deltaTime * 1000);
        foreach (ScreenSuperclass s in screens)
        {
            s.update(elapsedTime);
        }
    }

    public void onGUI()
    {
        // Guards the case where drawing starts before init has created the list.
        if (screens == null || screens.Count == 0)
        {
            return;
        }

        foreach (ScreenSuperclass s in screens)
        {
            s.onGUI();
        }
    }
    
    /// <summary>
    /// Reports the pause screen's visibility, and false if no pause screen exists.
    /// </summary>
    public bool isPaused()
    {
        foreach (ScreenSuperclass s in screens)
        {
            if (s.name == EScreenType.PAUSE_SCREEN)
            {
                return s.isVisible;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True as soon as any visible screen is outside the exclusion list. For example, only
    /// HUD_SCREEN and NOTIFICATION_POP_UP visible gives false, while a visible PAUSE_SCREEN gives
    /// true.
    /// </summary>
    public bool isFullScreenMenuShowing()
    {
        foreach (ScreenSuperclass screen in screens)
        {
            if (screen.isVisible 
            && screen.name != EScreenType.UNKNOWN 
            && screen.name != EScreenType.HELP_POP_UP 
            && screen.name != EScreenType.HUD_SCREEN 
            && screen.name != EScreenType.LEVEL_SELECT_ENTRY_BAR 
            && screen.name != EScreenType.NOTIFICATION_POP_UP
            && screen.name != EScreenType.HERO_FACTORY
            && screen.name != EScreenType.STATISTICS_SCREEN_ENTRY_BAR)
            {
                return true;
            }    
        }
        return false;
    }
}
