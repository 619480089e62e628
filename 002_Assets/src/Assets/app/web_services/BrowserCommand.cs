/// <summary>
/// A TreeItem subclass that adds nothing beyond a public parameterless constructor.
/// </summary>
public class BrowserCommand : TreeItem
{
	public BrowserCommand()
        : base()
    {
    }
}
