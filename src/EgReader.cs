/*
 * Rebuilds an Encog feedforward network from a fixed-layout text export and wraps it in a
 * BasicNetworkContainer. Each value is found by its line position rather than by a key, so every
 * line before it must be present. Layer sizes, weights, a name and sixteen input markers are read
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Encog.ML;
using Encog.ML.Factory;
using Encog.Neural.Networks;
using UnityEngine;

public static class EgReader {

	public static BasicNetworkContainer LoadNeuralNetwork(string textContents, bool forPeloton, bool forBegining) {

		var reader = new StringReader (textContents);
		if (reader == null)
			return null;
		// Twelve lines are skipped, and the thirteenth holds the layer sizes after its '='.
		var line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = line.Substring (line.IndexOf ('=') + 1);
		var fields = line.Split (',');
		var layerSizes = System.Linq.Enumerable.ToList (fields);
		// The sizes are listed in reverse, so "3,5,2" yields the layout
		// "2:B->SIGMOID->5:B->SIGMOID->3", giving each layer a bias and sigmoid activation.
		layerSizes.Reverse ();
		var layout = layerSizes [0];
		for (int i = 1; i < layerSizes.Count; i++) {	
			layout += ":B->SIGMOID->" + layerSizes [i];
		}
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		// The sixth line after the sizes holds all weights, separated by commas.
		line = line.Substring (line.IndexOf ('=') + 1);


		fields = line.Split (',');
		double[] weights = new double[fields.Length];

		int weightIndex = 0;
		foreach (var field in fields) {
			weights [weightIndex] = Helpers.StringToFloat (field);
			weightIndex++;	
		}



		var networkFactory = new MLMethodFactory ();
		var networkOut = networkFactory.Create ("feedforward", layout, 0, 0);
		((IMLEncodable)networkOut).DecodeFromArray (weights);
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		line = reader.ReadLine ();
		// The eighth line after the weights carries the name.
		var name = line.Replace ("exampleInput", string.Empty).Replace (" v", string.Empty);
		line = reader.ReadLine ();
		var positions = line.Split (new string[]{ "," }, System.StringSplitOptions.RemoveEmptyEntries);
		var posList = new List<bool> ();
		// Only the first sixteen entries are used, and "-1" becomes false while anything else
		// becomes true, so "-1,0,4" gives false, true, true.
		for (int i = 0; i < 16; i++)
			posList.Add (!positions [i].Equals ("-1"));

		BasicNetworkContainer container = new BasicNetworkContainer((BasicNetwork)networkOut, posList, name, forPeloton, forBegining);


		return container;
	}
}
