/*
 * Mirrors the loader's ProcessProgress into the slider on every frame.
 */
using FenvaLin.Loaders;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.Temp
{
    public class LoaderSlider : MonoBehaviour
    {
        public Loader loader;

        public Slider slider;

        private void Update()
        {
            slider.value = loader.ProcessProgress;
        }
    }
}
