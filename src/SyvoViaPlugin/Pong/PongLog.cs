using UnityEngine;

/// <summary>
/// Easy-toggle debug log.
/// Set <see cref="on"/> to false to disable.
/// </summary>
internal static class PongLog
{
    /// <summary>
    /// Starts enabled and is flipped by the debug key in Update. Turning it off silences warnings
    /// too.
    /// </summary>
    public static bool on = true;

    public static void Info(string m) { if (on) Debug.Log($"[PONG-DIRECT] {m}"); }
    public static void Warn(string m) { if (on) Debug.LogWarning($"[PONG-DIRECT] {m}"); }
}
