// Stand-in for the Unity engine (UnityEngine), not the engine itself: CanvasGroup (alpha; interaction and raycast blocking for the UI below it).
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}
