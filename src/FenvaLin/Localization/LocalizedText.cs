/*
 * Writes the localized string into a uGUI Text label, and does nothing when no label is assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Localization
{
	public class LocalizedText : LocalizedBase
	{
		[Header("Translating Object")]
		[SerializeField]
		protected Text label;

		protected override void ChangeText(string text)
		{
            if ( label )
            {
                label.text = text;
            }
		}
	}
}
