/*
 * A free-flying editor camera that reads keyboard and mouse input directly each frame. The
 * Horizontal and Vertical axes move it along its own right and forward vectors, and R and F move
 * it straight up and down. While the right mouse button is held, the mouse turns it toward a
 * target rotation with smoothing. A keypad plus press cycles a multiplier that applies to all
 * movement.
 */
using UnityEngine;

public class EditorFreeRoamCamera : MonoBehaviour
{
    private Vector3 axisMove = Vector2.zero;

    private Vector3 rotation = Vector3.zero;
    private Vector3 targetRotation = Vector3.zero;

    public float walkSpeed = 2.0f;
    public float runSpeed = 4.0f;
    public float rotateSpeed = 200.0f;

    private float speedFactor = 1f;

    public bool Moving { get { return axisMove.magnitude > 0; } private set { } }
    public bool Walking { get { return runKeyHeld; } private set { } }

    private float lookAction = 0; 
    private bool runKeyHeld;

    // Start is called before the first frame update

    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            // Cycles 1 → 1.25 → 0.25 → 0.5 → 0.75 → 1 → 1.25: when the factor goes past 1.25 it
            // wraps to 0.25.
            speedFactor += 0.25f;
            if (speedFactor > 1.25f)
            {
                speedFactor = 0.25f;
            }
        }

        // Holding Shift selects walkSpeed; otherwise runSpeed is used.
        float speed = Input.GetKey(KeyCode.LeftShift) ? walkSpeed : runSpeed; 

        if (Input.GetKey(KeyCode.R))
        {
            transform.position += Vector3.up * speed * Time.deltaTime * speedFactor;
        }

        if (Input.GetKey(KeyCode.F))
        {
            transform.position += Vector3.down * speed * Time.deltaTime * speedFactor;
        }

        if(Input.GetMouseButton(1))
        {
            targetRotation.y += lookAction * rotateSpeed * Time.deltaTime * 1f * GameSettings.LookSpeed;
            targetRotation.y += Input.GetAxisRaw("Mouse X") * 5f * GameSettings.MouseSensitivity;

            // Vertical mouse motion is negated, so moving the mouse up lowers the pitch angle. The
            // net factor of 5 matches the horizontal factor.
            targetRotation.x += Input.GetAxisRaw("Mouse Y") * 10f * GameSettings.MouseSensitivity * -1f * 0.5f;

            // Limits the pitch to straight down or straight up.
            targetRotation.x = Mathf.Clamp(targetRotation.x, -90f, 90f);

            // The rotation eases toward the target only while the button is held, so releasing it
            // mid-turn freezes the camera partway.
            rotation = Vector3.Lerp(rotation, targetRotation, Time.deltaTime * GameSettings.LookSmoothing);
        }

        Vector3 cameraRotation = rotation;
        Vector3 playerRotation = rotation;

        playerRotation.x = 0;
        cameraRotation.y = 0;
        
        // The full rotation, pitch included, is applied, so forward movement follows the view's
        // vertical tilt as well.
        transform.eulerAngles = rotation;

        Vector3 target = Vector3.zero;

        target += transform.right * Input.GetAxisRaw("Horizontal");
        target += transform.forward * Input.GetAxisRaw("Vertical");

        transform.position += target * speed * Time.deltaTime * speedFactor;
    }
}
