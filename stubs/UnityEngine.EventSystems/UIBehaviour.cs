// Stand-in for the Unity engine (UnityEngine.EventSystems), not the engine itself: UIBehaviour, the base of UI components.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
