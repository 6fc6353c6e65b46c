/*
 * Plain data pairing a nationality id with its NationalityLocFileId string.
 */
using UnityEngine;

public class NationalityStaticData 
{
	public int NationalityId;
	public string NationalityLocFileId;
}
