// Stand-in for Encog's method factory and method interfaces (Encog machine-learning library; not rebuilt):
// builds the feed-forward networks that EgReader describes as "in:B->SIGMOID->hidden:B->SIGMOID->out".
using System;
using System.Collections.Generic;
using Encog.Neural.Networks;

namespace Encog.ML
{
    /// <summary>A trained machine-learning method.</summary>
    public interface IMLMethod
    {
    }

    /// <summary>A method whose weights can be loaded from a flat array.</summary>
    public interface IMLEncodable
    {
        void DecodeFromArray(double[] encoded);
    }
}

namespace Encog.ML.Factory
{
    /// <summary>
    /// Creates methods from a type name and an architecture string. Only "feedforward" is known.
    /// </summary>
    public class MLMethodFactory
    {
        public const string TypeFeedforward = "feedforward";

        /// <summary>
        /// The architecture is a list of tokens split by "->": "N" or "N:B" is a layer of N neurons
        /// (":B" adds a bias neuron feeding the next layer); the one activation known, SIGMOID, is
        /// passed over, as every layer after the input is a sigmoid layer. Input and output counts
        /// of 0 take the sizes from the architecture.
        /// </summary>
        public IMLMethod Create(string methodType, string architecture, int input, int output)
        {
            if (!string.Equals(methodType, TypeFeedforward, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown method type: " + methodType);
            }

            List<int> counts = new List<int>();
            List<bool> biases = new List<bool>();

            foreach (string rawToken in architecture.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string token = rawToken.Trim();
                if (token.ToUpperInvariant() == "SIGMOID")
                {
                    continue;
                }

                string[] parts = token.Split(':');
                string countText = parts[0].Trim();
                int count;
                if (countText == "?")
                {
                    // "?" takes the size given by the caller: input for the first layer, output otherwise.
                    count = counts.Count == 0 ? input : output;
                }
                else
                {
                    count = int.Parse(countText, System.Globalization.CultureInfo.InvariantCulture);
                }
                bool bias = parts.Length > 1 && parts[1].Trim().ToUpperInvariant() == "B";
                counts.Add(count);
                biases.Add(bias);
            }

            if (counts.Count < 2)
            {
                throw new ArgumentException("A feed-forward network needs at least an input and an output layer: " + architecture);
            }

            // The output layer never carries a bias neuron.
            biases[biases.Count - 1] = false;
            return new BasicNetwork(counts.ToArray(), biases.ToArray());
        }
    }
}
