/*
 * Modal controller that holds a cyclist card view for the buy-cash modal.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BuyCashModalController : AbstractModalController {
    public CyclistCardView toBuy;
    internal void setData()
    {
        
    }
}
