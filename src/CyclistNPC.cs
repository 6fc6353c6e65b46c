/*
 * Concrete cyclist that keeps IsPlayerCyclist false and uses the base behaviour unchanged.
 */
using UnityEngine;

public class CyclistNPC : Cyclist
{

}
