/*
 * Pairs a Button with its Text label for prefab instances.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class ButtonPack : MonoBehaviour
    {
        public Button button;
        public Text text;
    }
}
