/*
 * Moves a marker along a linked chain of path nodes on behalf of its parent object. Each frame the
 * marker sits at the parent's horizontal position, faces the next node, and advances once the
 * parent has passed that node along the current segment. Following begins at a synthetic StartNode
 * placed at the parent, so the first segment runs from the parent to the first node in either
 * direction. Progress is reported upwards through followPath, arrivedAtNode and reachedEndOfPath
 * messages. The path ends when the next node in the travel direction is null.
 */
using UnityEngine;

/// <summary>
/// First node whose Prev and Next both return the path's start and ignore assignment, and whose
/// transform is the follower's parent, so either travel direction heads to the start first.
/// </summary>
public class StartNode : IPathNode
{
    public IPathNode startOfPath;
    public Transform follower;

    public IPathNode Prev {
        get { return startOfPath; }
        set { }
    }

    public IPathNode Next {
        get { return startOfPath; }
        set { }
    }

    public Transform getTransform() {
        return follower;
    }

    public float getAIWaitTime() {
        return 0f;
    }

    public string Name {
        get {
            return "Start Node";
        }
    }
}

[AddComponentMenu("Characters/Path Follower")]
public class PathFollower : MonoBehaviour
{
    public AIWrapMode AIwrapMode;

    private bool following = false;
    private bool backwards = false;
    /// <summary>
    /// The node the current segment starts from. The target is its Next, or its Prev when moving
    /// backwards.
    /// </summary>
    private IPathNode node = null;

    /// <summary>
    /// Cached position of node, the start point of the current segment.
    /// </summary>
    private Vector3 nodePosition;
    private StartNode startNode = new StartNode();

    public bool Backwards {
        get { return backwards; }
    }

    public IPathNode Node {
        get { return node; }
    }

    // Use this for initialization
    void Start() {
        following = false;
        backwards = false;
        node = null;

        // The parent is the object being guided; Update and Follow read its position.
        if(transform.parent == null)
            if(Debug.isDebugBuild)
                Debug.LogError("A PathFollower ('" + name + "' must have a parent");
    }

    // Update is called once per frame
    void Update () {
        if(following) {
            IPathNode target = getTarget();
            if(target == null) {
                following = false;
                gameObject.SendMessageUpwards("reachedEndOfPath", this, SendMessageOptions.DontRequireReceiver);
                return;
            }

            // Height follows the target node, while x and z follow the parent.
            transform.position = new Vector3(transform.parent.position.x, target.getTransform().position.y, transform.parent.position.z);
            transform.LookAt(target.getTransform());

            Vector3 dirNode = target.getTransform().position - nodePosition;
            dirNode.y = 0;
            Vector3 dirParentNode = transform.parent.position - nodePosition;
            dirParentNode.y = 0;

            // True once the parent's projection onto the flat segment goes beyond the target. With
            // the node at the origin, the target at (10,0,0) and the parent at (11,0,2), this
            // gives 110 > 100.
            if(Vector3.Dot(dirParentNode, dirNode) > dirNode.sqrMagnitude) {
                // We've reached the end of the section, so move to the next section
                ChangeNode(target);
            }
        }
    }

    private IPathNode getTarget() {
        // Callers must make sure node is set.
        if(backwards)
            return node.Prev;
        else
            return node.Next;
    }

    public void Follow(IPathNode startOfPath, bool _backwards) {
        // A second Follow while already following is ignored; Unfollow first to switch paths.
        if(following)
            return;

        following = true;

        startNode.startOfPath = startOfPath;
        startNode.follower = transform.parent;
        node = startNode;
        backwards = _backwards;
        // The follower snaps to the parent, because the start node's transform is the parent.
        nodePosition = node.getTransform().position;
        transform.position = nodePosition;

        IPathNode target = getTarget();
        if(target != null) {
            transform.LookAt(target.getTransform());
            // followPath is sent only when the path has a first node.
            gameObject.SendMessageUpwards("followPath", transform, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Unfollow() {
        following = false;
        node = null;
    }

    public Vector3? EndVector {
        get {
            if(node == null) {
                // Without a node the direction is undefined, so following is also cleared.
                following = false;
                return null;
            }

            IPathNode oldNode;

	        if(backwards)
		        oldNode = node.Next;
	        else
		        oldNode = node.Prev;

            // Unit vector of the segment that ends at the current node, measured along the travel
            // direction.
            return (node.getTransform().position - oldNode.getTransform().position).normalized;
        }
    }

    public void FacingFlip() {
        if(following) {
            // Advances to the current target and then reverses direction, so the follower heads
            // back along the chain. A null target ends following.
            ChangeNode(getTarget());
            backwards = !backwards;
        }
    }

    private void ChangeNode(IPathNode newNode) {
        if(newNode == null) {
            Unfollow();
            return;
        }

        // arrivedAtNode is sent before the transform check, so listeners hear it even if following
        // then stops.
        gameObject.SendMessageUpwards("arrivedAtNode", newNode, SendMessageOptions.DontRequireReceiver);

        node = newNode;

        Transform nodeTransform = node.getTransform();

        if(nodeTransform == null) {
            Unfollow();
            return;
        }

        nodePosition = nodeTransform.position;
        transform.position = nodePosition;

        IPathNode target = getTarget();
        if(target != null) {
            transform.LookAt(target.getTransform());
        }
    }

	// Draw the node path in editor
	void OnDrawGizmos() {
        if(following) {
            IPathNode target = getTarget();

            if(target != null) {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(target.getTransform().position, nodePosition);

                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(transform.position, nodePosition);
            }
        }
    }
}
