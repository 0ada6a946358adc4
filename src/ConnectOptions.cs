/// <summary>
/// Holds the MQTT CONNECT username and a fixed 15-second keep-alive interval.
/// </summary>
public class ConnectOptions
{
    public ConnectOptions(string username)
    {
        UserName = username;
    }

    public string UserName { get; set; }

    public int GetKeepAliveIntervalSeconds()
    {
        return 15;
    }
}
