/*
 * Keeps rings of positioning nodes around this object. AddRing builds each ring as a NodeArc whose
 * node objects sit under a child root; Update turns that root each frame to face the player's
 * camera on the horizontal plane and, about once a second, hands this component to the crowd
 * controller for reassignment. Nodes are found by hierarchy path, and the editor draws rings and
 * nodes while selected.
 */
using ZALVITIA;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyPositioning : MonoBehaviour {
    public static string ROOT = "EProot";

    private const float interval = 1f;

    public bool showGizmos;

    private List<NodeArc> rings = new List<NodeArc>();

    /// <summary>
    /// Degrees per unit of ring length; nodes use the value current at AddRing, while the gizmo arc
    /// reads it live.
    /// </summary>
    public float angle;

    public Transform cameraTransform;

    private float timer;

    private GameObject root;

    public int RingCount {
        get {
            return this.rings.Count;
        }
    }

    public int GetNumRingNodes(int ringIndex) {
        return this.rings[ringIndex].Count;
    }

    public Transform GetRingNodeTransform(int ringIndex, int nodeIndex) {
        string path = this.rings[ringIndex].nodes[nodeIndex].Path;
        // Resolves the "EProot/nR_I" path relative to this object, which matches where Node.Init
        // parents each node.
        return base.transform.FindChild(path);
    }

    private void Start() {
    }

    private void Update() {
        if (this.rings != null) {
            ThirdPersonController thirdPersonController = FacadeManager.gameSceneFacade.findPlayer();
            // With no player the method returns before the timer advances, so reassignment is
            // skipped as well.
            if (thirdPersonController == null) {
                return;
            }
            this.cameraTransform = thirdPersonController.followCamera.transform;
            Vector3 vector = this.cameraTransform.forward;
            // Dropping y and renormalising limits the root's turn to yaw.
            vector.y = 0f;
            vector = vector.normalized;
            this.root.transform.rotation = Quaternion.LookRotation(vector);
        }
        this.timer += Time.deltaTime;
        // About once per second the timer resets and the crowd controller reassigns using this
        // component.
        if (this.timer > 1f) {
            this.timer = 0f;
            NPCCrowdController.Instance.Reassign(this);
        }
    }

    private void InitRoot() {
        this.root = new GameObject(ROOT);
        this.root.transform.position = base.transform.position;
        this.root.transform.rotation = base.transform.rotation;
        this.root.transform.parent = base.transform;
    }

    public void AddRing(float distance, float length, int count) {
        // The root must exist before a NodeArc is built, since each node parents itself under the
        // child named ROOT.
        if (this.root == null) {
            this.InitRoot();
        }
        this.rings.Add(new NodeArc(distance, length, count, base.gameObject, this.angle, this.rings.Count));
    }

    private void OnDrawGizmosSelected() {
        if (!this.showGizmos || this.rings == null) {
            return;
        }
        Vector3 vector = this.cameraTransform.forward;
        vector.y = 0f;
        vector = vector.normalized;
        for (int i = 0; i < this.RingCount; i++) {
            Gizmos.color = Color.magenta;
            // Arc span is angle times ring length, matching NodeArc's layout.
            GizmosPlus.DrawArc(base.transform.position, vector, this.angle * this.rings[i].Length, this.rings[i].Distance);
            int ringNodes = this.GetNumRingNodes(i);
            for (int j = 0; j < ringNodes; j++) {
                Gizmos.color = Color.white;
                Vector3 vector2 = this.GetRingNodeTransform(i, j).position;
                Gizmos.DrawSphere(vector2, 0.25f);
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(base.transform.position, vector2);
            }
        }
    }
}
