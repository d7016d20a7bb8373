/*
 * Orbit camera controller: a root transform is the pivot, and the main camera sits on its local Z
 * axis at a distance that acts as the zoom. SetView switches between orthographic, perspective and
 * VR modes and tweens the pivot and that distance. Each LateUpdate reads mouse and touch gestures
 * to rotate, pan and zoom, unless the pointer is over UI, then derives the orthographic size from
 * the distance. A static reference points at the instance whose Awake ran last. ViewJsonData
 * carries one view preset for SetView.
 */
using UnityEngine;

/// <summary>
/// ZoomSize is the camera distance from the pivot and is applied as a negative local Z.
/// </summary>
[System.Serializable]
public class ViewJsonData
{
    public ViewType Type;
    public Vector3 Position;
    public Vector3 Rotation;
    public float ZoomSize;
}

public class ViewController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; with several instances, the last one to wake is kept.
    /// </summary>
    public static ViewController current;

    [SerializeField]
    private Transform root;
    [SerializeField]
    private float rotateSpeed=2;
    [SerializeField]
    private float moveSpeed=1;
    [SerializeField]
    private float zoomSpeed=1;
    [SerializeField]
    private Vector2 zoomRange=new Vector2(1f,9f);
    [SerializeField]
    private bool enableRotate;
    [SerializeField]
    private bool enableMove;
    [SerializeField]
    private bool enableZoom;
    [SerializeField]
    private bool enableZoomDamping;
    [SerializeField]
    private Camera cameraMain;
    [SerializeField]
    private VRController vrController;

    private ViewType myViewType;
    /// <summary>
    /// Scroll amount carried between frames for zoom damping; it decays by 0.8 per frame and is
    /// zeroed once its size is 0.1 or less.
    /// </summary>
    private float lastZoomValue;
    /// <summary>
    /// Last screen position of the first finger during a three-finger pan, so each frame moves only
    /// by the delta since the previous one.
    /// </summary>
    private Vector2 myTouchPoint = Vector2.zero;
    /// <summary>
    /// Finger spread in pixels at the last pinch frame.
    /// </summary>
    private float myTouchDistance;

    #region Public Properties
    public float RotateSpeed
    {
        get { return rotateSpeed; }
        set { rotateSpeed = value; }
    }

    public float MoveSpeed
    {
        get { return moveSpeed; }
        set { moveSpeed = value; }
    }

    public float ZoomSpeed
    {
        get { return zoomSpeed; }
        set { zoomSpeed = value; }
    }

    public ViewType Type
    {
        get { return myViewType; }
        set
        {
            // Orthographic and perspective turn the VR controller off and re-center the pivot;
            // orthographic also snaps the rotation to 90 degree steps. VR disables the main
            // camera, enables the VR controller and leaves the pivot where it is.
            switch (value)
            {
                case ViewType.Orthographic:
                    vrController.enabled = false;
                    cameraMain.enabled = true;
                    cameraMain.orthographic = true;
                    root.localPosition = Vector3.zero;
                    RotateAbsorb();
                    break;
                case ViewType.Perspective:
                    vrController.enabled = false;
                    cameraMain.enabled = true;
                    cameraMain.orthographic = false;
                    root.localPosition = Vector3.zero;
                    break;
                case ViewType.VR:
                    cameraMain.orthographic = false;
                    cameraMain.enabled = false;
                    vrController.enabled = true;
                    break;
            }
            myViewType = value;
        }
    }
    #endregion

    #region Public Function
    /// <summary>
    /// Applies the mode first, then tweens pivot rotation, pivot position and camera distance over
    /// the same duration; the camera moves to local Z equal to minus ZoomSize, so larger sizes sit
    /// farther away.
    /// </summary>
    public void SetView(ViewJsonData _viewData, float _duration)
    {
        Type = _viewData.Type;
        LeanTween.rotate(root.gameObject, _viewData.Rotation, _duration);
        LeanTween.move(root.gameObject, _viewData.Position, _duration);
        LeanTween.moveLocalZ(cameraMain.gameObject, -_viewData.ZoomSize, _duration);
    }
    #endregion

    #region Unity Function
    void Awake()
    {
        current = this;
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Touch and mouse input are skipped while the pointer is over UI. The orthographic size is
    /// still synced every frame, so it keeps following SetView tweens.
    /// </summary>
    void LateUpdate()
    {
        if (!UIManager.current.IsOverUI)
        {
            UpdateTouchInput();
            UpdateMouseInput();
        }

        CameraPOSynchronize();
    }
    #endregion

    #region Private Function
    private void Init()
    {
        InitView();
    }

    private void InitView()
    {
        // With the default range of 1 to 9 the start distance is 5, which gives an orthographic
        // size of 2.5 once synced.
        ViewJsonData init = new ViewJsonData()
        {
            Type = ViewType.Perspective,
            Position = Vector3.zero,
            Rotation=Vector3.zero,
            ZoomSize=(zoomRange.x+zoomRange.y)/2
        };
        SetView(init, 0.5f);
    }

    void UpdateMouseInput()
    {
        if (enableRotate)
        {
            // A right-button drag orbits: horizontal movement turns around world up, and vertical
            // movement pitches around the pivot's own right axis.
            if (Input.GetMouseButton(1))
            {
                float x = Input.GetAxis("Mouse X");
                float y = Input.GetAxis("Mouse Y");
                root.Rotate(Vector3.up, x * rotateSpeed, Space.World);
                root.Rotate(Vector3.right, -y * rotateSpeed, Space.Self);
            }
            else if(Input.GetMouseButtonUp(1) && cameraMain.orthographic)
            {
                RotateAbsorb();
            }
        }
        if (enableMove)
        {
            if (Input.GetMouseButton(2))
            {
                Vector3 position = root.position;
                // A middle-button drag pans in the pivot's plane, scaled by camera distance over
                // 20, so at distance 5 one axis unit moves 0.25 units times moveSpeed.
                position -= root.up * Input.GetAxis("Mouse Y") * moveSpeed * -cameraMain.transform.localPosition.z / 20;
                position -= root.right * Input.GetAxis("Mouse X") * moveSpeed * -cameraMain.transform.localPosition.z / 20;
                root.position = position;
            }
        }
        if (enableZoom)
        {
            if (Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                // Stops any running zoom tween from SetView so it cannot override the scroll step.
                LeanTween.cancel(cameraMain.transform.gameObject);
                this.lastZoomValue -= Input.GetAxis("Mouse ScrollWheel") * zoomSpeed;
                // The distance shrinks by scroll times zoomSpeed; for example, distance 5, scroll
                // 0.1 and zoomSpeed 1 give 4.9, which is then clamped to zoomRange.
                float baseValue = -cameraMain.transform.localPosition.z - Input.GetAxis("Mouse ScrollWheel") * zoomSpeed;
                baseValue = Mathf.Clamp(baseValue, zoomRange.x, zoomRange.y);
                cameraMain.transform.localPosition = new Vector3(0, 0, -baseValue);
            }
            else if (enableZoomDamping)
            {
                // After scrolling stops, the stored amount times zoomSpeed keeps nudging the
                // distance each frame; with zoomSpeed 1, a value of -0.5 moves it by -0.5, then
                // -0.4, then -0.32, until its size is 0.1 or less and it is cleared.
                if (Mathf.Abs(lastZoomValue) > 0.1f)
                {
                    float value = -cameraMain.transform.localPosition.z + lastZoomValue * zoomSpeed;
                    value = Mathf.Clamp(value, zoomRange.x, zoomRange.y);
                    cameraMain.transform.localPosition = new Vector3(0, 0, -value);
                    this.lastZoomValue *= 0.8f;
                }
                else
                {
                    this.lastZoomValue = 0;
                }
            }
            else
            {
                this.lastZoomValue = 0;
            }
        }
    }

    void UpdateTouchInput()
    {
        // Touch gestures are ignored in VR mode; the mouse handler has no such check.
        if (enableRotate && myViewType!=ViewType.VR)
        {
            // A single moving finger orbits using the mouse axes, with the same rotation rules as
            // the right-button drag.
            if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                float x = Input.GetAxis("Mouse X");
                float y = Input.GetAxis("Mouse Y");
                root.Rotate(Vector3.up, x * rotateSpeed, Space.World);
                root.Rotate(Vector3.right, -y * rotateSpeed, Space.Self);
            }
            else if (Input.touchCount == 0 && myViewType == ViewType.Orthographic)
            {
                // With no finger down in orthographic mode, the snap tween is started again each
                // frame.
                RotateAbsorb();
            }
        }
        if (enableMove && myViewType != ViewType.VR)
        {
            if (Input.touchCount == 3)
            {
                // When any finger begins, the anchor resets to the first finger, so a new
                // three-finger gesture does not jump by the distance moved since the last one.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began || Input.GetTouch(2).phase == TouchPhase.Began)
                {
                    myTouchPoint = Input.GetTouch(0).position;
                }
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved || Input.GetTouch(2).phase == TouchPhase.Moved)
                {
                    float delX = Input.GetTouch(0).position.x - myTouchPoint.x;
                    float delY = Input.GetTouch(0).position.y - myTouchPoint.y;
                    Vector3 position = root.position;
                    // Pixel deltas are divided by 100 and scaled by distance over 20; at distance
                    // 5, a 40 px drag with moveSpeed 1 pans 0.1 units.
                    position -= root.up * delY * moveSpeed/100 * -cameraMain.transform.localPosition.z / 20;
                    position -= root.right * delX * moveSpeed/100 * -cameraMain.transform.localPosition.z / 20;
                    root.position = position;
                    myTouchPoint = Input.GetTouch(0).position;
                }
            }
        }
        if (enableZoom && myViewType != ViewType.VR)
        {
            if (Input.touchCount == 2)
            {
                // Resets the spread when either finger begins, so the first move frame measures
                // from the new pinch.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    myTouchDistance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position); 
                }
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
                {
                    // Spreading the fingers gives a positive delta and moves the camera closer.
                    // With zoomSpeed 1, 100 px of spread is 1 unit nearer; each frame counts
                    // only the spread since the last one.
                    float delDis = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position) - myTouchDistance;
                    float baseValue = -cameraMain.transform.localPosition.z -delDis*zoomSpeed/100;
                    baseValue = Mathf.Clamp(baseValue, zoomRange.x, zoomRange.y);
                    cameraMain.transform.localPosition = new Vector3(0, 0, -baseValue);
                    myTouchDistance += delDis;
                }
            }
        }
    }

    void CameraPOSynchronize()
    {
        // The orthographic size is half the camera distance, so distance 5 gives 2.5, and scroll
        // and pinch zoom also change the orthographic view.
        cameraMain.orthographicSize = -cameraMain.transform.localPosition.z / 2;
    }

    void RotateAbsorb()
    {
        Vector3 euler = root.eulerAngles;
        // The cast applies before the division, so each angle truncates to a 45 degree step; even
        // steps round down and odd steps round up, snapping to the nearest multiple of 90. For
        // example, 100 gives step 2 and 90, 150 gives step 3 and 180, and 350 gives step 7 and
        // 360.
        int step = (int)euler.x / 45;
        euler.x = step % 2 == 0 ? step * 45 : (step+1)*45;
        step = (int)euler.y / 45;
        euler.y = step % 2 == 0 ? step * 45 : (step + 1) * 45;
        step = (int)euler.z / 45;
        euler.z= step % 2 == 0 ? step * 45 : (step + 1) * 45;
        LeanTween.rotate(root.gameObject, euler, 0.2f);
    }
    #endregion
}
