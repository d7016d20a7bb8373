/*
 * Steers a stereo camera rig from the device gyroscope, enabling it in Start with a 0.05 s update
 * interval and easing the rig toward the converted attitude each Update. Enabling or disabling the
 * component switches both eye cameras with it.
 */
using UnityEngine;

public class VRController : MonoBehaviour
{
    private const float slerpFactor = 0.5f;

    [SerializeField]
    private Transform cameraRoot;
    [SerializeField]
    private Camera cameraLeft;
    [SerializeField]
    private Camera cameraRight;

    void Start()
    {
        Input.gyro.enabled = true;
        Input.gyro.updateInterval = 0.05f;
    }

    void Update()
    {
        if (Input.gyro.enabled)
        {
            // Each frame moves the camera halfway from where it is to the gyro attitude.
            cameraRoot.rotation = Quaternion.Slerp(cameraRoot.rotation, ConvertRotation(Input.gyro.attitude), slerpFactor);
        }
    }

    private Quaternion ConvertRotation(Quaternion q)
    {
        // Negates x and y, keeps z and w, then left-multiplies by a 90 degree turn about X;
        // swapping the factors would give a different rotation.
        return Quaternion.Euler(90, 0, 0) * new Quaternion(-q.x, -q.y, q.z, q.w);
    }

    private void OnEnable()
    {
        cameraLeft.enabled = true;
        cameraRight.enabled = true;
    }

    private void OnDisable()
    {
        cameraLeft.enabled = false;
        cameraRight.enabled = false;
    }
}
