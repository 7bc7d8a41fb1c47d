/// <summary>
/// Logger singleton that passes the name "Input" to SetLoggerName when constructed.
/// </summary>
public class InputLogger : LoggerSingleton<InputLogger>
{
    public InputLogger()
    {
        SetLoggerName("Input");
    }
}
