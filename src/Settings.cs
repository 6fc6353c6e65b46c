/*
 * Static settings holder exposing a shared maximum topology height value.
 */
using UnityEngine;
using System.Xml.Serialization;

public static class Settings
{
	public static float MAX_TOPOLOGY_HEIGHT = 300f;

    public static void LoadSettingsData(string json)
    {
    }
}
