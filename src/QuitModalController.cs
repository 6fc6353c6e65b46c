/*
 * Quit prompt modal; all of its behaviour comes from AbstractModalController.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitModalController : AbstractModalController {
    
}
