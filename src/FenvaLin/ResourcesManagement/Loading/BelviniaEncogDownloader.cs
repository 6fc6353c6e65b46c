/*
 * Turns downloaded files into neural networks after every label has loaded. Each handler's bytes
 * are decoded as ASCII and parsed by EgReader.LoadNeuralNetwork, and the result is stored under
 * the handler's label. The bytes come from fresh Content if present, else LocalContent.
 * DownloadedEncogData.NeuralNetworksLoaded is set before the base class calls the done callback,
 * so the listener finds the networks ready.
 */
using System;
using System.Text;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaEncogDownloader : BelviniaFileDownloader
    {
        protected override void PostDownloading()
        {
            foreach (Handlers.FileHandlerWithLocalContent fileHandler in fileHandlers)
            {
                string fileContent = string.Empty;
                if (fileHandler.HasContent)
                {
                    fileContent = Encoding.ASCII.GetString(fileHandler.Content);
                }
                else
                {
                    byte[] localContent = fileHandler.LocalContent;
                    if (localContent != null)
                    {
                        fileContent = Encoding.ASCII.GetString(localContent);
                    }
                }
                // The two flags are whether the file name contains "peloton" and whether it
                // contains "begining", matched case-sensitively.
                BasicNetworkContainer nn = EgReader.LoadNeuralNetwork(fileContent, fileHandler.FileName.Contains("peloton"), fileHandler.FileName.Contains("begining"));
                
                ReadNeuralNetwork(fileHandler.label, nn);
            }

            DownloadedEncogData.NeuralNetworksLoaded = true;

            base.PostDownloading();
        }

        /// <summary>
        /// Overridable hook deciding where each parsed network goes; by default it is saved by
        /// label in DownloadedEncogData.
        /// </summary>
        protected virtual void ReadNeuralNetwork(string label, BasicNetworkContainer nn)
        {
            DownloadedEncogData.SaveNeuralNetwork(label, nn);
        }
    }
}
