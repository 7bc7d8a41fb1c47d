/*
 * Logger singleton for HUD code, registered under the name "HUD".
 */
using UnityEngine;

public class HUD_Logger : LoggerSingleton<HUD_Logger> {
    public HUD_Logger() {
        SetLoggerName("HUD");
    }
}
