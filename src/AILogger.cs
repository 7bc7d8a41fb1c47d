/// <summary>
/// Singleton logger for AI code, registered under the name "AI".
/// </summary>
public class AILogger : LoggerSingleton<AILogger> {
    public AILogger() {
        SetLoggerName("AI");
    }
}
