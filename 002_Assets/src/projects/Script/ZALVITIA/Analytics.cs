// what the analytics calls report about the current game
public class Analytics
{
	private static Analytics instance;
	
	public string MapName = string.Empty;
	public string CharacterName = string.Empty;
	
	public static Analytics Instance()
	{
		if (instance == null) instance = new Analytics();
		return instance;
	}
}
