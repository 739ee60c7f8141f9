namespace RadioHubCommon
{
    /// <summary>
    /// The Radio Hub Server that the tray program hosts.
    /// </summary>
    public class RadioHubService : IRadioHubService
    {
        public string GetStatus()
        {
            return "Radio Hub Server " + typeof(RadioHubService).Assembly.GetName().Version;
        }
    }
}
