/*
 * Builds a text block with the version name, build type and locale, preceded by two blank lines.
 * With devInfo set, it also adds the engine version and files path.
 */
using UnityEngine;

public static class BuildInfoText
{
    public static string Get(bool devInfo)
    {
        string text = "\n\nBuild: " + AJavaTools.GameInfo.GetVersionName() + " (" + AJavaTools.Properties.GetBuildType() + ", " + AJavaTools.Properties.GetBuildLocale() + ")";
        if (devInfo)
        {
            text += "\nEngine: " + Application.unityVersion + "\nFiles: " + AJavaTools.GameInfo.GetFilesPath();
        }
        return text;
    }
}
