// Stand-in for the Unity engine: ParticleEmitter (whether it emits; emits nothing).
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}
}
