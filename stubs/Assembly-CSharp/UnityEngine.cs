// Stand-in for the few Unity types that the game's doors use. There are no frames here: nothing
// moves unless code sets it.
using System;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z);

    public record struct Quaternion(float x, float y, float z, float w);

    public class Transform
    {
        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; }
    }

    public class MonoBehaviour
    {
        public Transform transform { get; } = new Transform();
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}
