/*
 * Holds a trained network together with the data that goes with it: a list of input flags, a
 * version string, and two flags telling whether it is for the peloton or for stage beginnings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Encog.Neural.Networks;

public class BasicNetworkContainer
{
    public BasicNetwork BasicNetwork;
    public List<bool> InputsList;
    public string Version;
    public bool IsForPeloton;
    public bool IsForStageBegining;

    public BasicNetworkContainer(BasicNetwork _network, List<bool> inputsList, string version, bool forPeloton, bool forStageBegining)
    {
        this.BasicNetwork = _network;
        this.InputsList = inputsList;
        this.Version = version;
        this.IsForPeloton = forPeloton;
        this.IsForStageBegining = forStageBegining;
    }
}
