/*
 * Sends the race's notification requests to seven bubble controllers, picking the left or right
 * copy by the left flag. Group bubbles stay up until they are hidden. Rival and gate bubbles pass
 * the global auto-hide time, so they close themselves. The two lists only group the bubbles by
 * side, so that Awake can hide them all at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The notification bubbles at the sides of the race screen: on the left (behind the camera) and
/// on the right (ahead of it), the nearest other group, the farthest group and a rival attacking
/// off screen; on the right also the gate ahead.
/// </summary>
public class InGameMiddleUIController : MonoBehaviour
{
    public InGameSmallNotificationController CloseGroupLeftNotification;
    public InGameSmallNotificationController FarGroupLeftNotification;
    public InGameSmallNotificationController RivalAttackingLeftNotification;
    public InGameSmallNotificationController CloseGroupRightNotification;
    public InGameSmallNotificationController FarGroupRightNotification;
    public InGameSmallNotificationController RivalAttackingRightNotification;
    public InGameSmallNotificationController GateNotification;

    public List<InGameSmallNotificationController> LeftNotifications = new List<InGameSmallNotificationController>();
    public List<InGameSmallNotificationController> RightNotifications = new List<InGameSmallNotificationController>();

    void Awake()
    {
        // Built here from the fields, so these lists replace any lists set in the inspector. The
        // gate bubble sits only in the right list because it has no left copy.
        LeftNotifications = new List<InGameSmallNotificationController>() { CloseGroupLeftNotification, FarGroupLeftNotification, RivalAttackingLeftNotification };
        RightNotifications = new List<InGameSmallNotificationController>() { CloseGroupRightNotification, FarGroupRightNotification, RivalAttackingRightNotification, GateNotification };
        // Every bubble starts hidden.
        LeftNotifications.ForEach(n => n.Hide());
        RightNotifications.ForEach(n => n.Hide());
    }

    /// <summary>
    /// No auto-hide time is passed, so this bubble stays until HideCloseGroupNotification is
    /// called. The time difference fills the value label and the text label is left empty.
    /// </summary>
    public void ShowCloseGroupNotification(string timeDifference, string groupName, bool hideJersey, JerseyType jersey, bool left, Action onClick)
    {
        (left ? CloseGroupLeftNotification : CloseGroupRightNotification).Show(timeDifference, groupName, string.Empty, hideJersey, jersey, onClick);
    }

    public void ShowFarGroupNotification(string timeDifference, string groupName, bool hideJersey, JerseyType jersey, bool left, Action onClick)
    {
        (left ? FarGroupLeftNotification : FarGroupRightNotification).Show(timeDifference, groupName, string.Empty, hideJersey, jersey, onClick);
    }

    public void HideCloseGroupNotification(bool left)
    {
        (left ? CloseGroupLeftNotification : CloseGroupRightNotification).Hide();
    }

    public void HideFarGroupNotification(bool left)
    {
        (left ? FarGroupLeftNotification : FarGroupRightNotification).Hide();
    }

    /// <summary>
    /// The rank fills the value label. Calling this again while the bubble shows runs Show again,
    /// which replaces the click action and restarts the auto-hide timer.
    /// </summary>
    public void ShowRivalAttackingNotification(string rank, string cyclistName, string text, bool hideJersey, JerseyType jersey, bool left, Action onClick)
    {
        (left ? RivalAttackingLeftNotification : RivalAttackingRightNotification).Show(rank, cyclistName, text, hideJersey, jersey, onClick, Globals.INGAME_NOTIFICATION_BUBBLE_AUTO_HIDE_TIME);
    }

    public bool IsAlreadyShowingRivalAttackingNotification(bool left)
    {
        // Reads the bubble object's active state, which turns false either through Hide or when
        // its auto-hide timer runs out.
        return (left ? RivalAttackingLeftNotification : RivalAttackingRightNotification).IsShown();
    }

    public void ShowGateNotification(string distance, string text, Action onClick)
    {
        // Passing hideJersey true with UNKNOWN_JERSEY keeps the jersey image off. The distance
        // takes the value label and the name label is cleared.
        GateNotification.Show(distance, string.Empty, text, true, JerseyType.UNKNOWN_JERSEY, onClick, Globals.INGAME_NOTIFICATION_BUBBLE_AUTO_HIDE_TIME);
    }
}
