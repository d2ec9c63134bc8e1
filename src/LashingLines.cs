/*
 * Animates each LineRenderer as a wobbling arch between its fixed end points. Start copies the
 * authored positions into three per-line lists, RandomizePositions computes an arch above the
 * straight line between the ends and picks a random target near each arch point, and Update eases
 * interior points from the previous targets to the new ones, drawing fresh targets each time the
 * timer passes 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class LashingLines : MonoBehaviour
{
    public LineRenderer[] lines;
    /// <summary>
    /// Per line: Start holds where the current blend begins, First the arch shape and Targets where
    /// the blend ends, all indexed like the renderer's positions.
    /// </summary>
    public List<Vector3>[] linePointsStart;
    public List<Vector3>[] linePointsFirst;
    public List<Vector3>[] linePointsTargets;
    public float speed = 2;
    public float randomizedNoise = 0.3f;
    public float height = 5f;

    private float timer;
    
    void Start()
    {

        linePointsStart = new List<Vector3>[lines.Length];
        linePointsFirst = new List<Vector3>[lines.Length];
        linePointsTargets = new List<Vector3>[lines.Length];

        for (int i = 0; i < lines.Length; i++) {
            linePointsStart[i] = new List<Vector3>();
            linePointsTargets[i] = new List<Vector3>();
            linePointsFirst[i] = new List<Vector3>();
            for (int j = 0; j < lines[i].positionCount; j++) {
                linePointsStart[i].Add(lines[i].GetPosition(j));
                linePointsTargets[i].Add(lines[i].GetPosition(j));
                linePointsFirst[i].Add(lines[i].GetPosition(j));
            }
        }

        // Interior point j sits at fraction j/(count-1) along the end-to-end line and is raised by
        // height times the curve at that fraction: with 5 points, j = 2 lies at the midpoint, 0.5.
        for (int i = 0; i < lines.Length; i++) {
            var hardPointA = lines[i].GetPosition(0);
            var hardPointB = lines[i].GetPosition(lines[i].positionCount - 1);
            for (int j = 0; j < lines[i].positionCount; j++) {
                if (j == 0 || j == lines[i].positionCount - 1) continue;
                float val = ((float)j / (float)(lines[i].positionCount - 1));
                float curveVal = Game.Defines.animationCurves.curveSinStrong.Evaluate(val);
                var pos = hardPointA + (hardPointB - hardPointA) * val;
                pos += Vector3.up * height * curveVal; 
                linePointsFirst[i][j] = pos;
            }
        }

        RandomizePositions();
    }

    void RandomizePositions() {
        for (int i = 0; i < lines.Length; i++) {
            // Reads the ends from the renderer each time, so the arch follows end points moved
            // elsewhere.
            var hardPointA = lines[i].GetPosition(0);
            var hardPointB = lines[i].GetPosition(lines[i].positionCount - 1);
            for (int j = 0; j < lines[i].positionCount; j++) {
                if (j == 0 || j == lines[i].positionCount - 1) continue;
                float val = ((float) j / (float) (lines[i].positionCount - 1));
                float curveVal = Game.Defines.animationCurves.curveSinStrong.Evaluate(val);
                var pos = hardPointA + (hardPointB - hardPointA) * val;
                pos += Vector3.up * height * curveVal;
                linePointsFirst[i][j] = pos;
            }
        }

        for (int i = 0; i < lines.Length; i++)
            for (int j = 0; j < lines[i].positionCount; j++) {
                // The old target becomes the new start, so each blend continues from where the
                // last one ended with no jump; on the first call that is the authored position.
                linePointsStart[i][j] = linePointsTargets[i][j];
                linePointsTargets[i][j] = GameUtil.RandomPositionInRange(linePointsFirst[i][j], randomizedNoise,
                    randomizedNoise, randomizedNoise);
            }
    }

    void Update()
    {
        // With speed 2 the timer passes 1 after about half a second, so targets are redrawn about
        // twice a second.
        timer += Time.deltaTime * speed;
        if (timer > 1) {
            timer = 0;
            RandomizePositions();
        }

        var curveVal = Game.Defines.animationCurves.easeInEaseOut.Evaluate(timer);
        for (int i = 0; i < lines.Length; i++) {
            for (int j = 0; j < lines[i].positionCount; j++) {
                // End points are never written, so each line stays attached at both ends.
                if (j == 0 || j == lines[i].positionCount - 1) continue;
                var val = Vector3.Lerp(linePointsStart[i][j], linePointsTargets[i][j], curveVal);
                lines[i].SetPosition(j, val);
            }
        }
    }
}
