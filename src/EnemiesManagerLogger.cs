/// <summary>
/// Logger singleton registered under the name App.EnemiesManager.
/// </summary>
public class EnemiesManagerLogger : LoggerSingleton<EnemiesManagerLogger>
{
	public EnemiesManagerLogger()
	{
		
		SetLoggerName("App.EnemiesManager");
		
	}
}
