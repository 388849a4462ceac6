/*
 * Binding that replaces a sibling Text's content with the entry from localizationTexts whose lang
 * equals Application.systemLanguage. OnBinding returns true when an entry matched; otherwise it
 * leaves the text alone and returns false.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	[AddComponentMenu("Lannedex/UI/Binding/Binding Localization Text")]
	public class BindingLocalizationText : Binding
	{
		[System.Serializable]
		public class ReplaceText
		{
			public SystemLanguage lang;
			public string text;
		}

		[SerializeField] public ReplaceText[] localizationTexts;		

		Text uitext;

		public override void OnRebind ()
		{
			
		}

		public override bool OnBinding ()
		{
			if (uitext == null)
			{
				// The Text is looked up once and cached.
				uitext = GetComponent<Text>();
			}

			if (uitext != null && localizationTexts != null)
			{
				for (int i = 0, imax = localizationTexts.Length; i < imax; i++)
				{
					// Entries are checked in array order, so the first match wins and later
					// duplicates for the same language are ignored.
					if (localizationTexts[i].lang == Application.systemLanguage)
					{
						uitext.text = localizationTexts[i].text;
						return true;
					}
				}
			}
			
			return false;
		}
	}
}
