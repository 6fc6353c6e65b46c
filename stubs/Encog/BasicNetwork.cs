// Stand-in for Encog's BasicNetwork (Encog machine-learning library; not rebuilt): a plain feed-forward
// network of sigmoid layers with optional bias neurons, weights decoded from a flat array in Encog's flat layout.
using System;

namespace Encog.Neural.Networks
{
    /// <summary>
    /// Feed-forward network. Layer 0 is the input layer; every later layer applies the sigmoid. Weights
    /// are stored block by block starting from the output layer: the last-hidden-to-output block
    /// first, the input-to-first-hidden block last. Inside a block, for each target neuron, one
    /// weight per source neuron, then one for the source layer's bias neuron (value 1).
    /// </summary>
    public class BasicNetwork : Encog.ML.IMLMethod, Encog.ML.IMLEncodable
    {
        private readonly int[] layerCounts;
        private readonly bool[] layerBiases;
        private readonly double[] weights;

        public BasicNetwork(int[] counts, bool[] biases)
        {
            layerCounts = counts;
            layerBiases = biases;

            int total = 0;
            for (int layer = 1; layer < layerCounts.Length; layer++)
            {
                total += layerCounts[layer] * (layerCounts[layer - 1] + (layerBiases[layer - 1] ? 1 : 0));
            }
            weights = new double[total];
        }

        public void DecodeFromArray(double[] encoded)
        {
            if (encoded.Length != weights.Length)
            {
                throw new ArgumentException("Expected " + weights.Length + " weights, got " + encoded.Length);
            }
            Array.Copy(encoded, weights, weights.Length);
        }

        /// <summary>
        /// Reads as many values of input as the input layer has neurons and writes the output layer's values to output.
        /// </summary>
        public void Compute(double[] input, double[] output)
        {
            double[] source = new double[layerCounts[0]];
            Array.Copy(input, source, Math.Min(input.Length, source.Length));

            // Offset of each layer's incoming block, counted from the output layer's block.
            int[] blockStart = new int[layerCounts.Length];
            int offset = 0;
            for (int layer = layerCounts.Length - 1; layer >= 1; layer--)
            {
                blockStart[layer] = offset;
                offset += layerCounts[layer] * (layerCounts[layer - 1] + (layerBiases[layer - 1] ? 1 : 0));
            }

            for (int layer = 1; layer < layerCounts.Length; layer++)
            {
                bool sourceBias = layerBiases[layer - 1];
                double[] target = new double[layerCounts[layer]];
                int k = blockStart[layer];
                for (int j = 0; j < target.Length; j++)
                {
                    double sum = 0;
                    for (int i = 0; i < source.Length; i++)
                    {
                        sum += weights[k++] * source[i];
                    }
                    if (sourceBias)
                    {
                        sum += weights[k++];
                    }
                    target[j] = 1.0 / (1.0 + Math.Exp(-sum));
                }
                source = target;
            }

            Array.Copy(source, output, Math.Min(source.Length, output.Length));
        }
    }
}
