using UnityEngine;

/// <summary>
/// Manage Apple game services and achievements
/// </summary>
public abstract class GameServicesIos : GameServices {
}
