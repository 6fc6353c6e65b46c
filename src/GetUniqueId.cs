using System;
using UnityEngine;

/// <summary>
/// The device's unique id (it names the player's device account). Made once, as a new GUID, and
/// kept in this machine's PlayerPrefs.
/// </summary>
public static class GetUniqueId
{
    private const string DEVICE_ID_KEY = "DEVICE_UNIQUE_ID";

    public static string GetDeviceUniqueId()
    {
        string id = PlayerPrefs.GetString(DEVICE_ID_KEY, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(DEVICE_ID_KEY, id);
            PlayerPrefs.Save();
        }
        return id;
    }
}
