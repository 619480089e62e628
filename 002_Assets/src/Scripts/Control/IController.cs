/// <summary>
/// Switches control on or off; one way of disabling takes a string.
/// </summary>
public interface IController
{
	void EnableController();
	void DisableController();
	void DisableController(string param);
}
