/*
 * Holds a navmesh area index that the builder copies onto this collider's build source.
 */
using UnityEngine;
using UnityEngine.AI;


public class BuildSourceTag : MonoBehaviour
{
    [HideInInspector]
    public int AreaID
    {
        get { return _area; }
    }

    private int _area;
}
