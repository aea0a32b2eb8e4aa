// Stand-in for the game's doors and leaderboard, with the members that the plug-in reads and
// writes. Each Open only starts what the game's Open starts: the motion itself would follow over
// later frames, which the stand-in does not have.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Door : MonoBehaviour
{
    public bool open;
    public float speed;
    public bool inPos = true;
    public Vector3 targetPos;
    public bool isFullyOpened;
    public UnityEvent onFullyOpened = new UnityEvent();

    public void Open(bool byEnemy = false, bool force = false)
    {
        open = true;
        inPos = false;
    }
}

public class BigDoorController
{
    public UnityEvent onFullyOpened = new UnityEvent();
    public bool isFullyOpened;
}

public class BigDoor : MonoBehaviour
{
    public bool open;
    public Quaternion targetOpenRotation;
    public BigDoorController controller;

    public void Open()
    {
        open = true;
    }
}

public class FinalDoor : MonoBehaviour
{
    public Door[] doors = new Door[0];

    /// <summary>
    /// Leaves the doors shut: the game opens them later through OpenDoors.
    /// </summary>
    public void Open()
    {
    }

    public void OpenDoors()
    {
        foreach (Door door in doors) door.Open();
    }
}

public class BeforeEndInput
{
}

public class Leaderboard
{
    public List<float> scores = new List<float>();

    public void Add(float score, BeforeEndInput input)
    {
        scores.Add(score);
    }
}
