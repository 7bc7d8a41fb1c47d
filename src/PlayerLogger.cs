/// <summary>
/// Logger singleton that registers itself under the name "App.Player" when constructed.
/// </summary>
public class PlayerLogger : LoggerSingleton<PlayerLogger> 
{
    public PlayerLogger()
    {
		SetLoggerName("App.Player");
    }
}
