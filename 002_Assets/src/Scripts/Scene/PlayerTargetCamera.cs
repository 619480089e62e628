/*
 * Moves a camera rig after the player with per-axis smoothing, turns the rig horizontally toward a
 * target, and aims the child camera at that target shifted by an offset. Update handles the rig
 * and LateUpdate handles the camera, so the camera's aim uses the rig's position for the same
 * frame.
 */
using UnityEngine;

[AddComponentMenu("Cameras/Player Target Camera")]
public class PlayerTargetCamera : MonoBehaviour
{
    public Transform target;
    public Camera targetCamera;
    public bool targeting = true;
    public float smoothLag = 0.2f;
    public float maxSpeed = 10.0f;
    /// <summary>
    /// Per-axis velocity that SmoothDamp keeps between frames.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    public Vector3 offset = Vector3.zero;

    private Transform player;

    void Start() {
        // The rig starts exactly on the player, with no smoothing.
        player = FacadeManager.gameSceneFacade.findPlayer().transform;
        this.transform.position = player.position;
        this.transform.rotation = player.rotation;
    }

    void Update() {
        if(!enabled) return;

        if(targeting && target != null) {
            Vector3 direction = target.position - transform.position;
            // Only yaw is applied to the rig; the child camera adds pitch in LateUpdate.
            direction.y = 0;
            transform.rotation = Quaternion.LookRotation(direction);
        }

        ApplyPositionDamping();
    }

    public void ApplyPositionDamping() {

        Vector3 position = this.transform.position;
        
        Vector3 newPos;
        
        // Each axis approaches the player over roughly smoothLag seconds and never faster than
        // maxSpeed units per second.
        newPos.x = Mathf.SmoothDamp(position.x, player.position.x, ref velocity.x, smoothLag, maxSpeed);
        newPos.z = Mathf.SmoothDamp(position.z, player.position.z, ref velocity.z, smoothLag, maxSpeed);
        newPos.y = Mathf.SmoothDamp(position.y, player.position.y, ref velocity.y, smoothLag, maxSpeed);
        
        transform.position = newPos;
    }

    void LateUpdate()
    {
        if(!enabled) return;

        if(targeting && target != null) {
            Vector3 direction;

            Vector3 position = targetCamera.transform.position;

            // The offset moves the aim point away from the target itself.
            direction = target.position - position + offset;
	        targetCamera.transform.rotation = Quaternion.LookRotation(direction);
	    }
    }

    public void OnSceneEvent(GameSceneEvent gameSceneEvent) {
	    switch(gameSceneEvent.eventType)
	    {
            case "init":
                // The init event snaps the rig back onto the player.
                this.transform.position = player.position;
                this.transform.rotation = player.rotation;
                break;
            default:
            break;
        }
    }
}
