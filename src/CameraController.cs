using UnityEngine;

/// <summary>
/// On the scene's "PlayerCamera". MenuManager only enables it when a level is finished.
/// </summary>
public class CameraController : MonoBehaviour {
}
