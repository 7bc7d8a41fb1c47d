/// <summary>
/// Base that holds a logger name, which subclasses set through SetLoggerName.
/// </summary>
public abstract class LoggerSingleton<T>
{
    private string _loggerName;

    protected void SetLoggerName(string name)
    {
        _loggerName = name;
    }
}
