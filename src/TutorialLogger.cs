/// <summary>
/// Logger singleton whose constructor sets its name to "Tutorial".
/// </summary>
public class TutorialLogger : LoggerSingleton<TutorialLogger>
{	
	public TutorialLogger()
	{
        SetLoggerName("Tutorial");
	}
}
