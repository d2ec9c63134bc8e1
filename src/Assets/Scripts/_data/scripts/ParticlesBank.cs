/*
 * Groups named particle definitions for wood, blood, stone, stained glass, glass and ice, so other
 * code picks one by field.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Particles Bank", menuName = "Wizordum/Particles Bank", order = 10)]
public class ParticlesBank : ScriptableObject {
    public ParticleInfo woodenDebris;
    public ParticleInfo bloodPart;
    public ParticleInfo bloodPartHigh;
    public ParticleInfo stoneDebris;
    public ParticleInfo coloredStainedGlass;
    public ParticleInfo glass;
    public ParticleInfo iceGib;
 }
