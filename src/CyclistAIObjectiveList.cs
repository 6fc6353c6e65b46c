/*
 * Lists the AI objectives a cyclist can follow. It maps each objective to a strategy data name,
 * and maps numeric strategy indices back to objectives.
 */
using System;

public enum CyclistAIObjectiveType
{
    WIN_BY_FINAL_SPRINT,
    WIN_BY_ESCAPE,
    FOCUS_ON_POINTS,
};


public static class CyclistAIObjectiveTypeHelpers
{
    /// <summary>
    /// A value outside the three members returns the literal error.
    /// </summary>
    public static String GetCyclistAIObjectiveFileName(CyclistAIObjectiveType type)
    {
        switch(type)
        {
            case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                return "fenvalin2016_static_cyclist_strategy_final_sprint";
                
            case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                return "fenvalin2016_static_cyclist_strategy_escape";
                
            case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                return "fenvalin2016_static_cyclist_strategy_points";
                
            default:
            return "error";
        
        }
    }
    /// <summary>
    /// Accepts indices 1 to 8, several of which share an objective: 1 and 5 mean escape, 2 and 6
    /// mean final sprint, and 3, 4, 7 and 8 mean points. Any other index, such as 0 or 9, raises an
    /// assertion through Helpers and then falls back to WIN_BY_ESCAPE.
    /// </summary>
    public static CyclistAIObjectiveType GetCyclistAIObjectiveFromIndex(int index)
    {
        switch(index)
        {
            case 1:
            case 5:
                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
                
            case 2:
            case 6:
                return CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT;
                
            case 3:
            case 4:
            case 7:
            case 8:
                return CyclistAIObjectiveType.FOCUS_ON_POINTS;
                
            default:
                Helpers.AssertError(false, "CyclistAIObjectiveTypeHelpers::GetCyclistAIObjectiveFromIndex - not supported strategy index: " + index);
                return CyclistAIObjectiveType.WIN_BY_ESCAPE;
        }
    }
}
