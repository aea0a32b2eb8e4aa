/*
 * Tests the InstantDoors plug-in against the game's door types. One shared plug-in instance
 * installs its Harmony patches, and the tests then check the patch registry, the console text
 * Awake wrote, and how patched doors behave. Call reaches private plug-in methods by reflection on
 * that instance, and Capture collects console output. Every test relies on the patches installed
 * once in the static constructor, so tests only add listeners or build fresh objects and never
 * unpatch.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using InstantDoors;
using UnityEngine;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// The only plug-in instance; Call always invokes on it.
    /// </summary>
    private static readonly InstantDoorsPlugin Plugin;
    /// <summary>
    /// Console text from Awake, kept so the loading test can check it later.
    /// </summary>
    private static readonly string AwakeLog;

    /// <summary>
    /// Does the host's part once for the run, as Harmony's patches are process-wide: with the
    /// game's assembly loaded, the plug-in is created and its private Awake called.
    /// </summary>
    static PluginTests()
    {
        // Loaded before Awake runs, since the patches target types in this assembly.
        Assembly.Load("Assembly-CSharp");
        Plugin = new InstantDoorsPlugin();
        AwakeLog = Capture(() => Call("Awake"));
    }

    /// <summary>
    /// Only non-public instance methods are searched; an unknown name leaves GetMethod returning
    /// null, and the Invoke then throws. Results come back boxed, so PatchOpen's count compares as
    /// an object.
    /// </summary>
    private static object Call(string name, params object[] args) =>
        typeof(InstantDoorsPlugin).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, args);

    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        // The finally restores the console writer even if the action throws, so later output is
        // not swallowed.
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void LoadingPatchesTheThreeOpensAndLogsThem()
    {
        Assert.Equal("NormalDoorPostfix", Harmony.GetPatchInfo(typeof(Door).GetMethod("Open")).Postfixes.Single().PatchMethod.Name);
        Patches bigDoor = Harmony.GetPatchInfo(typeof(BigDoor).GetMethod("Open"));
        Assert.Equal("BigDoorPrefix", bigDoor.Prefixes.Single().PatchMethod.Name);
        Assert.Equal("BigDoorPostfix", bigDoor.Postfixes.Single().PatchMethod.Name);
        Assert.Equal("FinalDoorPostfix", Harmony.GetPatchInfo(typeof(FinalDoor).GetMethod("Open")).Postfixes.Single().PatchMethod.Name);
        Assert.Contains("Patched Door.Open", AwakeLog);
        Assert.Contains("Patched BigDoor.Open", AwakeLog);
        Assert.Contains("Patched FinalDoor.Open", AwakeLog);
        Assert.Contains("Installed 3 door patch(es)", AwakeLog);
    }

    [Fact]
    public void AMissingTypeOrOpenIsWarnedOfAndNotCounted()
    {
        var harmony = new Harmony("tests");
        // Starts at 1, so reading 0 shows that PatchOpen ran and returned its count.
        object installed = 1;
        string log = Capture(() => installed = Call("PatchOpen", harmony, "NoSuchDoor", 0, null, "FinalDoorPostfix"));
        Assert.Equal(0, installed);
        Assert.Contains("[Warning:", log);
        Assert.Contains("NoSuchDoor", log);

        // Door exists this time, but its Open takes two bools, so the 0 passed in finds no match
        // and the warning names Door.Open with 0.
        log = Capture(() => installed = Call("PatchOpen", harmony, "Door", 0, null, "NormalDoorPostfix"));
        Assert.Equal(0, installed);
        Assert.Contains("[Warning:", log);
        Assert.Contains("Door.Open with 0", log);
    }

    [Fact]
    public void AStandardDoorOfSpeedFiveSnapsOpenAndOthersKeepTheirMotion()
    {
        var door = new Door { speed = 5f, targetPos = new Vector3(1, 2, 3) };
        int fired = 0;
        door.onFullyOpened.AddListener(() => fired++);
        door.Open(false, false);
        Assert.Equal(new Vector3(1, 2, 3), door.transform.localPosition);
        Assert.Equal(1000f, door.speed);
        Assert.True(door.inPos);
        Assert.True(door.isFullyOpened);
        Assert.Equal(1, fired);

        // At speed 2 the postfix leaves the door untouched, so it stays at its default position.
        var slow = new Door { speed = 2f, targetPos = new Vector3(1, 2, 3) };
        slow.Open(false, false);
        Assert.Equal(2f, slow.speed);
        Assert.False(slow.inPos);
        Assert.False(slow.isFullyOpened);
        Assert.Equal(default, slow.transform.localPosition);
    }

    [Fact]
    public void ABigDoorSnapsOpenOnceAndWithoutAControllerStillSnaps()
    {
        var rotation = new Quaternion(0, 0.7f, 0, 0.7f);
        var door = new BigDoor { targetOpenRotation = rotation, controller = new BigDoorController() };
        int fired = 0;
        door.controller.onFullyOpened.AddListener(() => fired++);
        door.Open();
        Assert.Equal(rotation, door.transform.localRotation);
        Assert.True(door.controller.isFullyOpened);
        // Resetting the rotation shows that a second Open neither rotates the door again nor fires
        // the listener a second time.
        door.transform.localRotation = default;
        door.Open();
        Assert.Equal(1, fired);
        Assert.Equal(default, door.transform.localRotation);

        // No controller is set, so the snap must not depend on one.
        var alone = new BigDoor { targetOpenRotation = rotation };
        alone.Open();
        Assert.Equal(rotation, alone.transform.localRotation);
    }

    [Fact]
    public void AFinalDoorOpensItsDoorsAtOnce()
    {
        var finalDoor = new FinalDoor { doors = new[] { new Door(), new Door() } };
        finalDoor.Open();
        Assert.All(finalDoor.doors, door => Assert.True(door.open));
    }

    [Fact]
    public void AScoreSentToTheLeaderboardIsNotSubmitted()
    {
        var leaderboard = new Leaderboard();
        leaderboard.Add(12.5f, new BeforeEndInput());
        // The Add call still completes, but the patched path leaves the scores list empty.
        Assert.Empty(leaderboard.scores);
    }
}
