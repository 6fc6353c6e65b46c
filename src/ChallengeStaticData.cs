/*
 * Declares the ChallengeStaticData type with no members of its own.
 */
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using Belvinia.Entities.Inventory;

public class ChallengeStaticData
{

}
