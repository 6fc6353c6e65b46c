/*
 * Writes localized text into a TextMeshPro label when one is assigned.
 */
using UnityEngine;
using System;
using TMPro;

namespace FenvaLin.Localization
{
	public class LocalizedTextMesh : LocalizedBase 
	{
		[SerializeField]
		[Header("Translating Object")]
		protected TextMeshProUGUI label;

		protected override void ChangeText(string text)
		{
			if (label != null)
			{
				label.text = text;
				// Each update moves the right anchor left by 0.0001, and repeated updates add up.
				label.rectTransform.anchorMax -= new Vector2(0.0001f, 0);
			}
		}
	}
}
