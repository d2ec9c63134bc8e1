/*
 * Buff asset exposing read-only speed, damage, tint and particle settings. UsingColor is true
 * whenever the mesh color differs from its white default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BuffData", menuName = "Wizordum/Buff Data", order = 1)]
public class BuffData : ScriptableObject
{
    public float Speed => speedFactor;
    public int Damage => damageFactor;
    public bool UsingColor => meshColor != Color.white;
    public Color MeshColor => meshColor;
    public GameObject ParticlesPrefab => particlesPrefab;

    [SerializeField] private float speedFactor;
    [SerializeField] private int damageFactor;
    [SerializeField] private Color meshColor = Color.white;
    [SerializeField] public GameObject particlesPrefab;
}
