/*
 * Shows twelve colour swatches for the focused hero item, plus a gradient bar that recolours the
 * selected swatch while the left mouse button is held. init finds the gradient texture and twelve
 * underlay textures through lookup items, then builds the buttons, each paired with an underlay
 * group styled to one of those textures. setVisiblity and setButtonColour paint each underlay
 * texture with the avatar palette colour, and gradient picks also write that colour back to the
 * palette. onButtonPress records the pressed slot in currentButtonIndex and asks the screen to
 * change hero item. update reads that index to decide whether the gradient bar is live. In the
 * tutorial only slot 9 (the tenth button) is active and the rest are dimmed.
 */
using UnityEngine;

public class HM_ColourOptionSelect_ComponentGroup : AnimatedComponentGroup
{
	private Texture2D colourPalette;

	private ComponentGroup colourGradBar;

	private Rect colourGradBarHitArea;

	private TreeItem colourGradBarTextureTreeItem;

	private const int NUM_COLOURS = 12;

	private TreeItem[] colourTextureTreeItem = new TreeItem[12];

	private ComponentGroup[] colourOverlayButtons = new ComponentGroup[12];

	private ButtonSuperclass[] colourButtons = new ButtonSuperclass[12];

	private Rect innerPanels = new Rect(14f, 37f, 204f, 104f);

	private string currentHero;

	private HeroManagerScreen hmScreen;

	/// <summary>
	/// Zero-based palette slot of the last colour button pressed; update lets the gradient bar edit
	/// it only when it is 6 or more, that is, a second-row button.
	/// </summary>
	private int currentButtonIndex;

	private ButtonSuperclass backBtn;

	private PlayerDataFacade pdf;

	public override void init(string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName, int fPS)
	{
		base.init(name, parentScreen, box, labelText, skinPath, guiStyleName, fPS);
		string[] array = new string[16]
		{
			"lookUp.YELLOW",
			"lookUp.ORANGE",
			"lookUp.BROWN",
			"lookUp.RED",
			"lookUp.PURPLE",
			"lookUp.BLUE",
			"lookUp.GREEN",
			"lookUp.WHITE",
			"lookUp.LIGHT_GREY",
			"lookUp.DARK_GREY",
			"lookUp.BLACK",
			"lookUp.PINK",
			"lookUp.TURQUOISE",
			"lookUp.CRIMSON",
			"lookUp.OLIVE",
			"lookUp.LIGHT_BLUE"
		};
		for (int i = 0; i < 16; i++)
		{
			HeroItemComponent.getColorFromItem(FacadeManager.Instance.getItem(array[i]));
		}
		hmScreen = (HeroManagerScreen)parentScreen;
		pdf = (PlayerDataFacade)FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade");
		// lookUp.gradBar holds the name of another item, so the texture is found in two steps; the
		// underlay textures below are found the same way.
		string name2 = FacadeManager.Instance.getItem("lookUp.gradBar").Value.String;
		colourGradBarTextureTreeItem = FacadeManager.Instance.getItem(name2);
		for (int j = 0; j < 12; j++)
		{
			string name3 = FacadeManager.Instance.getItem("lookUp.colourUnderlay" + (j + 1)).Value.String;
			colourTextureTreeItem[j] = FacadeManager.Instance.getItem(name3);
		}
		TextFieldSuperclass textFieldSuperclass = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		textFieldSuperclass.init("colourSelectTitleLbl", name, parentScreen.screenName, new Rect(10f, 10f, 200f, 20f), string.Empty, skinPath, "whiteLbl14");
		addTextfield(textFieldSuperclass);
		ComponentGroup componentGroup = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		componentGroup.init("innerPanelsGrp", hmScreen, innerPanels, string.Empty, skinPath, "colPickInnerPanels");
		addComponentGroup(componentGroup);
		// Two rows of six buttons, 32 pixels apart, at y 42 and y 88, above the gradient bar at y
		// 114. Numbers 1 to 12 become array indices 0 to 11.
		addColourButton(new Rect(21f, 42f, 30f, 22f), 1);
		addColourButton(new Rect(53f, 42f, 30f, 22f), 2);
		addColourButton(new Rect(85f, 42f, 30f, 22f), 3);
		addColourButton(new Rect(117f, 42f, 30f, 22f), 4);
		addColourButton(new Rect(149f, 42f, 30f, 22f), 5);
		addColourButton(new Rect(181f, 42f, 30f, 22f), 6);
		addColourButton(new Rect(21f, 88f, 30f, 22f), 7);
		addColourButton(new Rect(53f, 88f, 30f, 22f), 8);
		addColourButton(new Rect(85f, 88f, 30f, 22f), 9);
		addColourButton(new Rect(117f, 88f, 30f, 22f), 10);
		addColourButton(new Rect(149f, 88f, 30f, 22f), 11);
		addColourButton(new Rect(181f, 88f, 30f, 22f), 12);
		backBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		backBtn.init("colourBackBtn", name, parentScreen.screenName, new Rect(41f, 145f, 148f, 30f), string.Empty, skinPath, "button", onButtonPress);
		addButton(backBtn);
		colourGradBar = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		colourGradBar.init("colourGradBar", parentScreen, new Rect(21f, 114f, 190f, 22f), string.Empty, skinPath, "colourGradBar");
		addComponentGroup(colourGradBar);
		// The hit area is the bar's box offset by this panel's position; update rebuilds it on
		// each check because the panel can move.
		colourGradBarHitArea = new Rect(containingBox.x + colourGradBar.containingBox.x, containingBox.y + colourGradBar.containingBox.y, colourGradBar.containingBox.width, colourGradBar.containingBox.height);
	}

	public void refresh()
	{
		// In the tutorial the tenth button (index 9) is emphasised, and Back stays locked until
		// that button is pressed.
		if (pdf.IsPlayerDoingTutorial)
		{
			colourButtons[9].addEmphasis();
			backBtn.setLock(true);
		}
		else
		{
			colourButtons[9].removeEmphasis();
			backBtn.setLock(false);
		}
	}

	private void addColourButton(Rect rect, int number)
	{
		ButtonSuperclass buttonSuperclass = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		buttonSuperclass.init("colour" + number, name, hmScreen.screenName, rect, string.Empty, skinPath, "colourButtonOverlay", onButtonPress);
		addButton(buttonSuperclass);
		// The button and its underlay group share the rectangle; the underlay style name carries
		// the 1-based number of the colourUnderlay texture loaded in init.
		colourButtons[number - 1] = buttonSuperclass;
		ComponentGroup componentGroup = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		componentGroup.init("colourButtonOverlay", hmScreen, rect, string.Empty, skinPath, "colourUnderlay" + number);
		addComponentGroup(componentGroup);
		colourOverlayButtons[number - 1] = componentGroup;
	}

	public override void setVisiblity(bool isShowing)
	{
		base.setVisiblity(isShowing);
		if (isShowing)
		{
			// Each swatch is painted from the palette slot with the same index. In the tutorial
			// every slot but 9 is dimmed by halving saturation and value, e.g. S 0.8 and V 0.6
			// become 0.4 and 0.3, with alpha kept.
			for (int i = 0; i < 12; i++)
			{
				Color color = hmScreen.avatarData.Palette.getColor(i);
				if (pdf.IsPlayerDoingTutorial && i != 9)
				{
					TextureLookup.RGBtoHSV(color.r, color.g, color.b, out float H, out float S, out float V);
					S *= 0.5f;
					V *= 0.5f;
					TextureLookup.HSVtoRGB(out float R, out float G, out float B, H, S, V);
					color = new Color(R, G, B, color.a);
				}
				setButtonColour(i, color);
			}
		}
	}

	public override void move(Rect target, float moveSpeed, AnimatedComponentGroup.ReturnFunction onMoveComplete)
	{
		base.move(target, moveSpeed, onMoveComplete);
	}

	private void setButtonColour(int button, Color newColour)
	{
		setButtonColour(button, newColour, false);
	}

	/// <summary>
	/// Overwrites every pixel of the slot's underlay texture with one colour, which changes the
	/// texture object the lookup item holds. A texture that rejects SetPixels is logged in debug
	/// builds and skipped, but with updateItems true the palette slot is still set.
	/// </summary>
	private void setButtonColour(int button, Color newColour, bool updateItems)
	{
		Texture2D texture2D = colourTextureTreeItem[button].Value.Texture2D;
		if (texture2D == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogWarning("Could not find button texture for button " + button);
			}
			return;
		}
		Color[] pixels = texture2D.GetPixels();
		for (int i = 0; i < pixels.Length; i++)
		{
			pixels[i] = newColour;
		}
		try
		{
			texture2D.SetPixels(pixels);
			texture2D.Apply();
		}
		catch
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogError("Colour " + button + " is not editable!");
			}
		}
		if (updateItems)
		{
			hmScreen.avatarData.Palette.setColor(button, newColour);
		}
	}

	protected override void onButtonPress(ButtonSuperclass btnPressed)
	{
		// Presses are ignored while the button is locked or moving, or when the screen has no
		// focused hero item.
		if (btnPressed.isLocked || btnPressed.isMoving || hmScreen.heroItemFocus == null)
		{
			return;
		}
		bool flag = true;
		switch (btnPressed.name)
		{
		case "colour1":
			currentButtonIndex = 0;
			break;
		case "colour2":
			currentButtonIndex = 1;
			break;
		case "colour3":
			currentButtonIndex = 2;
			break;
		case "colour4":
			currentButtonIndex = 3;
			break;
		case "colour5":
			currentButtonIndex = 4;
			break;
		case "colour6":
			currentButtonIndex = 5;
			break;
		case "colour7":
			currentButtonIndex = 6;
			break;
		case "colour8":
			currentButtonIndex = 7;
			break;
		case "colour9":
			currentButtonIndex = 8;
			break;
		case "colour10":
			currentButtonIndex = 9;
			break;
		case "colour11":
			currentButtonIndex = 10;
			break;
		case "colour12":
			currentButtonIndex = 11;
			break;
		default:
			flag = false;
			break;
		}
		// In the tutorial only index 9 goes on, and it passes the emphasis to Back and unlocks it.
		// Any other colour button still sets currentButtonIndex but does nothing else. Buttons
		// that are not colour buttons, such as Back, go to the parent screen.
		if (flag && pdf.IsPlayerDoingTutorial && currentButtonIndex == 9)
		{
			colourButtons[9].removeEmphasis();
			backBtn.setLock(false);
			backBtn.addEmphasis();
			hmScreen.colorSlotFocus = currentButtonIndex;
			hmScreen.specialAction("changeHeroItem");
		}
		else if (!pdf.IsPlayerDoingTutorial && flag)
		{
			hmScreen.colorSlotFocus = currentButtonIndex;
			hmScreen.specialAction("changeHeroItem");
		}
		else if (!flag)
		{
			parentScreen.onButtonPress(btnPressed);
		}
	}

	public override void update()
	{
		base.update();
		if (isVisible && currentState != EAnimationState.NOT_ANIMATING)
		{
			animate();
		}
		// Gradient picking needs the left button held, a second-row slot selected and no tutorial
		// in progress.
		if (!Input.GetMouseButton(0) || currentButtonIndex < 6 || pdf.IsPlayerDoingTutorial)
		{
			return;
		}
		colourGradBarHitArea = new Rect(containingBox.x + colourGradBar.containingBox.x, containingBox.y + colourGradBar.containingBox.y, colourGradBar.containingBox.width, colourGradBar.containingBox.height);
		// Input.mousePosition has its origin at the bottom left, so y is flipped to match the
		// top-left GUI rectangles.
		Vector2 vector = new Vector2((float)Input.mousePosition.x, (float)Screen.height - (float)Input.mousePosition.y);
		if (!colourGradBarHitArea.Contains(vector))
		{
			return;
		}
		// Local position in the bar, with y flipped back so it counts from the bar's bottom, as
		// Texture2D.GetPixel expects. Example: a panel at (300, 200) puts the hit area at (321,
		// 314), and a GUI point (400, 320) gives local (79, 22 - 6 = 16).
		Vector2 vector2 = new Vector2(vector.x - colourGradBarHitArea.x, colourGradBar.containingBox.height - (vector.y - colourGradBarHitArea.y));
		Texture2D texture2D = colourGradBarTextureTreeItem.Value.Texture2D;
		if (texture2D == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.LogWarning("Grad bar texture does not exist in db.");
			}
			return;
		}
		Color pixel = texture2D.GetPixel(Mathf.RoundToInt(vector2.x), Mathf.RoundToInt(vector2.y));
		// With updateItems true, the picked colour goes into the avatar palette as well as the
		// swatch texture, on every frame the button stays held.
		setButtonColour(currentButtonIndex, pixel, true);
	}
}
