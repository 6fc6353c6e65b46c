/*
 * Unity component whose Start and Update methods are empty.
 */
using UnityEngine;

public class TutorialTrainScreenController : MonoBehaviour{
    void Start(){
        
        }
    void Update(){
        
        }
}
