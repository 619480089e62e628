/*
 * Shows six stat bars, each with a label, and animates them to compare the equipped item with the
 * one the pointer is over. init builds the labels and, for each stat, three groups that share one
 * rectangle: a positive overlay, the base bar and a negative overlay. refreshStats reads the
 * avatar and two hero items from the parent HeroManagerScreen. It first sets every bar to its
 * equipped value, then recomputes only the bars that match the hovered item's kind. setBar turns
 * the two values into three widths, so the base bar shows the smaller value and one overlay shows
 * the gain or the loss. init must run before refreshStats, because it sets hmScreen, hiFacade and
 * every bar group.
 */
using System;
using UnityEngine;

public class HM_CharacterStats_ComponentGroup : ComponentGroup
{
	/// <summary>
	/// The on-screen and off-screen rectangles share x, width and height and differ only in y (500
	/// versus 387).
	/// </summary>
	public static Rect OFFSCREEN = new Rect(237f, 500f, 277f, 99f);

	public static Rect ONSCREEN = new Rect(237f, 387f, 277f, 99f);

	private static string BAR_STYLE = "charStatBar";

	private static string BAR_STYLE_POSITIVE = "positiveCharStatBar";

	private static string BAR_STYLE_NEGATIVE = "negativeCharStatBar";

	private static float BAR_MOVE_SPEED = 5f;

	/// <summary>
	/// Pixel width of a bar whose value equals the stat's highest value; setBar scales every value
	/// against it, and it matches the 114-pixel width of the labels.
	/// </summary>
	private static float MAX_BAR_WIDTH = 114f;

	private static float BAR_HEIGHT = 7f;

	private Rect charStatsGrp_Target;

	/// <summary>
	/// Each stat has three groups: the base bar, an Increase overlay for a gain and a Decrease
	/// overlay for a loss, all created on the same rectangle.
	/// </summary>
	private ComponentGroup charGunDmgBar;

	private ComponentGroup charGunDmgBarIncrease;

	private ComponentGroup charGunDmgBarDecrease;

	private ComponentGroup charGunRngBar;

	private ComponentGroup charGunRngBarIncrease;

	private ComponentGroup charGunRngBarDecrease;

	private ComponentGroup charAmrBar;

	private ComponentGroup charAmrBarIncrease;

	private ComponentGroup charAmrBarDecrease;

	private ComponentGroup charRepBar;

	private ComponentGroup charRepBarIncrease;

	private ComponentGroup charRepBarDecrease;

	private ComponentGroup charMelDmgBar;

	private ComponentGroup charMelDmgBarIncrease;

	private ComponentGroup charMelDmgBarDecrease;

	private ComponentGroup charMelAttBar;

	private ComponentGroup charMelAttBarIncrease;

	private ComponentGroup charMelAttBarDecrease;

	/// <summary>
	/// The bar rectangles form two columns (x 5 and 158) of three rows (y 20, 52, 84), each 12
	/// pixels below the label in the same column and row.
	/// </summary>
	private Rect charDmgBarRect = new Rect(5f, 20f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private Rect charRngBarRect = new Rect(158f, 20f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private Rect charAglBarRect = new Rect(5f, 52f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private Rect charAmrBarRect = new Rect(158f, 52f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private Rect charPwrBarRect = new Rect(5f, 84f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private Rect charMelBarRect = new Rect(158f, 84f, MAX_BAR_WIDTH, BAR_HEIGHT);

	private HeroManagerScreen hmScreen;

	private HeroItemFacade hiFacade;

	public override void init(string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName)
	{
		base.init(name, parentScreen, box, labelText, skinPath, guiStyleName);
		// The cast requires the parent to be a HeroManagerScreen; refreshStats later reads the
		// focused and hovered item ids and the player data from it.
		hmScreen = (HeroManagerScreen)parentScreen;
		hiFacade = FacadeManager.dataFacade.heroItemFacade;
		// Labels are created with empty text; the left column uses whiteLbl and the right column
		// the right-aligned style.
		TextFieldSuperclass textFieldSuperclass = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass.init("charDMGLbl", name, parentScreen.screenName, new Rect(4f, 8f, 114f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(textFieldSuperclass);
		TextFieldSuperclass textFieldSuperclass2 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass2.init("charRNGLbl", name, parentScreen.screenName, new Rect(158f, 8f, 114f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(textFieldSuperclass2);
		TextFieldSuperclass textFieldSuperclass3 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass3.init("charAMRLbl", name, parentScreen.screenName, new Rect(158f, 40f, 114f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(textFieldSuperclass3);
		TextFieldSuperclass textFieldSuperclass4 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass4.init("charAGLLbl", name, parentScreen.screenName, new Rect(4f, 40f, 114f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(textFieldSuperclass4);
		TextFieldSuperclass textFieldSuperclass5 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass5.init("charPWRLbl", name, parentScreen.screenName, new Rect(4f, 72f, 114f, 20f), string.Empty, skinPath, "whiteLbl");
		addTextfield(textFieldSuperclass5);
		TextFieldSuperclass textFieldSuperclass6 = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass6.init("charMELLbl", name, parentScreen.screenName, new Rect(158f, 72f, 114f, 20f), string.Empty, skinPath, "rightAlignWhiteLbl");
		addTextfield(textFieldSuperclass6);
		// For each stat the three groups are created in the order Increase, base, Decrease with
		// the same name and rectangle; only the style differs.
		charGunDmgBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunDmgBarIncrease.init("charDmgBar", parentScreen, charDmgBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charGunDmgBarIncrease);
		charGunDmgBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunDmgBar.init("charDmgBar", parentScreen, charDmgBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charGunDmgBar);
		charGunDmgBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunDmgBarDecrease.init("charDmgBar", parentScreen, charDmgBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charGunDmgBarDecrease);
		charGunRngBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunRngBarIncrease.init("charRngBar", parentScreen, charRngBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charGunRngBarIncrease);
		charGunRngBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunRngBar.init("charRngBar", parentScreen, charRngBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charGunRngBar);
		charGunRngBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charGunRngBarDecrease.init("charRngBar", parentScreen, charRngBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charGunRngBarDecrease);
		charAmrBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charAmrBarIncrease.init("charAmrBar", parentScreen, charAmrBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charAmrBarIncrease);
		charAmrBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charAmrBar.init("charAmrBar", parentScreen, charAmrBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charAmrBar);
		charAmrBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charAmrBarDecrease.init("charAmrBar", parentScreen, charAmrBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charAmrBarDecrease);
		charRepBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		// The Rep groups use the Agl rectangle and name, and the MelDmg groups use the Pwr ones,
		// so these fields sit in the left column's second and third rows.
		charRepBarIncrease.init("charAglBar", parentScreen, charAglBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charRepBarIncrease);
		charRepBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charRepBar.init("charAglBar", parentScreen, charAglBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charRepBar);
		charRepBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charRepBarDecrease.init("charAglBar", parentScreen, charAglBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charRepBarDecrease);
		charMelDmgBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelDmgBarIncrease.init("charPwrBar", parentScreen, charPwrBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charMelDmgBarIncrease);
		charMelDmgBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelDmgBar.init("charPwrBar", parentScreen, charPwrBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charMelDmgBar);
		charMelDmgBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelDmgBarDecrease.init("charPwrBar", parentScreen, charPwrBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charMelDmgBarDecrease);
		charMelAttBarIncrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelAttBarIncrease.init("charMelBar", parentScreen, charMelBarRect, string.Empty, skinPath, BAR_STYLE_POSITIVE);
		addComponentGroup(charMelAttBarIncrease);
		charMelAttBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelAttBar.init("charMelBar", parentScreen, charMelBarRect, string.Empty, skinPath, BAR_STYLE);
		addComponentGroup(charMelAttBar);
		charMelAttBarDecrease = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		charMelAttBarDecrease.init("charMelBar", parentScreen, charMelBarRect, string.Empty, skinPath, BAR_STYLE_NEGATIVE);
		addComponentGroup(charMelAttBarDecrease);
	}

	public void refreshStats()
	{
		// newItem comes from currentHeroItemID and oldItem from itemOverId; the oldItem null check
		// below lets the method run when nothing is hovered.
		HeroItem newItem = hiFacade[hmScreen.currentHeroItemID];
		HeroItem oldItem = hiFacade[hmScreen.itemOverId];
		Avatar currentAvatar = hmScreen.pdf.CurrentAvatar;
		// Without an avatar it logs, in debug builds only, and returns, so the bars keep the
		// widths the previous call gave them.
		if (currentAvatar == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogError("Cannot find avatar for '" + hmScreen.pdf.CurrentHero + "'");
			}
			return;
		}
		// Stats are recalculated before Armour and Repair are read below.
		currentAvatar.RefreshStats();
		// Passing the same value twice gives both overlays zero width and the base bar the full
		// equipped length, which clears any comparison left from an earlier hover.
		setBar(charAmrBar, charAmrBarIncrease, charAmrBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestArmour, currentAvatar.Armour, currentAvatar.Armour);
		setBar(charRepBar, charRepBarIncrease, charRepBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestRepair, currentAvatar.Repair, currentAvatar.Repair);
		setBar(charGunDmgBar, charGunDmgBarIncrease, charGunDmgBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestGunDamage, newItem.stats.Damage, newItem.stats.Damage);
		setBar(charGunRngBar, charGunRngBarIncrease, charGunRngBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestGunRange, newItem.stats.Range, newItem.stats.Range);
		setBar(charMelDmgBar, charMelDmgBarIncrease, charMelDmgBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestMeleeDamage, newItem.stats.Damage, newItem.stats.Damage);
		setBar(charMelAttBar, charMelAttBarIncrease, charMelAttBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestMeleeAttack, newItem.stats.Attack, newItem.stats.Attack);
		// Only the bars for the hovered item's kind are recalculated; the first matching flag in
		// the order armour, gun, melee wins.
		if (oldItem != null)
		{
			if (oldItem.isArmourItem)
			{
				// Swaps the focused item's share of armour for the hovered item's share. Example:
				// Armour 40, armourCount 4, focused item 20, hovered item 40 gives 40 - 5 + 10 =
				// 45, drawn against the equipped 40.
				float itemOverValue = (float)currentAvatar.Armour - (float)newItem.stats.Armour / (float)currentAvatar.armourCount + (float)oldItem.stats.Armour / (float)currentAvatar.armourCount;
				// Repair uses the same swap formula, but without float casts, so its division
				// follows the types of those members.
				float itemOverValue2 = currentAvatar.Repair - newItem.stats.Repair / currentAvatar.armourCount + oldItem.stats.Repair / currentAvatar.armourCount;
				setBar(charAmrBar, charAmrBarIncrease, charAmrBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestArmour, itemOverValue, currentAvatar.Armour);
				setBar(charRepBar, charRepBarIncrease, charRepBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestRepair, itemOverValue2, currentAvatar.Repair);
			}
			else if (oldItem.isGunItem)
			{
				// For gun and melee items, the hovered item's own stat is compared directly with
				// the focused item's stat.
				setBar(charGunDmgBar, charGunDmgBarIncrease, charGunDmgBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestGunDamage, oldItem.stats.Damage, newItem.stats.Damage);
				setBar(charGunRngBar, charGunRngBarIncrease, charGunRngBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestGunRange, oldItem.stats.Range, newItem.stats.Range);
			}
			else if (oldItem.isMeleeItem)
			{
				setBar(charMelDmgBar, charMelDmgBarIncrease, charMelDmgBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestMeleeDamage, oldItem.stats.Damage, newItem.stats.Damage);
				setBar(charMelAttBar, charMelAttBarIncrease, charMelAttBarDecrease, FacadeManager.dataFacade.heroItemFacade.highestMeleeAttack, oldItem.stats.Attack, newItem.stats.Attack);
			}
		}
	}

	private void setBar(ComponentGroup bar, ComponentGroup barPositive, ComponentGroup barNegative, float maxLengthValue, float itemOverValue, float itemEquippedValue)
	{
		// num is the pixel width of the equipped value and num2 that of the hovered value; both
		// assume maxLengthValue is positive. Example: max 100, equipped 50 and hovered 75 give num
		// 57 and num2 85.5.
		float num = MAX_BAR_WIDTH * (itemEquippedValue / maxLengthValue);
		float num2 = MAX_BAR_WIDTH * (itemOverValue / maxLengthValue);
		// The width num - max(0, num - num2) equals the smaller of the two widths: 57 in the
		// example.
		bar.move(new Rect(bar.containingBox.x, bar.containingBox.y, num - Mathf.Max(0f, num - num2), bar.containingBox.height), BAR_MOVE_SPEED, null);
		// The gain overlay starts where the equipped width ends and covers num2 - num when that is
		// positive: x + 57, width 28.5 in the example. A drop gives it zero width. Its x and y
		// come from the base bar's box, which all three groups share.
		barPositive.move(new Rect(bar.containingBox.x + num, bar.containingBox.y, Mathf.Max(0f, num2 - num), bar.containingBox.height), BAR_MOVE_SPEED, null);
		// The loss overlay starts at the smaller width and covers num - num2 when that is
		// positive. With hovered 25, num2 is 28.5, so the base bar shrinks to 28.5 and this
		// overlay spans from 28.5 to 57.
		barNegative.move(new Rect(bar.containingBox.x + Mathf.Min(num2, num), bar.containingBox.y, Mathf.Max(0f, num - num2), bar.containingBox.height), BAR_MOVE_SPEED, null);
	}
}
