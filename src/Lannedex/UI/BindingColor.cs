/*
 * Copies the colour held in a shareable BindingColorScriptableObject asset onto the Graphic on the
 * same object. This happens in Awake and whenever RefreshColor is called; ExecuteInEditMode lets
 * Awake run in the editor as well.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Binding/Binding Color")]
	[RequireComponent(typeof(Graphic))]
	[ExecuteInEditMode]
	public class BindingColor : MonoBehaviour 
	{
		[SerializeField]
		public BindingColorScriptableObject color;

		void Awake()
		{
			RefreshColor();
		}

		public void RefreshColor()
		{
			var graphic = GetComponent<Graphic>();
			
			// With no asset assigned, the Graphic keeps its current colour.
			if (graphic != null && color != null)
			{
				graphic.color = color.color;
			}
		}
	}

	[System.Serializable]
	public class BindingColorScriptableObject : ScriptableObject
	{
		public Color color;
	}
}
