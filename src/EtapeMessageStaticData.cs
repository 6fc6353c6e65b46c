/*
 * Ties a localization tag to a stage tile position by name.
 */
using UnityEngine;

public class EtapeMessageStaticData
{

	public string				Name;

	public string				LocalizationTag;

	public int					TilePosition;
}
