/*
 * Keeps one active camera among all cameras in the scene, addressing each by the hash of its
 * GameObject name and enabling only that camera and its AudioListener at a time. init runs first:
 * it clears the attachment point under the main camera and creates a disabled kill camera, which
 * triggers a scan that fills the parallel cameras and cameraHashCodes arrays. Select then switches
 * cameras, steers player movement and moves the attachment point onto the chosen camera.
 * receiveEvent turns tree events into selection, copy, teleport, follow, orbit and transition
 * commands. The kill camera follows a projectile in slowed time and later hands control back to
 * the camera that was active before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GameItem_CameraManager : GameItem, IEnumerable {

    ///=================
    /// private const ///
    ///=================

    private const int nullCamera = -1;

    private const string KILL_CAMERA = "Kill Camera";
    private const string MAIN_CAMERA = "Main Camera";
    private const string ATTACHMENT = "Camera Attachment Point";

    ///===================
    /// private members ///
    ///===================

    private Camera[] cameras;
    /// <summary>
    /// Parallel to cameras: entry i holds the name hash of cameras[i], so a lookup by name is a
    /// linear scan of this array.
    /// </summary>
    private int[] cameraHashCodes;
    /// <summary>
    /// Holds a name hash, not an index; FindCameraByHash turns it back into an index each time it
    /// is needed.
    /// </summary>
    private int selected;
    /// <summary>
    /// Name hash of the camera that was active before the last switch, unless that camera was the
    /// kill camera; StopKillCam returns to it.
    /// </summary>
    private int previous;
    private int killCamHash;
    private int mainCamHash;
    private int swapCamHash = nullCamera;
    
    /// <summary>
    /// Two uses: while a projectile is tracked it counts up and sets the sway phase, and after
    /// StopKillCam it counts down the seconds before the previous camera is restored.
    /// </summary>
    private float timer;
    private Quaternion targetRotation;
    /// <summary>
    /// Period of one left-right sway in seconds; killCamSideWave scales the sideways reach and
    /// killCamHeightWave the vertical bob.
    /// </summary>
    private float killCamSideTime = 2.0f;
    private float killCamSideWave = 1.0f;
    private float killCamHeightWave = 0.1f;

    /// <summary>
    /// Non-null only between TriggerKillCam and StopKillCam; while it is set, Select first ends the
    /// kill cam.
    /// </summary>
    private Projectile killProjectile;

    private GameObject cameraAttachmentPoint;

    public GameItem_CameraManager()
    {

    }

    /// <summary>
    /// Number of cameras found by the last RefreshCameraList.
    /// </summary>
    public int Count
    {
        get { return cameras.Length; }
    }

    public IEnumerator GetEnumerator()
    {
        return cameras.GetEnumerator();
    }

    /// <summary>
    /// Returns the index of the selected camera in the cameras array, or -1 if its hash is not in
    /// the list.
    /// </summary>
    public int Selected
    {
        get
        {
            return FindCameraByHash(selected);
        }
    }

    /// <summary>
    /// Expects a GameObject named "Main Camera" in the scene with a camera component.
    /// </summary>
    public override void init(TreeItem treeItemReference)
    {
        base.init(treeItemReference);

        /// find/(create) utility objects ///
        GameObject defaultCamera = GameObject.Find(MAIN_CAMERA);

        Transform attachmentPoint = defaultCamera.transform.Find(ATTACHMENT);

        if (attachmentPoint == null)
        {
            cameraAttachmentPoint = new GameObject(ATTACHMENT);
        }
        else
        {
            cameraAttachmentPoint = attachmentPoint.gameObject;

            // Each child is detached before DestroyImmediate, so the child count drops at once and
            // GetChild(0) reaches the next child on each pass.
            while (attachmentPoint.GetChildCount() > 0)
            {
                Transform child = attachmentPoint.GetChild(0);

                child.parent = null;

                UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        // Hashes must be set before CreateCamera, because CreateCamera refreshes the list and then
        // selects the main camera by this hash.
        mainCamHash = MAIN_CAMERA.GetHashCode();
        killCamHash = KILL_CAMERA.GetHashCode();

        // The kill camera renders the same layers as the main camera.
        CreateCamera(KILL_CAMERA, defaultCamera.camera.cullingMask);
    }

    void Start()
    {   
        // Selects the main camera again and sets previous to it, so a kill cam started right away
        // returns to the main camera.
        SelectByHash(mainCamHash);

        previous = selected;
    }

    void Update()
    {
        // The kill camera is driven only while it is the selected camera.
        if (selected == killCamHash)
        {
            UpdateKillCamera();
        }
    }

    public void CreateCamera(string name, LayerMask cullingMask)
    {
        GameObject go = new GameObject(name);

        Camera cam = go.AddComponent(typeof(Camera)) as Camera;

        // Creates the camera disabled and then rescans, so the new camera receives its hash,
        // AudioSource and AudioListener and can be selected by name.
        cam.cullingMask = (int)cullingMask;

        cam.enabled = false;

        RefreshCameraList();        
    }

    public void RefreshCameraList()
    {
        // Replaces both arrays with a new scan of the scene; cameras made elsewhere are unknown
        // until this runs again.
        cameras = UnityEngine.Object.FindSceneObjectsOfType(typeof(Camera)) as Camera[];

        cameraHashCodes = new int[cameras.Length];
        
        int i = 0;

        foreach (Camera cam in cameras)
        {
            // Two cameras with the same name get the same hash, and lookups always return the
            // first one.
            cameraHashCodes[i++] = cam.name.GetHashCode();

            // Sets the background to the fog color but keeps the camera's own background alpha.
            Color desired = RenderSettings.fogColor;
            desired.a = cam.backgroundColor.a;
            cam.backgroundColor = desired;

            if (cam.audio == null)
            {
                cam.gameObject.AddComponent<AudioSource>();
            }

            AudioListener listener = cam.GetComponent<AudioListener>();

            if (listener == null)
            {
                listener = cam.gameObject.AddComponent<AudioListener>();
            }

            // Every listener starts disabled; Select enables the one on the chosen camera.
            listener.enabled = false;
        }

        // Each rescan ends with the main camera selected.
        SelectByHash(mainCamHash);
    }

    public void AttachToCamera(Transform child)
    {
        child.parent = cameraAttachmentPoint.transform;
    }

    public Transform AttachmentPoint
    {
        get { return cameraAttachmentPoint.transform; }
    }

    /// <summary>
    /// Selects by array index, not by hash, and returns false for the -1 from a failed lookup.
    /// </summary>
    public bool Select(int i)
    {
        if(i == nullCamera)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Camera Selection Failure");
            }

            return false;
        }

        if (killProjectile != null)
        {
            // Ending the kill cam with no wait immediately returns to the camera that was active
            // before it. The call then starts again with killProjectile cleared, so the requested
            // camera is applied last.
            StopKillCam(killProjectile, 0.0f);

            return Select(i);
        }

        foreach (Camera cam in cameras)
        {
            cam.enabled = false;
            // Relies on RefreshCameraList having given every listed camera an AudioListener.
            cam.GetComponent<AudioListener>().enabled = false;
        }

        cameras[i].enabled = true;
        cameras[i].GetComponent<AudioListener>().enabled = true;

        FacadeManager.audioFacade.selectCamera(cameras[i]);

        // Leaving the kill camera does not overwrite previous, so previous still names the camera
        // to return to after a kill cam.
        if (selected != killCamHash)
        {
            previous = selected;
        }

        selected = cameraHashCodes[i];

        if (Application.isPlaying)
        {
            ThirdPersonController target = FacadeManager.gameSceneFacade.findPlayer();
            
            if (target != null)
            {
                // With the main or kill camera, movement is not set relative to any transform; any
                // other camera makes the player move relative to that camera's orientation.
                if (mainCamHash == selected || killCamHash == selected)
                {
                    target.SetMovementRelativeTo(null);
                }
                else
                {
                    target.SetMovementRelativeTo(cameras[i].transform);
                }
            }

            // Only in play mode, objects attached via AttachToCamera follow the new camera by
            // riding on the attachment point at zero local offset and rotation.
            cameraAttachmentPoint.transform.parent = GetSelectedCamera().transform;
            cameraAttachmentPoint.transform.localPosition = Vector3.zero;
            cameraAttachmentPoint.transform.localRotation = Quaternion.identity;
        }

        return true;
    }

    private bool SelectByHash(int nameHash)
    {
        return Select(FindCameraByHash(nameHash));
    }

    public bool Select(string name)
    {
        return SelectByHash(name.GetHashCode());
    }

    public void SelectAndPlay(string name)
    {
        int i = FindCamera(name);

        if (i >= 0)
        {
            Select(i);

            if (cameras[i].animation != null)
            {
                cameras[i].animation.Rewind();
                cameras[i].animation.Play();
            }
        }
    }

    private int FindCamera(string name)
    {
        return FindCameraByHash(name.GetHashCode());
    }

    /// <summary>
    /// Linear scan of the hash array; logs the miss only in debug builds outside the editor.
    /// </summary>
    private int FindCameraByHash(int nameHash)
    {
        int i = 0;

        foreach (int hash in cameraHashCodes)
        {
            if (hash == nameHash)
            {
                return i;
            }

            ++i;
        }

        if (!Application.isEditor && Debug.isDebugBuild)
        {
            Debug.LogError("COULD NOT FIND CAMERA");
        }

        return nullCamera;
    }

    public Camera GetCamera(string name)
    {
        int i = FindCamera(name);

        if (i >= 0)
        {
            return cameras[i];
        }

        return null;
    }

    /// <summary>
    /// Assumes the selected hash is still in the current list, since a -1 lookup is used directly
    /// as the index.
    /// </summary>
    public Camera GetSelectedCamera()
    {
        return cameras[FindCameraByHash(selected)];
    }

    public override void receiveEvent(TreeItem treeItem)
    {
        // Every event needs a string "event" item; the other items each case reads are required
        // unless the case checks them for null.
        string evt = treeItem.getItem("event").Value.String;

        switch(evt)
        {
            case "select":
                Select(treeItem.getItem("camera").Value.String);
                break;
            case "play":
                SelectAndPlay(treeItem.getItem("camera").Value.String);
                break;
            case "teleport":
                Teleport(treeItem.getItem("camera").Value.String, treeItem.getItem("pad").Value.GameItem as GameItem_Locator);
                break;
            case "copy":
                // Here "camera" is the destination and "toCamera" the source: CopyCamera writes
                // onto its first argument. "copy" also takes the field of view, while "copyPosRot"
                // does not.
                CopyCamera(treeItem.getItem("camera").Value.String, treeItem.getItem("toCamera").Value.String, true);
                break;
            case "copyPosRot":
                CopyCamera(treeItem.getItem("camera").Value.String, treeItem.getItem("toCamera").Value.String, false);
                break;
            case "follow":
                Follow(treeItem.getItem("camera").Value.String, true);
                break;
            case "unfollow":
                Follow(treeItem.getItem("camera").Value.String, false);
                break;
            case "transition to camera":
                {
                    ICameraScript cam;

                    TreeItem move = treeItem.getItem("isMoving");
                    TreeItem rotate = treeItem.getItem("doRotate");
                    // isMoving and doRotate are optional and count as false when absent.
                    cam = TransitionTo(treeItem.getItem("camera").Value.String, treeItem.getItem("toCamera").Value.String, treeItem.getItem("time").Value.Float, move != null ? move.Value.Bool : false, rotate != null ? rotate.Value.Bool : false);

                    if (cam != null)
                    {
                        TreeItem select = treeItem.getItem("select");
                        if (select != null)
                        {
                            // The optional "select" item names a camera that the script is told to
                            // switch to after its transition.
                            cam.SetPostTransitionCamera(select.Value.String);
                        }
                    }
                }
                break;
            case "transition to pos":
                {
                    ICameraScript cam;

                    TreeItem lookAt = treeItem.getItem("lookat");

                    if (lookAt == null)
                    {
                        // Without a "lookat" item the position-only overload is used.
                        cam = TransitionTo(treeItem.getItem("camera").Value.String, treeItem.getItem("position").Value.Vector3, null, treeItem.getItem("time").Value.Float);
                    }
                    else
                    {
                        cam = TransitionTo(treeItem.getItem("camera").Value.String, treeItem.getItem("position").Value.Vector3, lookAt.Value.Vector3, treeItem.getItem("time").Value.Float);
                    }

                    if (cam != null)
                    {
                        TreeItem select = treeItem.getItem("select");
                        if (select != null)
                        {
                            cam.SetPostTransitionCamera(select.Value.String);
                        }
                    }
                }
                break;
            case "transition back":
                TransitionBack(treeItem.getItem("camera").Value.String, treeItem.getItem("time").Value.Float);
                break;
            case "stop transition":
                StopTransition(treeItem.getItem("camera").Value.String);
                break;
            case "enable orbiting":
                EnableOrbitCamera(treeItem.getItem("camera").Value.String, true);
                break;
            case "disable orbiting":
                EnableOrbitCamera(treeItem.getItem("camera").Value.String, false);
                break;
        }
    }

    /// <summary>
    /// Returns null for a camera with a SpringFollowCamera; otherwise it reuses an existing
    /// OrbitCamera or adds one.
    /// </summary>
    private OrbitCamera GetOrbitCameraScript(Camera camera)
    {
        SpringFollowCamera springCam = camera.gameObject.GetComponent(typeof(SpringFollowCamera)) as SpringFollowCamera;

        if (springCam != null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Cannot orbit a spring follow camera!");
            }

            return null;
        }

        OrbitCamera cam = camera.gameObject.GetComponent(typeof(OrbitCamera)) as OrbitCamera;

        if (cam != null)
        {
            return cam;
        }

        return camera.gameObject.AddComponent(typeof(OrbitCamera)) as OrbitCamera;
    }

    public void EnableOrbitCamera(string name, bool enable)
    {
        Camera camera = GetCamera(name);

        if (camera == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not make a non-existent camera orbit : " + name);
            }

            return;
        }

        OrbitCamera cameraScript = GetOrbitCameraScript(camera);

        if (cameraScript == null)
        {
            return;
        }

        cameraScript.orbiting = enable;
    }

    /// <summary>
    /// Prefers an existing SpringFollowCamera, then an existing CameraMotion, and otherwise adds a
    /// CameraMotion to the camera.
    /// </summary>
    private ICameraScript GetCameraScript(Camera camera)
    {
        SpringFollowCamera springCam = camera.gameObject.GetComponent(typeof(SpringFollowCamera)) as SpringFollowCamera;

        if (springCam != null)
        {
            return springCam;
        }

        CameraMotion cam = camera.gameObject.GetComponent(typeof(CameraMotion)) as CameraMotion;

        if (cam != null)
        {
            return cam;
        }

        return camera.gameObject.AddComponent(typeof(CameraMotion)) as ICameraScript;
    }

    public ICameraScript TransitionTo(string fromCamera, string toCamera, float time, bool isMoving, bool doRotate)
    {
        Camera cameraFrom = GetCamera(fromCamera);

        if (cameraFrom == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not make a non-existent transition : " + fromCamera);
            }

            return null;
        }

        Camera cameraTo = GetCamera(toCamera);

        if (cameraTo == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could transition to a non-existent camera : " + toCamera);
            }

            return null;
        }

        ICameraScript script = GetCameraScript(cameraFrom);

        if (isMoving)
        {
            // The script receives the inverse of doRotate. A moving target uses
            // TransitionToMovingCamera, and a still target uses TransitionTo.
            script.TransitionToMovingCamera(cameraTo, !doRotate, time);
        }
        else
        {
            script.TransitionTo(cameraTo, !doRotate, time);
        }

        return script; 
    }

    public ICameraScript TransitionTo(string camera, Vector3 position, Vector3? lookat, float time)
    {
        Camera cam = GetCamera(camera);

        if (cam == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not make a non-existent transition : " + camera);
            }

            return null;
        }

        ICameraScript script = GetCameraScript(cam);

        if (lookat == null)
        {
            script.TransitionTo(position, time);
        }
        else
        {
            script.TransitionTo(position, lookat.Value, time);
        }

        return script;
    }

    public void TransitionBack(string camera, float time)
    {
        Camera cam = GetCamera(camera);

        if (cam == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not make a non-existent transition back : " + camera);
            }

            return;
        }

        ICameraScript script = GetCameraScript(cam);

        script.TransitionBack(time);
    }

    public void StopTransition(string camera)
    {
        Camera cam = GetCamera(camera);

        if (cam == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not stop transition on a non-existent : " + camera);
            }

            return;
        }

        ICameraScript script = GetCameraScript(cam);

        // A transition is stopped by handing control back to the script with
        // SetEnableControl(true).
        script.SetEnableControl(true);
    }

    private bool IsTransitioning()
    {
        // Reports the transition state of whichever script GetCameraScript finds or adds on the
        // active camera.
        ICameraScript script = GetCameraScript(GetSelectedCamera());

        if (script == null)
        {
            return false;
        }

        return script.IsTransitioning();   
    }

    public void Follow(string name, bool enable)
    {
        Camera camera = GetCamera(name);

        if (camera == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not make a non-existent camera follow/unfollow player : " + name);
            }

            return;
        }

        // Follow toggling works only on cameras with a SpringFollowCamera; other cameras just log
        // in debug builds.
        SpringFollowCamera springCamera = camera.GetComponent(typeof(SpringFollowCamera)) as SpringFollowCamera;

        if (springCamera != null)
        {
            springCamera.SetEnableControl(enable);
        }
        else if (Debug.isDebugBuild)
        {
            Debug.LogError("Could not make a camera without the SpringFollowCamera component follow/unfollow player : " + name);
        }
    }

    /// <summary>
    /// Copies the source camera's world position and rotation onto the destination, and its field
    /// of view when copyFov is true.
    /// </summary>
    public void CopyCamera(string dstCamera, string srcCamera, bool copyFov)
    {
        Camera dst = GetCamera(dstCamera);

        if (dst == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not copy non-existent camera: " + dstCamera);
            }

            return;
        }

        Camera src = GetCamera(srcCamera);

        if (src == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not copy TO non-existent camera: " + srcCamera);
            }

            return;
        }

        dst.transform.position = src.transform.position;
        dst.transform.rotation = src.transform.rotation;

        if (copyFov)
        {
            dst.fieldOfView = src.fieldOfView;
        }
    }

    public void Teleport(string name, GameItem_Locator locator)
    {
        Camera camera = GetCamera(name);

        if (camera == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Could not teleport non-existent camera: " + name);
            }

            return;
        }

        SpringFollowCamera spring = camera.GetComponent(typeof(SpringFollowCamera)) as SpringFollowCamera;

        if (spring != null)
        {
            // A spring camera is moved through its own Teleport; any other camera has its
            // transform set directly.
            spring.Teleport(locator.transform.position, locator.transform.rotation);
        }
        else
        {
            camera.transform.position = locator.transform.position;
            camera.transform.rotation = locator.transform.rotation;
        }
    }

    public void TriggerKillCam(Projectile projectile)
    {
        // Starts only from the main camera and only when that camera's script is not in a
        // transition.
        if (mainCamHash != selected || IsTransitioning())
        {
            return;
        }

        // A random start in [0,1) seconds puts the sway at a random phase, since timer feeds the
        // phase in UpdateKillCamera.
        timer = UnityEngine.Random.value;

        // Selecting before killProjectile is set keeps Select from ending a kill cam. Switching
        // away from the main camera also makes it the previous camera.
        SelectByHash(killCamHash);

        killProjectile = projectile;

        // Game time runs at a quarter speed while the projectile is tracked.
        Time.timeScale = 0.25f;

        ControllerManager.DisableAll("attack");
    }

    private void UpdateKillCamera()
    {
        // After StopKillCam, timer counts down. Each frame the camera turns 2% of the way toward
        // targetRotation and the time scale moves 1% of the way back toward 1, until the countdown
        // ends and control returns.
        if (killProjectile == null)
        {
            timer -= Time.deltaTime;

            Camera cam = GetSelectedCamera();

            cam.transform.rotation = Quaternion.Slerp(cam.transform.rotation, targetRotation, 0.02f);

            Time.timeScale = Mathf.Lerp(Time.timeScale, 1.0f, 0.01f);

            if (timer <= 0.0f)
            {
                ControllerManager.EnableAll();

                if (swapCamHash == nullCamera)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogError("Unable to swap back to camera!");
                    }
                }
                else
                {
                    SelectByHash(swapCamHash);
                }

                Time.timeScale = 1.0f;

                // Clearing the swap hash and timer leaves no pending return for a later kill cam.
                swapCamHash = nullCamera;

                timer = 0.0f;
            }
            
            return;
        }

        Camera selected = GetSelectedCamera();

        timer += Time.deltaTime;

        if (selected == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("KILL CAM NULL DURING UPDATE");
            }

            return;
        }

        // Example: timer 0 gives t 0, u 0.5, v 0, so x 0 and y 0.65. Timer 0.5 gives t 0.25, u 1
        // and v 1, so x is about 0.64 and y about 0.60. The camera sways side to side once every
        // killCamSideTime seconds.
        float t = (timer / killCamSideTime) % 1.0f;
        float u = Mathf.Sin(2 * Mathf.PI * t) * 0.5f + 0.5f;
        float v = Mathf.Sin(u * Mathf.PI - Mathf.PI / 2.0f);

        float x = (v / (Mathf.PI / 2.0f)) * killCamSideWave;
        float y = Mathf.Cos(v) * killCamHeightWave + 0.55f;

        // The x and y offsets are on world axes. The camera is then moved one unit behind the
        // projectile along its forward direction and given the projectile's rotation.
        selected.transform.position = killProjectile.transform.position + new Vector3(x, y, 0.0f);
        selected.transform.position += killProjectile.transform.forward * -1.0f;

        selected.transform.rotation = killProjectile.transform.rotation;
    }

    public void StopKillCam(Projectile projectile, float waitUntilGo)
    {
        // Only the projectile currently being tracked can end the kill cam; any other projectile
        // is ignored.
        if (killProjectile != null && killProjectile == projectile)
        {
            Camera selected = GetSelectedCamera();

            killProjectile = null;

            swapCamHash = previous;

            timer = waitUntilGo;

            if (timer > 0.0f && selected != null)
            {
                // With a positive wait, the camera tilts 10 degrees about its local x axis during
                // the countdown.
                targetRotation = selected.transform.rotation * Quaternion.Euler(10.0f, 0.0f, 0.0f);
            }
            else
            {
                // With no wait, a single update at once brings timer to or below zero and restores
                // the previous camera.
                UpdateKillCamera();
            }
        }
    }
}
