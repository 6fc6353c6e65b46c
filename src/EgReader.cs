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

		var morty = new StringReader (textContents);
		if (morty == null)
			return null;
		// The format depends on fixed line positions. The layer sizes sit after '=' on the 13th
		// line, and the weights on the 19th.
		var line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = line.Substring (line.IndexOf ('=') + 1);
		var split2 = line.Split (',');
		var for_network_layout_array = System.Linq.Enumerable.ToList (split2);
		// The file lists layer sizes in the reverse of the order Encog expects, so the last entry
		// becomes the input layer. For example, "2,5,16" builds "16:B->SIGMOID->5:B->SIGMOID->2".
		for_network_layout_array.Reverse ();
		var for_network_layout_string = for_network_layout_array [0];
		for (int for_network_layout_those = 1; for_network_layout_those < for_network_layout_array.Count; for_network_layout_those++) {	
			for_network_layout_string += ":B->SIGMOID->" + for_network_layout_array [for_network_layout_those];
		}
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = line.Substring (line.IndexOf ('=') + 1);


		split2 = line.Split (',');
		double[] split3 = new double[split2.Length];

		int for_split3_those = 0;
		foreach (var for_egsplit_those in split2) {
			split3 [for_split3_those] = Helpers.StringToFloat (for_egsplit_those);
			for_split3_those++;	
		}



		var networkFactory = new MLMethodFactory ();
		var networkOut = networkFactory.Create ("feedforward", for_network_layout_string, 0, 0);
		((IMLEncodable)networkOut).DecodeFromArray (split3);
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		line = morty.ReadLine ();
		// The name is the line with the "exampleInput" and " v" markers removed.
		var name = line.Replace ("exampleInput", string.Empty).Replace (" v", string.Empty);
		line = morty.ReadLine ();
		var positions = line.Split (new string[]{ "," }, System.StringSplitOptions.RemoveEmptyEntries);
		var posList = new List<bool> ();
		// Exactly the first 16 entries are read, so fewer throws. An entry of "-1" marks that
		// input as unused.
		for (int file_position_those = 0; file_position_those < 16; file_position_those++)
			posList.Add (!positions [file_position_those].Equals ("-1"));

		BasicNetworkContainer container = new BasicNetworkContainer((BasicNetwork)networkOut, posList, name, forPeloton, forBegining);


		return container;
	}
}
