/*
 * Logs "Disabled" each time this component or its object is disabled.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour
{
    private void OnDisable()
    {
        Debug.Log("Disabled");
    }
}
