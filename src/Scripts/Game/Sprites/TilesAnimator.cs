/*
 * Animates wall-face tiles by stepping each face through a frame range at a fixed interval. A
 * static instance set in Awake collects faces through AddFaceAnimation, and OnChunksInitialized
 * must run afterward to group them by chunk, because Update animates only grouped faces in active
 * chunks. Tile UVs are cached by absolute frame number: the first face to show a frame gets its UV
 * from GameWall.SetTile, and later faces reuse it through SetTileFromUv.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilesAnimator : MonoBehaviour {
	private static TilesAnimator instance;

	public float animationInterval = .2f;
	public float timer;

	private class FaceData {
		public int faceId;
		public int startFrame;
		public int endFrame;
		/// <summary>
		/// An offset from startFrame, from 0 to endFrame - startFrame.
		/// </summary>
		public int frame; // current frame
		public GameWall gameWall;
		public bool active;
	}

	private List<FaceData> list = new List<FaceData>();
	/// <summary>
	/// Keyed by startFrame + frame alone and shared by all walls and faces, so equal frame numbers
	/// reuse one UV.
	/// </summary>
	private Dictionary<int, Vector2> cachedUvs = new Dictionary<int, Vector2>();

	void Awake() {
		instance = this;
	}
	void OnDestroy() {
		instance = null;
	}

	private class ChunkContainer {
		public Chunk chunk;
		public List<FaceData> faces = new List<FaceData>();
	}

	private List<ChunkContainer> chunks = new List<ChunkContainer>();

	void Update() {
		timer += Time.deltaTime;
		if(timer > animationInterval) {
			// The timer is reset to zero instead of subtracting the interval, so leftover time is
			// dropped.
			timer = 0;
			for(int c = 0; c < chunks.Count; c++) {
				ChunkContainer chunk = chunks[c];
				if(chunk.chunk.IsActive()) {
					for(int i = 0; i < chunk.faces.Count; i++) {
						FaceData data = chunk.faces[i];
						data.frame++;
						// With startFrame 4 and endFrame 7 the offset runs 0, 1, 2, 3, then wraps
						// to 0, showing tiles 4 to 7.
						if(data.frame > data.endFrame - data.startFrame) {
							data.frame = 0;
						}
						if(chunks[c].faces[i].gameWall == null) {
							// Faces whose wall is gone are removed; decrementing i keeps the next
							// face from being skipped.
							chunks[c].faces.RemoveAt(i);
							i--;
							continue;
						}
						Vector2 id = Vector2.one;
						if(!cachedUvs.TryGetValue(data.startFrame + data.frame, out id)) {
							id = data.gameWall.SetTile(data.startFrame + data.frame, data.faceId);
							cachedUvs.Add(data.startFrame + data.frame, id);
						}
						else {
							data.gameWall.SetTileFromUv(id, data.faceId);
						}
					}
				}
			}
		}
	}

	public static void OnChunksInitialized() {
		for(int i = 0; i < instance.list.Count; i++) {
			FaceData data = instance.list[i];
			// Faces without a wall or chunk are never grouped, so they never animate.
			if(data.gameWall == null || data.gameWall.Chunk == null) continue;
			// Finds the container for this wall's chunk or creates one, so each chunk appears
			// once.
			ChunkContainer chunk = instance.chunks.Find(x => x.chunk == data.gameWall.Chunk);
			if(chunk == null) {
				chunk = new ChunkContainer();
				chunk.chunk = data.gameWall.Chunk;
				instance.chunks.Add(chunk);
			}
			chunk.faces.Add(data);
		}
	}
	public static void AddFaceAnimation(GameWall wall, int faceId, int startFrame, int endFrame, bool randomFrame = false) {
		FaceData data = new FaceData();
		data.gameWall = wall;
		data.faceId = faceId;
		data.startFrame = startFrame;
		data.endFrame = endFrame;
		data.active = true;
		if(randomFrame) {
			// The integer Random.Range excludes its maximum, so frames 4 to 7 start at an offset
			// from 0 to 3.
			data.frame = Random.Range(0, endFrame - startFrame + 1);
		}
		instance.list.Add(data);
	}
}
