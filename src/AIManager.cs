/*
 * Static helpers choose an AI objective for a team, the leader who carries it out, a gate to aim
 * for and a rival. Objectives carry precondition delegates that CreatePreConditions attaches by
 * objective type. AIPreCondition wraps one such delegate. AIDebugManager keeps a capped global log
 * plus per-executor logs keyed by the executor's AssignedId, with id 0 reserved for the global
 * log.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Selects AI objectives, strategy executors, points of interest and rivals for teams.
/// </summary> 
public class AIManager
{
    #region Public - Static

    /// <summary>
    /// The team-value threshold of 35 splits the objectives: the two win objectives need more than
    /// 35 and FOCUS_ON_POINTS needs 35 or less. A team at exactly 35 therefore passes only the
    /// points check. Objective types not listed get no preconditions.
    /// </summary>
    public static void CreatePreConditions(CyclistAIObjectiveStaticData objective)
    {
        switch (objective.Type)
        {
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
				{
                    // The escape requires a normal mountain stage and the final sprint requires
                    // any other subtype, so the stage subtype also separates the two win
                    // objectives.
                    objective.AddPreCondition(new AIPreCondition((t, o, e) =>{ return e.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN;}));
					objective.AddPreCondition(new AIPreCondition((t, o, e) =>{ return t.GetValue() > 35f;})); // If the team has fresh legs, it makes sense to go for more aggressive strategies.
				}
				break;

            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
				{
                    objective.AddPreCondition(new AIPreCondition((t, o, e) => { return e.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN;}));
					objective.AddPreCondition(new AIPreCondition((t, o, e) => { return t.GetValue() > 35f;})); // If the team has fresh legs, it makes sense to go for more aggressive strategies.
				}
				break;

            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                {
                    objective.AddPreCondition(new AIPreCondition((t, o, e) =>{ return t.GetValue() <= 35f; })); // If the team doesn't have fresh legs, it makes more sense to try to conserve energy for sprint points.
                }
                break;
		}
    }

    public static CyclistAIObjectiveStaticData SelectObjectiveForTeam(TeamData team, EtapeData etapeData)
    {
        // The current competition is reached through the selected career step and page. Its
        // Variant decides between random and rule-based selection.
        var c = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        if(c.StaticData.Variant == 2){
            // The integer Random.Range excludes its upper bound, so index is 0, 1 or 2 with equal
            // chance. Find returns null if the chosen type is missing from the list.
            int index = UnityEngine.Random.Range(0, 3);
            switch(index){
                case 0:
                default:
                    return Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Find(o => o.Type == CyclistAIObjectiveType.WIN_BY_ESCAPE);
                case 1:
                    return Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Find(o => o.Type == CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT);
                case 2:
                    return Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Find(o => o.Type == CyclistAIObjectiveType.FOCUS_ON_POINTS);
            }
        }

        // List order sets the priority: the first objective whose IsPossible accepts the team and
        // stage wins. The method returns null if none does.
        for (int i = 0; i < Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList.Count; i++)
        {
            var objective = Singleton<GameDataManager>.Instance.AIObjectiveStaticDataList[i];
            
            if (objective.IsPossible(team, etapeData))
            {
                return objective;
            }
        }

        return null;
    }

    public static CyclistData SelectStrategyExecutor(CyclistAIObjectiveStaticData objective, List<CyclistData> cyclists)
    {
        // Returns the first cyclist flagged as leader, or null if there is none. The objective
        // argument plays no part in the choice.
        return cyclists.Find(c => c.IsLeader());
    }

    public static Gate GetPointOfInterest(CyclistAIObjectiveStaticData obj, Cyclist c)
    {
        // Both win objectives target the finishing line. FOCUS_ON_POINTS targets the nearest valid
        // gate of the preferred kind that is ahead of the cyclist. Any other type, or a missing
        // map, gives null.
        switch (obj.Type)
        {
            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
            {
                return GameplayController.Instance.Map.FinishingLine;
            }

            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
            {
		        if (GameplayController.Instance != null 
				    && GameplayController.Instance.Map != null 
				    && GameplayController.Instance.Map.Gates != null)
                {
                    if (c.PrefersMountainPoints)
                    {
                        // Only gates with a strictly greater x than the cyclist are kept, and
                        // sorting by x makes element 0 the closest one ahead. For example, with
                        // gates at x 100 and 300 and the cyclist at 150, the gate at 300 is
                        // returned.
                        var list = GameplayController.Instance.Map.Gates.FindAll(g => g.Data.StaticData.IsMountainGate() && g.Data.IsValid() && g.Position.x > c.Position.x);

                        if (list != null && list.Count > 0)
                        {
                            return list.OrderBy(g => g.Position.x).ToList()[0];
                        }
                    }
                    else
                    {
                        var list = GameplayController.Instance.Map.Gates.FindAll(g => g.Data.StaticData.IsSprintGate() && g.Data.IsValid() && g.Position.x > c.Position.x);

                        if (list != null && list.Count > 0)
                        {
                            return list.OrderBy(g => g.Position.x).ToList()[0];
                        }
                    }
                }
				
                return null;
            }
        }

        return null;
    }

    public static Cyclist GetRival(CyclistAIObjectiveStaticData obj, Cyclist c)
    {
        switch (obj.Type)
        {
            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
            {
                // Takes the first cyclist in list order who belongs to another team, not the
                // nearest or strongest one. It returns null when c is null or no such cyclist
                // exists.
                for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
                {
                    var cyc = GameplayController.Instance.Cyclists[i];

                    if (c != null && cyc != null && cyc != c && cyc.Team != c.Team)
                    {
                        return cyc;
                    }
                }
            }
            break;
        }

        return null;
    }
    #endregion
}

/// <summary>
/// Wraps a predicate over team, objective and stage; Validate simply invokes it.
/// </summary>
public class AIPreCondition
{
    public Func<TeamData, CyclistAIObjectiveStaticData, EtapeData, bool> Validation;

    public AIPreCondition(Func<TeamData, CyclistAIObjectiveStaticData, EtapeData, bool> validationMethod)
    {
        this.Validation = validationMethod;
    }
    
    public bool Validate(TeamData team, CyclistAIObjectiveStaticData objective, EtapeData etapeData)
    {
        return Validation(team, objective, etapeData);
    }
}

public class AIDebugManager : Singleton<AIDebugManager>
{
    /// <summary>
    /// Each log list holds at most this many entries; once full, the oldest entry is dropped before
    /// a new one is added.
    /// </summary>
    public const int MAX_MSGS = 20;

    #region Public

    public List<string> Messages;
    /// <summary>
    /// Per-executor logs keyed by the strategy executor's AssignedId.
    /// </summary>
    public Dictionary<int, List<string>> CyclistMessages;
    public AIDebugWindow Window;
    #endregion

    /// <summary>
    /// Reset must run here so both collections exist before any message is logged.
    /// </summary>
    protected AIDebugManager()
    {
        Reset();
    }

    public void Reset()
    {
        Messages = new List<string>();
        CyclistMessages = new Dictionary<int, List<string>>();
    }

    public string GetAllLogs()
    {
        return GetLogsForTeam(null);
    }
    
    /// <summary>
    /// The player team gets an empty string. A null team maps to id 0, which selects the global
    /// log. Entries are joined with newlines and have no trailing separator.
    /// </summary>
    public string GetLogsForTeam(Team team)
    {
        if (team != null && team.Data.IsPlayerTeam)
        {
            return string.Empty;
        }

        var list = GetMessages(team != null ? team.StrategyExecutor.AssignedId : 0);

        string output = string.Empty;

        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0)
            {
                output += "\n";
            }

            output += list[i];
        }

        return output;
    }

    public void AddMessage(Team team, string msg)
    {
        if (team.Data.IsPlayerTeam)
        {
            return;
        }

        // Builds a prefix from the on-screen timer, the team id (or P when there is no static
        // data) and the executor's name (or NULL). The result is then written to both the global
        // and the executor log.
        string debugFormat = "[" + GameplayUI.Instance.BottomUI.LabelTimer.text + "][T#" + (team.Data.StaticData != null ? team.Data.StaticData.TeamId.ToString() : "P") + "][" + (team.StrategyExecutor != null ? team.StrategyExecutor.Data.Name : "NULL") + "] " + msg;

        AddMessage(debugFormat, this.Messages);

        // Looks up or creates the executor's list. Without an executor cmsgs stays null, and the
        // private overload then skips the per-executor write.
        var cmsgs = team.StrategyExecutor != null && CyclistMessages.ContainsKey(team.StrategyExecutor.AssignedId) ? CyclistMessages[team.StrategyExecutor.AssignedId] : null;

        if (cmsgs == null && team.StrategyExecutor != null)
        {
            cmsgs = new List<string>();
            CyclistMessages.Add(team.StrategyExecutor.AssignedId, cmsgs);
        }

        AddMessage(debugFormat, cmsgs);
    }
    
    /// <summary>
    /// A null list is ignored. Otherwise the oldest entry is removed first when the cap is reached.
    /// </summary>
    private void AddMessage(string msg, List<string> list)
    {
        if (list != null)
        {
            if (list.Count >= MAX_MSGS)
            {
                list.RemoveAt(0);
            }

            list.Add(msg);
        }
    }

    private List<string> GetMessages(int id)
    {
        if (id == 0)
        {
            return this.Messages;
        }

        // An unknown nonzero id gets an empty list that is registered, so later messages for that
        // id go to the same list.
        var list = CyclistMessages.ContainsKey(id) ? CyclistMessages[id] : null;

        if (list == null)
        {
            list = new List<string>();
            CyclistMessages.Add(id, list);
        }

        return list;
    }
}
