/*
 * Jersey definition with a lazily localized name and a mapping from a player name to a jersey id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JerseyStaticData
{
	#region Properties
	public int				JerseyDataId;

	public List<Color>		JerseyColors	= new List<Color>();

	public int				JerseyPatternId	;

	private string			_name			;
    private string          _nameLocalized  ;

	public int				Cost            ;

	public LeagueCategory	League			;

	/// <summary>
	/// Only names containing JERSEY_NOTEAM go through the localization manager, and the result is
	/// cached until the setter clears it.
	/// </summary>
	public string			Name
	{
		get
		{
			if(_nameLocalized != null) return _nameLocalized;
			
			_nameLocalized = _name.Contains("JERSEY_NOTEAM") ? Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(_name) : _name;
			return _nameLocalized;
		}
		set
		{
			_name = value;
			_nameLocalized = null;	//Reset
		}
	}
	#endregion

	public static int GetJerseyIdForMultiplayerPlayerWithName( string name)
	{
		if (name != null && name.Length > 0)
		{
			// The double modulo keeps results in 1..28 even when the character is below 64: '0'
			// (48) gives -16, then 12, then 13.
			return (((int)name[0] - 64) % 28 + 28) % 28 + 1;
		}
		else
		{
			return Globals.PLAYER_DEFAULT_JERSEY_ID;
		}
	}
}
