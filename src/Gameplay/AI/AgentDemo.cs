/*
 * Moves this object's NavMeshAgent toward a target, setting the destination again every frame.
 */
using UnityEngine;
using UnityEngine.AI;

public class AgentDemo : MonoBehaviour
{
    [SerializeField] private Transform _target;

    private NavMeshAgent _agent;

    private void Start() 
    {
        _agent = GetComponent<NavMeshAgent>();
    }

    private void Update()
    {
        _agent.SetDestination(_target.position);
    }
}
