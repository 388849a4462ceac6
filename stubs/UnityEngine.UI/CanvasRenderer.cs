// Stand-in for the Unity engine (UnityEngine), not the engine itself: CanvasRenderer, an empty marker (nothing is drawn).
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component { }
}
