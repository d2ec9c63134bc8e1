/*
 * Defines a music track as an optional intro clip, layer clips fetched by index, and timed
 * checkpoints with fade windows around them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Music Info", menuName = "Wizordum/Music Info", order = 1)]
public class MusicInfo : ScriptableObject {
	[System.Serializable] public struct Checkpoint
	{
		public float time;
		/// <summary>
		/// Fade-out starts before the checkpoint and fade-in ends after it; for example, time 30
		/// with offsets 2 and 1 gives 28 and 31.
		/// </summary>
		public float FadeOutTime { get { return time - fadeOutOffset; } }
		public float FadeInTime { get { return time + fadeInOffset; } }
		public float fadeOutOffset;
		public float fadeInOffset;
	}

	public int id;
	public string displayName;
	public AudioClip clipIntro;

	[SerializeField] AudioClip[] layers;
	public Checkpoint[] checkpoints;

	public bool HasIntro { get { return (clipIntro != null); } }
	public bool HasCheckpoints { get { return checkpoints.Length > 0; } }

	public AudioClip Layer(int idx) {
		// An index at or past the layer count gives null.
		if ( idx >= layers.Length) return null;

		return layers[idx];
	}
}
