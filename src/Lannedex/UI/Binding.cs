using UnityEngine;

namespace Lannedex.UI
{
	/// <summary>
	/// Base of the bindings, which keep a UI element in step with something else. OnRebind is
	/// called each time the binding is enabled and OnBinding every frame after the others have
	/// moved (LateUpdate); when OnBinding returns true the binding is done and is not called again
	/// until it is enabled anew.
	/// </summary>
	public abstract class Binding : MonoBehaviour
	{
		public enum Mode
		{
			/// <summary>Every frame.</summary>
			Always,
			/// <summary>Once placed, the binding reports itself done.</summary>
			OneTime,
		}

		[SerializeField]
		public Mode mode = Mode.Always;

		bool done;

		protected virtual void OnEnable()
		{
			done = false;
			OnRebind();
		}

		protected virtual void LateUpdate()
		{
			if (!done && OnBinding())
			{
				done = true;
			}
		}

		/// <summary>
		/// The bound values may have changed; the next OnBinding should apply them.
		/// </summary>
		public abstract void OnRebind();

		/// <summary>
		/// Applies the binding; true when it is done.
		/// </summary>
		public abstract bool OnBinding();
	}
}
