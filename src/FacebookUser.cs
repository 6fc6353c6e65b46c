/*
 * Holds a user's name and ID; Photo is left unset.
 */
using UnityEngine;


public class FacebookUser
{
    public string ID;
    public string Name;
    public Texture Photo;

    public FacebookUser(string _name, string _id)
    {
        Name = _name;
        ID = _id;
    }
}
