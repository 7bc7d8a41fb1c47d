/*
 * Keeps each track's best rewarded stage count under its own storage key. Special has no key, so
 * passing it makes the dictionary lookup throw KeyNotFoundException.
 */
using System.Collections.Generic;
public static class EndlessMissionProgress
{
    static Dictionary<EndLessMissionType, string> FILENAMES = new Dictionary<EndLessMissionType, string>
    {
        {EndLessMissionType.Ground,     "ENDLESS_PROGRESS_GROUND"},
        {EndLessMissionType.Sniper,     "ENDLESS_PROGRESS_SNIPER"},
        {EndLessMissionType.Combined,   "ENDLESS_PROGRESS_COMBINED"}
    };

    public static int GetSavedProgress(EndLessMissionType missionType)
    {
        return  StorageHelper.ReadInt(FILENAMES[missionType]);
    }

    public static void SetSavedProgress(EndLessMissionType missionType, int progress)
    {
        StorageManagerCached.Write(FILENAMES[missionType], progress);
    }

}
