/*
 * Lays out one ring of node objects on a horizontal arc around a parent object. The constructor
 * creates a named GameObject per node, then UpdateNodePositions spreads them evenly, turns each
 * toward the parent and moves it under the parent's root child. Positions are set only once, at
 * construction.
 */
using ZALVITIA;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class NodeArc {
    private float distance;
    private float length;
    private int count;

    public NodeArc.Node[] nodes;

    private GameObject parent;

    public NodeArc(float _distance, float _length, int _count, GameObject _parent, float angle, int ringIndex) {
        this.count = _count;
        this.distance = _distance;
        this.length = _length;
        this.parent = _parent;
        // A non-positive count leaves nodes null and creates no objects, while Count still reports
        // the given value.
        if (this.count <= 0) {
            this.nodes = null;
            return;
        }
        this.nodes = new NodeArc.Node[count];
        for (int i = 0; i < this.count; i++) {
            // Names are 1-based, so ring 0, node 0 becomes "n1_1".
            this.nodes[i] = new Node(i + 1, ringIndex + 1, this);
        }
        // Vector3.forward is the world axis, so the parent's rotation plays no part in the layout.
        this.UpdateNodePositions(_parent.transform.position, Vector3.forward, angle);
    }

    public float Distance {
        get {
            return this.distance;
        }
    }

    public float Length {
        get {
            return this.length;
        }
    }

    public int Count {
        get {
            return this.count;
        }
    }

    private void UpdateNodePositions(Vector3 center, Vector3 dir, float angle) {
        if (this.count <= 0) {
            return;
        }
        if (this.nodes == null) {
            if (Debug.isDebugBuild) {
                Debug.LogError("Enemy positioning array is null, but this ring still has a non-zero node count");
            }
            return;
        }
        if (this.nodes.Length != this.count) {
            if (Debug.isDebugBuild) {
                Debug.LogError(string.Concat(new object[]
				{
					"Enemy positioning array is ",
					this.nodes.Length,
					" long, but this ring still has ",
					this.count,
					" nodes"
				}));
            }
            return;
        }
        // Total span is angle*length degrees, starting at -span/2 about Y and stepping
        // span/(count-1), so the ends land at ±span/2; e.g. angle 90, length 1, count 3 gives -45,
        // 0, 45. With one node the step is never applied, so that node sits at -span/2.
        angle *= this.length;
        Quaternion rotation = Quaternion.Euler(0f, -angle / 2f, 0f);
        Quaternion rotation2;
        if (this.count == 1) {
            rotation2 = Quaternion.Euler(0f, angle * 0.5f, 0f);
        } else {
            rotation2 = Quaternion.Euler(0f, angle / (float)(this.count - 1), 0f);
        }
        // Start vector is dir scaled to the ring radius and rotated to the first edge of the arc.
        Vector3 direction = rotation * (dir * this.distance);
        for (int i = 0; i < this.count; i++) {
            this.nodes[i].Init(center + direction, this.parent.transform);
            direction = rotation2 * direction;
        }
    }

    public class Node {
        private GameObject go;

        private string path;

        public Node(int index, int ringIndex, NodeArc parent) {
            // The name forms the lookup path, so it must stay in step with EnemyPositioning.ROOT
            // and GetRingNodeTransform.
            this.go = new GameObject("n" + ringIndex + "_" + index);
            this.path = EnemyPositioning.ROOT + "/" + this.go.name;
        }

        public string Path {
            get {
                return this.path;
            }
        }

        public void Init(Vector3 position, Transform parent) {
            // World position is set first, then the node faces the parent and is reparented under
            // its root child; assigning transform.parent keeps the world position.
            this.go.transform.position = position;
            this.go.transform.LookAt(parent);
            this.go.transform.parent = parent.FindChild(EnemyPositioning.ROOT);
        }
    }
}
