using UnityEngine;

/// <summary>
/// One rating star: fill shows it full, unfill shows it empty.
/// </summary>
public class StarView : MonoBehaviour
{
    public GameObject filledStar;

    public void fill()
    {
        filledStar.SetActive(true);
    }

    public void unfill()
    {
        filledStar.SetActive(false);
    }
}
