/*
 * Stops every Leaderboard.Add call with a float and BeforeEndInput from running.
 */
using HarmonyLib;

namespace InstantDoors;

[HarmonyPatch(typeof(Leaderboard))]
internal static class LeaderboardPatches
{
    [HarmonyPatch(nameof(Leaderboard.Add), typeof(float), typeof(BeforeEndInput))]
    [HarmonyPrefix]
    public static bool BlockSubmission() => false;
}
