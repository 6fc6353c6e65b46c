/// <summary>
/// Init runs only once, guarded by the initialized flag; it reads the player's push-notification
/// setting but does nothing with it. The pause handler and the re-registration method have empty
/// bodies.
/// </summary>
public class UpsightPluginManager : Singleton<UpsightPluginManager>
{
    private bool initialized;

    public UpsightPluginManager()
    {
    }

    public void Init()
    {
        if (!this.initialized)
        {
            if (Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn)
            {
            }
            this.initialized = true;
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
    }

    public void RegisterAgainIfNeededForPushNotifications()
    {
    }
}
