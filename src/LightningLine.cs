/*
 * Draws a line renderer as jagged lightning between its first and last points, re-randomising the
 * interior points speed times per second.
 */
using UnityEngine;

public class LightningLine : MonoBehaviour {
    [SerializeField]
    LineRenderer line;
    [SerializeField]
    float speed = 10;
    [SerializeField]
    RangeFloat cornerOffsetHor;
    [SerializeField]
    RangeFloat cornerOffsetVer;

    float timer;

    void Start() {
        if(line == null)
        line = GetComponent<LineRenderer>();
    }

    void Update() {
        timer += Time.deltaTime * speed;
        if (timer >= 1) {
            timer = 0;
            Randomize();
        }
    }

    /// <summary>
    /// Lines with only two points have no interior points to move.
    /// </summary>
    void Randomize() {
        if (line.positionCount == 2) return;

        Vector3 start = line.GetPosition(0);
        Vector3 dir = (line.GetPosition(line.positionCount - 1) - start).normalized;
        Vector3 right = GameUtil.RightVector(dir);
        Vector3 up = GameUtil.UpVector(dir);

        // Spacing uses the distance from this transform to the end: 4 units over 5 points gives 1
        // unit between points, each then offset randomly along the perpendicular up and right
        // axes.
        float offset = (line.GetPosition(line.positionCount - 1) - transform.position).magnitude / (line.positionCount - 1);

        for (int i = 1; i < line.positionCount - 1; i++) {
            Vector3 pos = start + (dir * i * offset);
            float hor = cornerOffsetHor.Random;
            float ver = cornerOffsetVer.Random;
            pos += (up * ver) + (right * hor);
            line.SetPosition(i, pos);
        }
    }

    /// <summary>
    /// Sets only the endpoints; interior points follow on the next Randomize.
    /// </summary>
    public void SetTarget(Vector3 target) {
        line.SetPosition(0, transform.position);
        line.SetPosition(line.positionCount - 1, target);
    }
}
