// Stand-in for the Wwise sound engine's Unity integration (AK.Wwise): game parameters keep their
// values, and a posted event is logged with its name. Plain: no sound is made.
using System.Collections.Generic;
using UnityEngine;

namespace AK.Wwise
{
    public class RTPC
    {
        readonly Dictionary<GameObject, float> values = new Dictionary<GameObject, float>();
        float globalValue;

        public string Name = "";

        public void SetValue(GameObject gameObject, float value) => values[gameObject] = value;
        public float GetValue(GameObject gameObject) => values.TryGetValue(gameObject, out var value) ? value : globalValue;
        public void SetGlobalValue(float value) => globalValue = value;
        public float GetGlobalValue() => globalValue;
    }

    public class Event
    {
        public string Name = "";

        public uint Post(GameObject gameObject)
        {
            Debug.Log($"[sound] {Name} on {gameObject.name}");
            return 1;
        }
    }
}
