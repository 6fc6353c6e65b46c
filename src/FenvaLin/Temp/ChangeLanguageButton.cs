/*
 * Button handler that switches LocalizationManager to the language set in the inspector.
 */
using UnityEngine;

namespace FenvaLin.Temp
{
    public class ChangeLanguageButton : MonoBehaviour
    {
        public Language targetLanguage;

        public void ChangeLanguage()
        {
            Singleton<Localization.LocalizationManager>.Instance.ChangeLanguage(targetLanguage, false);
        }
    }
}
