using UnityEngine;

/// <summary>
/// An opponent bot's definition, listed by a track among its opponents.
/// </summary>
public class AIDef : ScriptableObject
{
}
