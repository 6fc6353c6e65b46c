/*
 * Builds the per-run gate state for one stage from its static definition. EtapeData wraps
 * EtapeStaticData and creates one EtapeGateData per static gate, each holding a ranking list,
 * cyclist times and a flag that makes IsValid return false once set. Reset clears these on every
 * gate so the same objects can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class EtapeData
{
    public EtapeStaticData StaticData;
    public EtapeGateData[] EtapeGatesData;

    public EtapeData(EtapeStaticData etapeData)
    {
        StaticData = etapeData;
        InitIfNeeded();
    }

    public void Reset()
    {
        for(int i = 0;i < EtapeGatesData.Length;i++)
        {
            EtapeGateData data = EtapeGatesData[i];
            data.CyclistsTime.Clear();
            data.Ranking.Clear();
            data.FlagNoMorePoints = false;
        }
    }

    private void InitIfNeeded()
    {
        // Gates are built only when none exist yet. If the static data lists no gates,
        // EtapeGatesData stays null.
        if (EtapeGatesData == null || EtapeGatesData.Length <= 0)
        {
            if (StaticData.EtapeGatesStaticData.Length > 0)
            {
                EtapeGatesData = new EtapeGateData[StaticData.EtapeGatesStaticData.Length];
                for (int i = 0; i < StaticData.EtapeGatesStaticData.Length; i++)
                {
                    EtapeGatesData[i] = new EtapeGateData(StaticData.EtapeGatesStaticData[i]);
                }
            }
        }
    }
}

public class EtapeGateData
{
    public EtapeGateStaticData StaticData;
    public bool FlagNoMorePoints;
    public List<int> Ranking = new List<int>();
    public List<float> CyclistsTime = new List<float>();
    private int competitionRawTypeCache = -1;

    public EtapeGateData(EtapeGateStaticData data)
    {
        StaticData = data;
    }

    public bool IsValid()
    {
        return !FlagNoMorePoints;
    }
}
