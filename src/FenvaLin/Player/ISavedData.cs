namespace FenvaLin.Player
{
    /// <summary>
    /// Progress data saved on the device and on the server under a tag, with the time it was saved.
    /// </summary>
    public interface ISavedData
    {
        string Tag { get; set; }

        string Timestamp { get; set; }

        string SaveToJSON();

        void LoadFromJSON(string json);
    }
}
