using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

//=========================================================================
// CLASS: GroupManager
// 
// Provides functionality for updating cyclists groups
//=========================================================================
public static class GroupManager
{
    /// <summary>
    /// Shared static state that is not reset here; it lives for the whole process.
    /// </summary>
    public static float CyclistsGroupFinishTime = 0; // used when moving cyclists to back of groups, to calculate gaps properly

    private static List<Group> GroupsUnusedPool;

    //=========================================================================
    // UpdateGroups
    //
    // Updates each cyclist group by ordering it by it's X position, splitting it into separate subgroups and
    // merging subgroups together. - then it assigns group types
    //
    // Params: List of cyclist groups
    // Return: Updated list of cyclist groups
    //=========================================================================
    public static List<Group> UpdateGroups(List<Group> groups, List<Cyclist> cyclistsOrderedByPosition)
    {
        // The pool is created lazily with five groups sized for the current map. Later maps reuse
        // these groups with their old IntermediateTimes length.
        if (GroupsUnusedPool == null)
        {
            GroupsUnusedPool = new List<Group>();
            for (int i = 0; i < 5; i++)
                GroupsUnusedPool.Add(new Group(GameplayController.Instance.Map.LengthInTiles));
        }

        // Splitting each group if possible by cycling through each cyclist, checking direct descendants
        Group currentGroup = cyclistsOrderedByPosition[0].Group;
        // The list must be sorted by descending X, since each gap is measured as the previous X
        // minus the current X. The list must not be empty.
        Cyclist previousCyclist = cyclistsOrderedByPosition[0];

        for (int i = 1; i < cyclistsOrderedByPosition.Count; i++)
        {
            Cyclist cyclist = cyclistsOrderedByPosition[i];

            // Merging groups
            if (cyclist.Group != currentGroup)
            {
                // A cyclist within the merging gap of the cyclist ahead, but in another group, is
                // moved into that group. A group left empty goes back to the pool.
                if ((previousCyclist.Position.x - cyclist.Position.x) < Globals.GROUPS_MERGING_GAP)
                {
                    // Re-assigning cyclist to the new group
                    cyclist.Group.Cyclists.Remove(cyclist);
                    if (cyclist.Group.Cyclists.Count == 0)
                    {
                        // If a cyclist was the only cyclist in his group, but he broke away from that group and joined his previous group, empty group needs to be removed and put to unused
                        cyclist.Group.Reset();
                        groups.Remove(cyclist.Group);
                        GroupsUnusedPool.Add(cyclist.Group);
                    }

                    cyclist.Group = currentGroup;
                    cyclist.Group.Cyclists.Add(cyclist);

                    previousCyclist = cyclist;
                    // Skips the split check, since a merged cyclist is already in currentGroup.
                    continue;
                }

            }

            // A gap larger than the splitting gap inside one group starts a new group from the
            // pool. The following cyclists of the old group then differ from currentGroup and fall
            // into the merge check.
            if (cyclist.Group == currentGroup && previousCyclist.Position.x - cyclist.Position.x > Globals.GROUPS_SPLITTING_GAP)
            {
                // Creating new group
                if (GroupsUnusedPool.Count == 0)
                    GroupsUnusedPool.Add(new Group(GameplayController.Instance.Map.LengthInTiles));

                currentGroup = GroupsUnusedPool[0];
                GroupsUnusedPool.Remove(currentGroup);
                groups.Add(currentGroup);

                // The new group copies the old group's split times so that earlier splits stay
                // readable.
                currentGroup.AssignIntermediateTimes(cyclist.Group.IntermediateTimes, GameplayController.Instance.Map.GetRoadTile(cyclist.Position.x));

                // Re-assigning cyclist to the new group
                cyclist.Group.Cyclists.Remove(cyclist);
                if (cyclist.Group.Cyclists.Count == 0)
                {
                    // If a cyclist was the only cyclist in his group, but he broke away from that group and joined his previous group, empty group needs to be removed and put to unused
                    cyclist.Group.Reset();
                    groups.Remove(cyclist.Group);
                    GroupsUnusedPool.Add(cyclist.Group);
                }

                cyclist.Group = currentGroup;
                cyclist.Group.Cyclists.Add(cyclist);
            }
            else
            {
                // The cyclist's own group becomes the reference for the cyclists behind.
                currentGroup = cyclist.Group;
            }

            previousCyclist = cyclist;

        }

        // Cycling through each new group and ordering them by their position
        for (int i = 0; i < groups.Count; i++)
            groups[i].Cyclists = groups[i].Cyclists.OrderByDescending(c => c.Position.x).ToList();

        // Ordering groups by their position (so first group is the one that is ahead of them all)
        groups = groups.OrderByDescending(g => g.GroupBegining).ToList();

        // Assigning group types
        groups = AssignGroupTypes(groups);

        return groups;
    }

    private static List<Group> AssignGroupTypes(List<Group> groups)
    {
        Group GreenGroup = groups[0]; // Cyclist at the first place
        // The strictly largest group becomes the peloton. On a tie, the group furthest ahead wins.
        int maxCyclistsCount = GreenGroup.Cyclists.Count;

        for (int i = 0; i < groups.Count; i++)
        {
            Group g = groups[i];
            g.Type = GroupType.UNKNOWN;
            if (g.CyclistsCount > maxCyclistsCount)
            {
                GreenGroup = g;
                maxCyclistsCount = g.CyclistsCount;
            }
        }

        GreenGroup.Type = GroupType.PELOTON;

        // Groups ahead of the peloton are a breakaway if first and chasers otherwise; every group
        // behind it is a straggler group.
        bool peletonFound = false;
        for (int i = 0; i < groups.Count; i++)
        {
            Group g = groups[i];
            if (g.Type == GroupType.PELOTON)
            {
                peletonFound = true;
            }
            else if (peletonFound)
            {
                g.Type = GroupType.LAGGERS;
            }
            else if (g == groups[0])
            {
                g.Type = GroupType.ECHAPE;
            }
            else
            {
                g.Type = GroupType.FOLLOWERS;
            }
        }

        return groups;
    }




}
