/*
 * Declares ChallengeManager, an empty class with no members or behavior.
 */
using Belvinia;
using Belvinia.Entities;
using Belvinia.Services;
using UnityEngine;
using FenvaLin.FileManagement;

public class ChallengeManager
{


}
