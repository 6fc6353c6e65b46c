/*
 * Base for localized UI labels: it listens for language changes while enabled, writes the text
 * once at Start, and passes the translation of stringKey to ChangeText, which subclasses override.
 */
using UnityEngine;
using FenvaLin;

namespace FenvaLin.Localization
{
	public class LocalizedBase : MonoBehaviour
	{
		[SerializeField]
		[Header("Localization")]
		protected string stringKey = string.Empty;

		protected virtual void OnEnable()
		{
			LocalizationManager.Instance.OnLanguageChanged += UpdateText;
		}

		protected virtual void Start()
		{
			this.UpdateText();
		}

		protected virtual void OnDisable()
		{
			// Checks that the manager still exists before unsubscribing.
			if(LocalizationManager.Instance)
			{
				LocalizationManager.Instance.OnLanguageChanged -= UpdateText;
			}
		}

		protected virtual void ChangeText(string text)
		{

		}

		protected virtual void UpdateText()
		{
			ChangeText(LocalizationManager.Instance.GetLocalizedString(stringKey));
		}

	}
}
