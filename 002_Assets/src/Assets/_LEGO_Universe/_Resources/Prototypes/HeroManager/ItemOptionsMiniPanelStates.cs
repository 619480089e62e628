// Indices of HeroManagerScreen.miniPanelStates
public enum ItemOptionsMiniPanelStates
{
	ITEM_OPTIONS,
	ITEM_ROTATIONS,
	ITEM_COLOURS
}
