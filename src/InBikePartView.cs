/*
 * Switches a part marker between two child objects: Active shows activeObject and hides
 * deactiveObject, and Deactive does the opposite.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class InBikePartView : MonoBehaviour
{
    public Button button;

    public int id;

    public GameObject activeObject;
    public GameObject deactiveObject;

    internal void Active()
    {
        activeObject.SetActive(true);
        deactiveObject.SetActive(false);
    }

    internal void Deactive()
    {
        deactiveObject.SetActive(true);
        activeObject.SetActive(false);
    }
}
