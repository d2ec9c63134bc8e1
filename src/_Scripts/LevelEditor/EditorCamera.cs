/*
 * Moves, zooms and rotates the editor's orthographic camera from keyboard and mouse input on each
 * frame that the editor UI is shown. Movement follows rotationNode's axes, so the keys stay
 * relative to the view after a turn. Zoom picks a size from zoomLevels and raises the pan speed
 * with it. Rotation eases the node's yaw by 45-degree steps.
 */
using UnityEngine;

public class EditorCamera : MonoBehaviour
{
    
    public static EditorCamera instance;
    [SerializeField] float defaultScrollSpeed = 15;
    [SerializeField] float zoomScrollSpeedFactor = 2;
    [SerializeField] float[] zoomLevels = new float[] { 4, 5f, 6, 7 };
    [SerializeField] int defaultZoomLevel = 1;
    [Tooltip("Around which node will the rotation happen? (Current one will be used if none specified)")]
    [SerializeField] Transform rotationNode; //if this is empty we will rotate around current node

    public Camera targetCamera;
    float scrollSpeed = 15;
    int zoomLevel = -1;

    float startAngle;
    float targetAngle;
    bool rotating;
    float rotateTime;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        defaultZoomLevel = Mathf.Clamp(defaultZoomLevel, 0, zoomLevels.Length - 1);
        SetZoomLevel(defaultZoomLevel);

        if (rotationNode == null)
            rotationNode = this.transform;
    }

    void Update()
    {
        if (!EditorUI.Shown) return;

        ProcessRotation();
        ProcessMovement();
        ProcessZoom();
    }

    void ProcessZoom()
    {
        if (LevelEditor.AnyWindowOpened()) return;
        if (Input.GetKey(KeyCode.LeftControl)) return;

        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()) return;

        // Scrolling zooms out only up to index Length - 2, so with the default four sizes the
        // wheel spans 4 to 6. SetZoomLevel itself clamps to the full array.
        if (zoomLevel < zoomLevels.Length - 2 && Input.mouseScrollDelta.y < 0f) 
        {
            SetZoomLevel(zoomLevel + 1);
        }

        if (zoomLevel > 0 && Input.mouseScrollDelta.y > 0f) 
        {
            SetZoomLevel(zoomLevel - 1);
        }
    }

    void ProcessMovement()
    {
        if (LevelEditor.AnyWindowOpened()) return;

        Vector3 pos = this.transform.position;
        //horizontal movement
        float horizontalAxis = Input.GetAxisRaw("Horizontal") * scrollSpeed * Time.deltaTime;
        // Each axis moves along a diagonal of the node's vectors at half speed: horizontal along
        // right minus forward, vertical along forward plus right.
        pos -= rotationNode.forward * horizontalAxis * 0.5f;
        pos += rotationNode.right * horizontalAxis * 0.5f;
        //vertical movement
        float verticalAxis = Input.GetAxisRaw("Vertical") * scrollSpeed * Time.deltaTime;
        pos += rotationNode.forward * verticalAxis * 0.5f;
        pos += rotationNode.right * verticalAxis * 0.5f;
        transform.position = pos;
    }

    void ProcessRotation()
    {
        if (!LevelEditor.AnyWindowOpened() && !(Input.GetKey(KeyCode.LeftShift)))
        {
            if (!rotating && Input.GetKeyDown(KeyCode.Q))
            {
                Rotate(-45f);
            }

            if (!rotating && Input.GetKeyDown(KeyCode.E))
            {
                Rotate(45f);
            }
        }

        if (rotating)
        {
            // At five times frame time a turn takes about 0.2 seconds. Clamping rotateTime to 1
            // makes the final yaw exactly the target.
            rotateTime += Time.deltaTime * 5;
            if(rotateTime >= 1f)
            {
                rotating = false;
                rotateTime = 1f;
            }

            float ang = startAngle + (targetAngle - startAngle) * rotateTime;
            rotationNode.localRotation = Quaternion.Euler(Vector3.up * ang);
        }
    }

    void Rotate(float angle)
    {
        // The start angle is read back from the node on each turn, so repeated turns build on
        // wherever the last one ended.
        startAngle = rotationNode.localRotation.eulerAngles.y;
        targetAngle = startAngle + angle;
        rotating = true;
        rotateTime = 0;
    }

    void SetZoomLevel(int level)
    {
        if (level == zoomLevel) return;

        zoomLevel = Mathf.Clamp(level, 0, zoomLevels.Length-1);
        targetCamera.orthographicSize = zoomLevels[zoomLevel];
        // Pan speed grows with zoom level; at level 1 with the defaults it is 15 + 1 × 2 = 17.
        scrollSpeed = defaultScrollSpeed + zoomLevel * zoomScrollSpeedFactor;
    }

    public void SetPosition(Vector3 position)
    {
        // Only x and z are taken, so the camera keeps its height.
        Vector3 pos = transform.position;

        pos.x = position.x;
        pos.z = position.z;

        transform.position = pos;
    }
}
