using UnityEngine;

// Marks the object whose audio volume a GameState controls (GameState.volumeControlAmbient)
public class VolumeControl : MonoBehaviour
{
}
