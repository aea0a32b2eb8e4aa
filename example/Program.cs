// Does the host's part that BepInEx and Unity play in the game, with the stand-in game assembly:
// loads the plug-in, then opens each kind of door and sends one score, as the game does.
using System;
using System.Reflection;
using InstantDoors;
using UnityEngine;

Assembly.Load("Assembly-CSharp");
var plugin = new InstantDoorsPlugin();
typeof(InstantDoorsPlugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

var fast = new Door { speed = 5f, targetPos = new Vector3(0, 4, 0) };
fast.Open(false, false);
Console.WriteLine("Door of speed 5: at " + fast.transform.localPosition + ", inPos " + fast.inPos + ", isFullyOpened " + fast.isFullyOpened);

var slow = new Door { speed = 2f, targetPos = new Vector3(0, 4, 0) };
slow.Open(false, false);
Console.WriteLine("Door of speed 2: at " + slow.transform.localPosition + ", inPos " + slow.inPos + ", isFullyOpened " + slow.isFullyOpened);

var bigDoor = new BigDoor { targetOpenRotation = new Quaternion(0, 0.7071f, 0, 0.7071f), controller = new BigDoorController() };
bigDoor.Open();
Console.WriteLine("BigDoor: rotation " + bigDoor.transform.localRotation + ", controller isFullyOpened " + bigDoor.controller.isFullyOpened);

var finalDoor = new FinalDoor { doors = new[] { new Door(), new Door() } };
finalDoor.Open();
Console.WriteLine("FinalDoor: doors opened " + Array.TrueForAll(finalDoor.doors, door => door.open));

var leaderboard = new Leaderboard();
leaderboard.Add(123.4f, new BeforeEndInput());
Console.WriteLine("Leaderboard: score recorded " + (leaderboard.scores.Count > 0));
