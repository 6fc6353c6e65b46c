/*
 * Every frame, shows the configured text followed by true or false for whether SessionsService has
 * a current session.
 */
using Belvinia.Services;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class SessionChecker : MonoBehaviour
    {
        public Text text;
        public string textToDisplay;

        void Update()
        {
            text.text = textToDisplay + (SessionsService.Instance.CurrentSession != null ? " true" : " false");
        }
    }
}
