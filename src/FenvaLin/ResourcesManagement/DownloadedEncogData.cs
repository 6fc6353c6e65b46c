/*
 * Keeps downloaded neural networks in a process-wide static dictionary keyed by name, which the
 * first save or load creates. NeuralNetworksLoaded is a separate flag that callers set and no
 * method here changes, so ClearData leaves it as it was.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    public static class DownloadedEncogData
    {
        public static bool NeuralNetworksLoaded
        {
            get { return neuralNetworksLoaded; }
            set { neuralNetworksLoaded = value; }
        }

        private static bool neuralNetworksLoaded = false;
        private static Dictionary<string, object> neuralNetworks = null;

        public static void SaveNeuralNetwork(string name, BasicNetworkContainer nn)
        {
            if (neuralNetworks == null)
            {
                neuralNetworks = new Dictionary<string, object>();
            }
            // Saving under an existing name logs a warning and then replaces the stored network.
            if (neuralNetworks.ContainsKey(name))
            {
                Debug.LogWarning("[DownloadedEncogData] [SaveNeuralNetwork] Overriding nn: " + name);
            }
            neuralNetworks[name] = nn;
        }

        public static BasicNetworkContainer LoadNeuralNetwork(string name)
        {
            if (neuralNetworks == null)
            {
                neuralNetworks = new Dictionary<string, object>();
            }
            // An unknown name returns null rather than throwing.
            if (neuralNetworks.ContainsKey(name))
            {
                return neuralNetworks[name] as BasicNetworkContainer;
            }
            return null;
        }

        public static void RemoveNeuralNetwork(string name)
        {
            // Removing an unknown name, or removing before anything was stored, does nothing.
            if (neuralNetworks != null && neuralNetworks.ContainsKey(name))
            {
                neuralNetworks.Remove(name);
            }
        }

        public static void ClearData()
        {
            if (neuralNetworks != null)
            {
                neuralNetworks.Clear();
            }
        }
    }
}
