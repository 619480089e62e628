// Stand-in for the Unity engine: Font, a named asset only.
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
