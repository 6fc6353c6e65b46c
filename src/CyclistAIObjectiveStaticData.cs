/*
 * Describes one AI team objective: its type, a minimum team value, a list of preconditions, and
 * four neural networks. A network is selected by stage phase and by Peloton versus Echapee.
 * IsPossible decides whether a team may take the objective, and GetNeuralNetwork returns the
 * matching network.
 */
using System.Collections.Generic;

public class CyclistAIObjectiveStaticData
{
	public CyclistAIObjectiveType Type { get; private set; }

	private int minTeamValor;
	public int MinTeamValor { get { return minTeamValor; } }

	private List<AIPreCondition> preConditions = new List<AIPreCondition>();

	public BasicNetworkContainer NeuralNetworkForBeginingForPeloton;
	public BasicNetworkContainer NeuralNetworkForBeginingForEchapee;

	public BasicNetworkContainer NeuralNetworkForEndingForPeloton;
	public BasicNetworkContainer NeuralNetworkForEndingForEchapee;

	public CyclistAIObjectiveStaticData(CyclistAIObjectiveType type, int minTeamValor, BasicNetworkContainer nnForBeginingForPeloton, BasicNetworkContainer nnForBeginingForEchapee, BasicNetworkContainer nnForEndingForPeloton, BasicNetworkContainer nnForEndingForEchapee)
	{
		Type = type;
		this.minTeamValor = minTeamValor;
		NeuralNetworkForBeginingForPeloton = nnForBeginingForPeloton;
		NeuralNetworkForBeginingForEchapee = nnForBeginingForEchapee;
		NeuralNetworkForEndingForPeloton = nnForEndingForPeloton;
		NeuralNetworkForEndingForEchapee = nnForEndingForEchapee;
	}

	public void AddPreCondition(AIPreCondition preCondition)
	{
		preConditions.Add(preCondition);
	}

	/// <summary>
	/// Fails when the team value is below MinTeamValor. It then checks the preconditions in
	/// insertion order and stops at the first failure; with no preconditions, passing the value
	/// check is enough.
	/// </summary>
	public bool IsPossible(TeamData team, EtapeData etapeData)
	{
		if (team.GetValue() < minTeamValor)
			return false;

		for (int i = 0; i < preConditions.Count; i++)
		{
			if (!preConditions[i].Validate(team, this, etapeData))
				return false;
		}

		return true;
	}

	/// <summary>
	/// forBegining chooses between the Begining and Ending pairs, and forPeloton chooses Peloton
	/// over Echapee within that pair.
	/// </summary>
	public BasicNetworkContainer GetNeuralNetwork(bool forBegining, bool forPeloton)
	{
		if (forBegining)
		{
			if (forPeloton)
				return NeuralNetworkForBeginingForPeloton;
			else
				return NeuralNetworkForBeginingForEchapee;
		}
		else
		{
			if (forPeloton)
				return NeuralNetworkForEndingForPeloton;
			else
				return NeuralNetworkForEndingForEchapee;
		}
	}
}
