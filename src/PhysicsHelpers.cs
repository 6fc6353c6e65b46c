using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shared race physics helpers: lane choice over the per-frame road matrices (lane-major: cell =
/// tile + lane * laneStride, Globals.ROAD_LANES_NUMBER lanes), whole-degree trigonometry caches and
/// rider look-ups.
/// </summary>
public static class PhysicsHelpers
{
    /// <summary>
    /// Sine and cosine of each whole degree 0..359, filled by LoadTrigonometryCaches.
    /// </summary>
    public static float[] TrigonometrySineCache = new float[360];
    public static float[] TrigonometryCosineCache = new float[360];

    public static void LoadTrigonometryCaches()
    {
        for (int i = 0; i < 360; i++)
        {
            TrigonometrySineCache[i] = Mathf.Sin(i * Mathf.Deg2Rad);
            TrigonometryCosineCache[i] = Mathf.Cos(i * Mathf.Deg2Rad);
        }
    }

    /// <summary>
    /// Among the lanes within range of the current one, the lane with the fewest riders on this
    /// tile and the next; the current lane (whose count includes the rider itself) is kept unless
    /// another lane has fewer. Ties go to the nearer lane.
    /// </summary>
    public static int WhichRoadLaneIsLessCrowded(int currentLane, int currentTile, int laneStride, int[] roadBlockage, int range)
    {
        int bestLane = currentLane;
        int bestValue = GetTwoTilesValue(currentLane, currentTile, laneStride, roadBlockage) - 1;
        for (int distance = 1; distance <= range; distance++)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                int lane = currentLane + side * distance;
                if (lane < 0 || lane >= Globals.ROAD_LANES_NUMBER)
                {
                    continue;
                }
                int value = GetTwoTilesValue(lane, currentTile, laneStride, roadBlockage);
                if (value < bestValue)
                {
                    bestValue = value;
                    bestLane = lane;
                }
            }
        }
        return bestLane;
    }

    /// <summary>
    /// Among the lanes within range of the current one, the lane with the most shelter (the
    /// highest air resistance bubble value) on this tile; the current lane is kept on a tie and
    /// nearer lanes win ties between the others.
    /// </summary>
    public static int WhichRoadLaneHasLowestAirResistance(int currentLane, int currentTile, int laneStride, int[] airResistanceBubble, int range)
    {
        int bestLane = currentLane;
        int bestValue = GetValue(currentLane, currentTile, laneStride, airResistanceBubble);
        for (int distance = 1; distance <= range; distance++)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                int lane = currentLane + side * distance;
                if (lane < 0 || lane >= Globals.ROAD_LANES_NUMBER)
                {
                    continue;
                }
                int value = GetValue(lane, currentTile, laneStride, airResistanceBubble);
                if (value > bestValue)
                {
                    bestValue = value;
                    bestLane = lane;
                }
            }
        }
        return bestLane;
    }

    /// <summary>
    /// The rider nearest to a scene position along the road, or null for an empty list.
    /// </summary>
    public static Cyclist FindClosestCyclist(List<Cyclist> cyclists, float position)
    {
        Cyclist closest = null;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < cyclists.Count; i++)
        {
            float distance = Mathf.Abs(cyclists[i].Position.x - position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = cyclists[i];
            }
        }
        return closest;
    }

    private static int GetValue(int lane, int tile, int laneStride, int[] matrix)
    {
        int index = tile + lane * laneStride;
        return index >= 0 && index < matrix.Length ? matrix[index] : 0;
    }

    private static int GetTwoTilesValue(int lane, int tile, int laneStride, int[] matrix)
    {
        return GetValue(lane, tile, laneStride, matrix) + GetValue(lane, tile + 1, laneStride, matrix);
    }
}
