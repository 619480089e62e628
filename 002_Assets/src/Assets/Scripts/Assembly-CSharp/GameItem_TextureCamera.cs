/*
 * Builds, initialises and shows a statistics screen in init, then each frame passes it the frame
 * time in whole milliseconds, e.g. 0.0167 s becomes 17.
 */
using UnityEngine;


public class GameItem_TextureCamera : GameItem
{
	private StatisticsScreen statView;
	
	public override void init(TreeItem treeItemReference)
	{
		base.init(treeItemReference);
		statView = new StatisticsScreen(EScreenType.STATISTICS_SCREEN);
		statView.init();
		statView.showScreen();
	}
	
	public override void receiveEvent(TreeItem treeItem)
	{
	}
	
	
	
	
	void Update()
	{
		statView.update( Mathf.RoundToInt(Time.deltaTime * 1000.0f) );
	}
	
	void OnGUI()
	{
		
	}
}
