/*
 * Builds and updates a panel of six stat bars for a named avatar. init must run first: it fetches
 * the player data and hero item facades, adds six text labels and six bar groups in two columns
 * and three rows, and keeps the bars. refreshStats then looks up the avatar by name, refreshes its
 * stats and sizes each bar against the highest value the hero item facade reports for that stat,
 * logging the figures in debug builds.
 */
using UnityEngine;
using System;

public class HF_CharacterStats_ComponentGroup : ComponentGroup 
{
	/// <summary>
	/// When true, refreshStats logs each stat, its maximum and the bar percentage, but only in
	/// debug builds.
	/// </summary>
	private static bool DO_DEBUG_VALUES = true;
	
	/// <summary>
	/// The two panel positions share x, width and height and differ only in y, 500 versus 387, a
	/// 113-pixel shift.
	/// </summary>
	public static Rect OFFSCREEN = new Rect(237,500,277,99);
	public static Rect ONSCREEN = new Rect(237,387,277,99);
	
	private Rect charStatsGrp_Target;
	
	private ComponentGroup charGunDmgBar;
	private ComponentGroup charGunRngBar;
	private ComponentGroup charAmrBar;
	private ComponentGroup charRepBar;
	private ComponentGroup charMelDmgBar;
	private ComponentGroup charMelAttBar;
	
	/// <summary>
	/// These instance initializers read MAX_BAR_WIDTH and BAR_HEIGHT, which are static and so
	/// already set although declared below. Bars sit at x 5 and x 158, in rows at y 20, 52 and 84.
	/// </summary>
	private Rect charDmgBarRect = new Rect(5,20,MAX_BAR_WIDTH, BAR_HEIGHT);
	private Rect charRngBarRect = new Rect(158,20,MAX_BAR_WIDTH, BAR_HEIGHT);
	private Rect charAglBarRect = new Rect(5,52,MAX_BAR_WIDTH, BAR_HEIGHT);
	private Rect charAmrBarRect = new Rect(158,52,MAX_BAR_WIDTH, BAR_HEIGHT);
	private Rect charPwrBarRect = new Rect(5,84,MAX_BAR_WIDTH, BAR_HEIGHT);
	private Rect charMelBarRect = new Rect(158,84,MAX_BAR_WIDTH, BAR_HEIGHT);
	
	private PlayerDataFacade pdf;
	private HeroItemFacade hiFacade;
		
	private static float BAR_MOVE_SPEED = 5.0f;
	private static float MAX_BAR_WIDTH = 114.0f;
	private static float BAR_HEIGHT = 7.0f;
	
	public override void init (string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName)
	{
		base.init (name, parentScreen, box, labelText, skinPath, guiStyleName);
		
		// The facade is looked up by path and cast with as, so pdf is null if that item is not a
		// PlayerDataFacade.
		pdf = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade") as PlayerDataFacade;
		hiFacade = FacadeManager.dataFacade.heroItemFacade;
		
		// Each label sits 12 pixels above its bar, at y 8, 40 and 72. Left-column labels use
		// whiteLbl, right-column ones use rightAlignWhiteLbl, and all start empty.
		TextFieldSuperclass charDMGLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charDMGLbl.init("charDMGLbl",name, parentScreen.screenName, new Rect(4,8,114,20), string.Empty, skinPath, "whiteLbl");	
		this.addTextfield(charDMGLbl);
		
		TextFieldSuperclass charRNGLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charRNGLbl.init("charRNGLbl",name, parentScreen.screenName, new Rect(158,8,114,20), string.Empty, skinPath, "rightAlignWhiteLbl");	
		this.addTextfield(charRNGLbl);
		
		TextFieldSuperclass charAMRLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charAMRLbl.init("charAMRLbl",name, parentScreen.screenName, new Rect(158,40,114,20), string.Empty, skinPath, "rightAlignWhiteLbl");	
		this.addTextfield(charAMRLbl);
		
		TextFieldSuperclass charAGLLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charAGLLbl.init("charAGLLbl",name, parentScreen.screenName, new Rect(4,40,114,20), string.Empty, skinPath, "whiteLbl");	
		this.addTextfield(charAGLLbl);
		
		TextFieldSuperclass charPWRLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charPWRLbl.init("charPWRLbl",name, parentScreen.screenName, new Rect(4,72,114,20), string.Empty, skinPath, "whiteLbl");	
		this.addTextfield(charPWRLbl);
		
		TextFieldSuperclass charMELLbl = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		charMELLbl.init("charMELLbl",name, parentScreen.screenName, new Rect(158,72,114,20), string.Empty, skinPath, "rightAlignWhiteLbl");	
		this.addTextfield(charMELLbl);

		// Each bar starts at the full MAX_BAR_WIDTH from its rectangle until refreshStats resizes
		// it.
		charGunDmgBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charGunDmgBar.init("charDmgBar", parentScreen, charDmgBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charGunDmgBar);
		
		charGunRngBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charGunRngBar.init("charRngBar", parentScreen, charRngBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charGunRngBar);
		
		charAmrBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charAmrBar.init("charAmrBar", parentScreen, charAmrBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charAmrBar);
		
		charRepBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charRepBar.init("charAglBar", parentScreen, charAglBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charRepBar);
		
		charMelDmgBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charMelDmgBar.init("charPwrBar", parentScreen, charPwrBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charMelDmgBar);
		
		charMelAttBar = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		charMelAttBar.init("charMelBar", parentScreen, charMelBarRect, string.Empty, skinPath, "charStatBar");
		this.addComponentGroup(charMelAttBar);
	}
	
	/// <summary>
	/// Redraws all six bars for the avatar with this name. Null or empty names, and names the
	/// player data facade cannot resolve, leave the bars unchanged.
	/// </summary>
	public void refreshStats(string name)
	{
		if(string.IsNullOrEmpty(name)) return;
		
		Avatar avatar = this.pdf[name];
		if(avatar == null)
		{
			if(Debug.isDebugBuild) Debug.LogError("Cannot find avatar for ["+name+"]");
			return;
		}
		
		// The avatar's stats are refreshed before any value is read for the bars.
		avatar.RefreshStats();
		
		// Each call pairs a bar with the facade's highest value for a stat and the avatar's
		// current value; Repair, for example, drives charRepBar, which sits in the charAglBarRect
		// slot.
		setBar(charAmrBar,hiFacade.highestArmour,avatar.Armour);
		setBar(charRepBar,hiFacade.highestRepair,avatar.Repair);
		setBar(charGunDmgBar,hiFacade.highestGunDamage,avatar.LongDamage);
		setBar(charGunRngBar,hiFacade.highestGunRange,avatar.Range);
		setBar(charMelDmgBar,hiFacade.highestMeleeDamage,avatar.ShortDamage);
		setBar(charMelAttBar,hiFacade.highestMeleeAttack,avatar.Attack);
		
		// LOGS IF DEBUG MODE
		if(DO_DEBUG_VALUES && Debug.isDebugBuild)
		{
			Debug.Log("****************  HERO STAT BARS WERE RESET ******************");
			Debug.Log("Setting stats for ["+name+"]");
			// The logged percentage is floor(value / max * 100), so armour 30 against a highest of
			// 60 logs 50.
			Debug.Log("Hero Armour value ["+avatar.Armour+"], max possible Armour ["+hiFacade.highestArmour+"], bar length ["+Mathf.FloorToInt((float)avatar.Armour/(float)hiFacade.highestArmour * 100)+"]%");
			Debug.Log("Hero Repair value ["+avatar.Repair+"], max possible Repair ["+hiFacade.highestRepair+"], bar length ["+Mathf.FloorToInt((float)avatar.Repair/(float)hiFacade.highestRepair * 100)+"%]");
			Debug.Log("Hero GunDamage value ["+avatar.LongDamage+"], max possible GunDamage ["+hiFacade.highestGunDamage+"], bar length ["+Mathf.FloorToInt((float)avatar.LongDamage/(float)hiFacade.highestGunDamage * 100)+"%]");
			Debug.Log("Hero Armour value ["+avatar.Range+"], max possible GunRange ["+hiFacade.highestGunRange+"], bar length ["+Mathf.FloorToInt((float)avatar.Range/(float)hiFacade.highestGunRange * 100)+"%]");
			Debug.Log("Hero Armour value ["+avatar.ShortDamage+"], max possible MeleeDamage ["+hiFacade.highestMeleeDamage+"], bar length ["+Mathf.FloorToInt((float)avatar.ShortDamage/(float)hiFacade.highestMeleeDamage * 100)+"%]");
			Debug.Log("Hero Armour value ["+avatar.Attack+"], max possible MeleeAttack ["+hiFacade.highestMeleeAttack+"], bar length ["+Mathf.FloorToInt((float)avatar.Attack/(float)hiFacade.highestMeleeAttack * 100)+"%]");
			Debug.Log("***************************************************************");
		}
	}
	
	/// <summary>
	/// Keeps the bar's x, y and height and sets its width to MAX_BAR_WIDTH times equipped over
	/// maximum, then passes that rectangle to move at BAR_MOVE_SPEED. For example, 30 of 60 gives
	/// 114 * 0.5 = 57 pixels.
	/// </summary>
	private void setBar(ComponentGroup bar, float maxLengthValue, float itemEquippedValue)
	{
		bar.move(new Rect(bar.containingBox.x, bar.containingBox.y, MAX_BAR_WIDTH * (itemEquippedValue/maxLengthValue), bar.containingBox.height), BAR_MOVE_SPEED, null);
	}
}
