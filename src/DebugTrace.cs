/*
 * Forwards a message to Unity's Debug.LogWarning.
 */
using UnityEngine;

public static class DebugTrace
{
    public static void PrintWarrning(string message)
    {
        Debug.LogWarning(message);
    }
}
