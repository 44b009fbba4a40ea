/*
 * Moves a train along a chain of path_track nodes. Start teleports it to the node named by its
 * target. While moving, each Update steps toward the current node at the train's speed, holding it
 * m_height above the node. On arrival it sends the node InPass, takes a nonzero node speed and
 * heads on to the next node.
 */
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("func_tracktrain", typeof(func_tracktrain))]
public class func_tracktrain : BaseTrain {

    private float m_flUnmodifiedDesiredSpeed;

#region models
    bool fixRotationsDoOnce = false;
    /// <summary>
    /// Turns every child 90 degrees back about Y, once, the first time the train steps toward a
    /// node.
    /// </summary>
    void FixRotations() {
        fixRotationsDoOnce = true;
        foreach (Transform child in transform) {
            var rot = child.rotation;
            rot.eulerAngles -= new Vector3(0, 90f, 0f);
            child.rotation = rot;
        }
    }
#endregion

    public override void Start() {
        base.Start();

        var firstNodeName = m_TargetDestination;
        var firstNode = SourceEntitySystem.FindEntityByName(null, firstNodeName);

        if (firstNode != null && firstNode is path_track) {
            TeleportToPathTrack(firstNode as path_track);
        }
    }

    void Update() {

        // Speed is truncated to an int of source units before conversion, so a speed of 99.9 is
        // treated as 99.
        float currentSpeed = MathUtils.SourceUnitsToMS((int)m_speed); //MS
        
        if (!m_moving) {
            return;
        }

        if (m_curTrack != null) {

            // The train's origin sits m_height above the track, so the height is taken off before
            // measuring. Within 0.2 units the train counts as arrived and does not move further
            // this frame.
            float distance = Vector3.Distance(transform.position - GetHeightVector(), m_curTrack.transform.position);

            if (distance < 0.2f) {
                ArriveAtNode(m_curTrack);
                return;
            }

            var dest = Vector3.MoveTowards(transform.position, m_curTrack.transform.position + GetHeightVector(), currentSpeed * Time.deltaTime);

            if (!fixRotationsDoOnce) {
                FixRotations();
            }
            // The train looks at the node at its height, so it stays level between level nodes.
            transform.LookAt(m_curTrack.transform.position + GetHeightVector());
            transform.position = dest;
        }
    }

    public void ArriveAtNode(path_track node) {
        node.AcceptInput("InPass", this, this);

        if (node.HasSpawnFlags(path_track.PathTrackEnums.SF_PATH_DISABLE_TRAIN)) {
            AddSpawnFlags(BaseTrain.BaseTrainEnums.NO_USER_CONTROL);
        }

        // A node speed of zero keeps the current speed.
        if (node.m_speed != 0) {
            SetSpeed(node.m_speed);
        }

        // When the node has no next node, m_curTrack becomes null and Update stops stepping,
        // although m_moving stays true.
        m_curTrack = m_curTrack.GetNext();
        if (m_curTrack != null) {
            m_moving = true;
        }
    }

    Vector3 GetHeightVector() {
        // m_height is in source units and is scaled to world units by SourceEngine.sourceUnit.
        return new Vector3(0, m_height * SourceEngine.sourceUnit, 0);
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_STRING, "TeleportToPathTrack")]
    public void InputTeleportToPathTrack(inputdata_t inputdata) {
        var teleportTargetName = inputdata.value.String;
        var teleportDest = SourceEntitySystem.FindEntityByName(null, teleportTargetName);

        // An entity of that name that is not a path_track is passed over.
        if (teleportDest is path_track) {
            TeleportToPathTrack(teleportDest as path_track);
        }
    }

    public void TeleportToPathTrack(path_track teleportTarget) {
        transform.position = teleportTarget.transform.position + GetHeightVector();

        teleportTarget.AcceptInput("InTeleport", this, this);

        // The train is placed on the target itself and then heads for the node after it.
        m_curTrack = teleportTarget.GetNext();

        if (teleportTarget.m_speed != 0) {
            SetSpeed(teleportTarget.m_speed);
        }

        if (m_curTrack != null) {
            m_moving = true;
        }
    }
}
