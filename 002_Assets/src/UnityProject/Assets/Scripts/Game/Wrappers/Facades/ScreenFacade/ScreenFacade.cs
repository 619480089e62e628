/*
 * Routes screen events to a ScreenManager and wraps it with pass-through calls. init fetches the
 * manager from the tree item named "screenManager". receiveEvent then reads the event's "event"
 * string. A "changeScreen" event picks a screen from its "screen" value, often after hiding either
 * every screen or every screen except the top bars. Every other event name goes to the manager
 * unchanged. Pop-up events build a title and description before asking the manager for a
 * notification. init must run before receiveEvent or any forwarding member, since they all use the
 * manager it stores.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class ScreenFacade : TreeItem
{
	ScreenManager			screenManager;

	public ScreenFacade()
	{
	}

	public override void init()
	{
		screenManager = (ScreenManager) getItem( "screenManager" );
		base.init();
	}

	
	public override void receiveEvent( TreeItem eventTreeItem )
	{
		switch ( eventTreeItem.getItem( "event" ).Value.String )
		{
			case "changeScreen":
			{
				TreeItem isGameScreen = eventTreeItem.getItem( "game" );
				// A missing "game" item counts as false, so only events explicitly flagged as
				// game-only are filtered out.
				bool isNoShowEvent = (isGameScreen != null && isGameScreen.Value.Bool) ? true : false;
				// Game-only events arriving outside the game scene are dropped whole, before any
				// screen is hidden.
				if( isNoShowEvent == true && FacadeManager.gameSceneFacade.isGameScene() == false )
				{
					if( Debug.isDebugBuild == true )
					{
						Debug.LogWarning( "Game-Only event ignored" );
					}
					return;
				}

				// Screen values with no matching case do nothing, and the manager is not told
				// about them.
				switch ( eventTreeItem.getItem( "screen" ).Value.String )
				{
					// Shown over the current screens without hiding any. The event itself is then
					// forwarded, so the manager also sees its data.
					case "ConfirmationPopUp":
						showScreen( EScreenType.CONFIRMATION_POP_UP );
						screenManager.receiveEvent( eventTreeItem );
					break;


					case "HeroFactory":
						// HeroFactory, HUD, HeroSelect, LoadingScreen, RD_FromHF, Transition,
						// DemoScreen and BossScreen hide every screen first. Most other cases keep
						// the top bars.
						screenManager.hideAll();
						showScreen( EScreenType.HERO_FACTORY );
						break;


					case "CaroselScreenEntryBar":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.CAROSEL_SCREEN_ENTRY_BAR );
						break;


					case "HeroPointConfirmationScreen":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.HERO_POINT_CONFIRMATION_SCREEN );
						screenManager.receiveEvent( eventTreeItem );
						break;
	
					case "HeroPointErrorScreen":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.HERO_POINT_ERROR_SCREEN );
						break;
	
					
					case "HeroManager":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.HERO_MANAGER );
						break;


					case "HeroManagerFromRD":
						screenManager.hideAllExceptTopBars();
						// The hero manager screen is fetched by its type and shown through its own
						// showScreenWithOptions instead of the manager's showScreen. The as-cast
						// yields null if the registered screen is another type.
						HeroManagerScreen hmScreen = screenManager[EScreenType.HERO_MANAGER] as HeroManagerScreen;
						hmScreen.showScreenWithOptions();
						break;


					case "HUD":
						screenManager.hideAll();
						showScreen( EScreenType.HUD_SCREEN );
						break;


					case "EnterCodeEntryBar":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.ENTER_CODE_ENTRY_BAR );
						break;


					case "EnterCodeScreen":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.ENTER_CODE_SCREEN );
						break;


					// Intro and pause screens are shown on top of whatever is already visible.
					case "IntroScreen":
						showScreen( EScreenType.INTRO_SCREEN );
						break;


					case "HeroSelect":
						screenManager.hideAll();
						showScreen( EScreenType.HERO_SELECT );
						break;


					case "LevelSelect":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.SELECT_MISSION_SCREEN );
						break;
	
	
					case "LevelSelectEntryBar":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.LEVEL_SELECT_ENTRY_BAR );
						break;
	
	
					case "StatisticsScreenEntryBar":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.STATISTICS_SCREEN_ENTRY_BAR );
						break;
	
	
					case "StatisticsScreen":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.STATISTICS_SCREEN );
						break;


					case "LoadingScreen":
						screenManager.hideAll();
						showScreen( EScreenType.LOADING_SCREEN );
						break;


					// Hides every screen except the top bars and shows nothing new.
					case "hideAll":
						screenManager.hideAllExceptTopBars();
						break;


					case "RD_FromHM":
						screenManager.hideAllExceptTopBars();
						ResearchAndDevelopmentScreen rndScreen = screenManager[EScreenType.RESEARCH_AND_DEVELOPMENT] as ResearchAndDevelopmentScreen;
						// The mode is set before showScreen so the screen opens in that mode. The
						// HF variant differs only in hiding the top bars as well.
						rndScreen.setMode( ResearchAndDevelopmentScreen.Mode.FromHM );
						rndScreen.showScreen();
						break;


					case "RD_FromHF":
						screenManager.hideAll();
						ResearchAndDevelopmentScreen rndScreen2 = screenManager[EScreenType.RESEARCH_AND_DEVELOPMENT] as ResearchAndDevelopmentScreen;
						rndScreen2.setMode( ResearchAndDevelopmentScreen.Mode.FromHF );
						rndScreen2.showScreen();
						break;


					case "RnDScreenEntryBar":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.RESEARCH_AND_DEVELOPMENT_ENTRY_BAR );
						break;


					case "missionBriefing":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.MISSION_BRIEFING_SCREEN );
						break;


					case "PopUp":
						// PopUp needs a "guiSkin" item, which both picks how title and description
						// are built and is passed on as the notification's skin. Skins with no
						// case below get an empty title and description.
						string guiSkin = eventTreeItem.getItem( "guiSkin" ).Value.String;

						string title = string.Empty;
						string description = string.Empty;

						switch ( guiSkin )
						{
							case "achievement":
								{// New achievement
									string achievementId = eventTreeItem.getItem( "achievementId" ).Value.String;
									int missionId = eventTreeItem.getItem( "missionNumber" ).Value.Int;
									// If the achievement has no localisation entry, title and
									// description stay empty and the notification is still shown.
									TreeItem achievement = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionAchievements.getLocalisationItem( achievementId, missionId );
									if( achievement != null )
									{
										title = achievement.getItem( "name" ).Value.String;
										description = achievement.getItem( "description" ).Value.String;
									}
								}
								break;


							case "bpFoundNotify":
								{// New blueprint
									string blueprintId = eventTreeItem.getItem( "blueprintId" ).Value.String;
									HeroItem item = FacadeManager.dataFacade.heroItemFacade[blueprintId];
									TreeItem localionItem = FacadeManager.Instance.getItem( "localisation.heroItems." + item.component.getId() );
									// Falls back to the item id split into words when no
									// localisation entry exists, e.g. "laserRifle" becomes "Laser
									// Rifle".
									title = ( localionItem == null ) ? DeCamelString( item.component.getId() ) : localionItem.getItem( "name" ).Value.String;
									description = FacadeManager.Instance.getItem( "localisation.notificationPopUp.bluePrintUnlocked" ).Value.String;
								}
								break;


							case "itemDevNotify":
							{
								// Hero item level
								string itemId = eventTreeItem.getItem( "heroItemId" ).Value.String;
								HeroItem curItem = FacadeManager.dataFacade.heroItemFacade[itemId];
								TreeItem item = FacadeManager.Instance.getItem( "localisation.heroItems." + itemId );
								if ( item != null )
								{
									title = item.getItem( "name" ).Value.String;
								}
								// Covers both a missing entry and one whose name is empty.
								if ( title == string.Empty )
								{
									title = DeCamelString( itemId );
								}
								description = FacadeManager.Instance.getItem( "localisation.researchAndDevelopment.common.level" ).Value.String;
								// The description is the localised level label, a space, and the
								// level for the "itemIdx" slot, e.g. a label "Level" and level 3
								// give "Level 3".
								description = description + " " + curItem.state.getLevelFor(eventTreeItem.getItem("itemIdx").Value.Int);
							}
							break;
							}
						screenManager.showNotification( title, description, guiSkin );
						break;


					case "HelpPopUp":
						// Passes the whole event item, not just text, to the manager.
						screenManager.showHelpNotification( eventTreeItem );
						break;
	

					case "PauseScreen":
						showScreen( EScreenType.PAUSE_SCREEN );
						break;


					case "EndOfMission":
						screenManager.hideAllExceptTopBars();
						showScreen( EScreenType.MISSION_OUTRO_SCREEN );
						break;


					case "Transition":
						screenManager.hideAll();
						showScreen( EScreenType.TRANSITION_SCREEN );
						break;


					case "DemoScreen":
						screenManager.hideAll();
						showScreen( EScreenType.DEMO_SCREEN );
						break;


					case "BossScreen":
						TreeItem bossName = eventTreeItem.getItem( "boss" );
						// All screens are hidden before the name is checked, so an unknown boss
						// name leaves nothing on screen.
						screenManager.hideAll();
						if( UnityEngine.Debug.isDebugBuild == true )
						{
							UnityEngine.Debug.Log( "Showing boss screen for " + bossName.Value.String );
						}
						switch( bossName.Value.String )
						{
							case "Black Phantom":
								showScreen( EScreenType.BOSS_SCREEN_BLACK_PHANTOM );
								break;
							case "Jawblade":
								showScreen( EScreenType.BOSS_SCREEN_JAWBLADE );
								break;
							case "Toxic Reaper":
								showScreen( EScreenType.BOSS_SCREEN_TOXIC_REAPER );
								break;
							case "Thornraxx":
								showScreen( EScreenType.BOSS_SCREEN_THORNRAXX );
								break;
							case "Splitface":
								showScreen( EScreenType.BOSS_SCREEN_SPLITFACE );
								break;
						}
						break;
				}
				break;
			}


			default:
				// Any event name other than "changeScreen" goes to the manager untouched.
				screenManager.receiveEvent( eventTreeItem );
			break;

		}
	}


	public bool isHelpDialogShowing()
	{
		return screenManager.isHelpDialogShowing();
	}


	public void initLocalistation( TreeItem eventItem )
	{
		screenManager.initLocalistation();

		if ( Debug.isDebugBuild )
		{
			Debug.Log( "Localisation data initialised." );
		}
	}

	/// <summary>
	/// Splits a camel-case identifier into words and upper-cases the first character. The regex
	/// puts a space before a capital that follows a lower-case letter, or before a capital that
	/// starts a word after a run of capitals. So "heroItemID" becomes "Hero Item ID" and
	/// "XMLParser" becomes "XML Parser". Needs at least one character, since Substring takes the
	/// first.
	/// </summary>
	public static string DeCamelString( string s ) 
	{
		Regex R = new Regex( "(?<=[a-z])(?<x>[A-Z])|(?<=.)(?<x>[A-Z])(?=[a-z])" );
		string result = R.Replace( s, " ${x}" );

		return result.Substring( 0, 1 ).ToUpper() + result.Remove( 0, 1 );
	}

	public void addRemoveEmphasisOn( TreeItem eventItem )
	{
		if ( Debug.isDebugBuild )
		{
			Debug.Log( "Empahsis event received." );
		}
		// Reads a dotted path from "screenPath" and the add/remove flag from "doAdd"; both items
		// must exist.
		addRemoveEmphasisOn( eventItem.getItem( "screenPath" ).Value.String, eventItem.getItem("doAdd").Value.Bool);
	}

	public void addRemoveEmphasisOn( string path, bool doAdd )
	{
		addRemoveEmphasisOn( StackUp( path ), doAdd );
	}

	public void addRemoveEmphasisOn( Stack<string> path, bool doAdd )
	{
		screenManager.addRemoveEmphasisOn( path, doAdd );
	}

	public ButtonSuperclass getButtonOver()
	{
		return screenManager.getButtonOver();
	}

	/// <summary>
	/// Turns a dotted path into a stack whose top is the first segment by pushing segments from
	/// last to first. For example, "menu.options.back" pops as "menu", "options", "back". An empty
	/// path gives a stack holding one empty string.
	/// </summary>
	private Stack<string> StackUp( string path )
	{
		string[] bits = path.Split( new char[]{ '.' } );
		int i = bits.Length;
		Stack<string> result = new Stack<string>( i );
		while ( i > 0 )
		{
			result.Push( bits[--i] );
		}

		return result;
	}


	/// <summary>
	/// These members forward straight to the screen manager with no added logic.
	/// </summary>
	public void showScreen(EScreenType name, string transitionName)
	{
		this.screenManager.showScreen(name, transitionName);
	}
	public void showScreen(EScreenType screen)
	{
		this.screenManager.showScreen(screen);
	}
	public void addScreen(EScreenType screen)
	{
		this.screenManager.addScreen(screen);
	}
	public void removeScreen(EScreenType screen)
	{
		this.screenManager.removeScreen(screen);
	}
	public void hideScreen(EScreenType screen)
	{
		this.screenManager.hideScreen(screen);
	}
	public void hideAllScreens()
	{
		this.screenManager.hideAll();
	}
	public void specialAction(EScreenType screenName, string specialAction)
	{
		this.screenManager.specialAction(screenName, specialAction);
	}
	public bool isPaused()
	{
		return this.screenManager.isPaused();
	}
	public bool isFullScreenMenuShowing()
	{
		return this.screenManager.isFullScreenMenuShowing();
	}


	public void onGUI()
	{
		this.screenManager.onGUI();
	}
}
