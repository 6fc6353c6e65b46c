/*
 * Looks up modal controllers by name through two parallel lists, so a name's index in modalNames
 * selects the controller at that index in modals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalManager : MonoBehaviour
{
    private static ModalManager _Instance = null;
    public static ModalManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                // Finds the scene's ModalManager on first access and caches it for later calls.
                _Instance = FindObjectOfType<ModalManager>();
            }
            return _Instance;
        }
    }

    public List<string> modalNames = new List<string>();
    public List<AbstractModalController> modals = new List<AbstractModalController>();

    public T GetModal<T>(string name)
    {
        var index = modalNames.IndexOf(name);
        if (index >= 0 && index < modals.Count)
        {
            // Throws if the stored controller is not a T.
            return (T)(object)modals[index];
        }
        else
        {
            return default(T);
        }
    }
}
