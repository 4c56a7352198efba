// Stand-in for the PlayMaker plug-in's state machine component: it records the events sent to it and
// runs no graph (what a scene's graph does is the scene's, done by the host).
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    /// <summary>Every event sent, in order.</summary>
    public readonly List<string> SentEvents = new List<string>();
    public void SendEvent(string eventName) => SentEvents.Add(eventName);
}
