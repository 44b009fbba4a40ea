/*
 * Node of a path graph linked through map key values. Link resolves the target key to the next
 * node and the altpath key to an alternate node, and points each found node's back link at this
 * one. It does its work at most once. GetNext and GetPrevious choose the alternate over the normal
 * link by the ALTERNATE and ALTREVERSE spawn flags, which the alternate-path inputs change at run
 * time. Editor gizmos draw the node and its forward links.
 */
using UnityEngine;
using System;
using S2U;


[LINK_ENTITY_TO_CLASS("path_track", typeof(path_track))]
public class path_track : CBaseEntity
{

    [Flags]
    public enum PathTrackEnums
    {
        /// <summary>
        /// In this class only ALTERNATE and ALTREVERSE are tested.
        /// </summary>
        SF_PATH_DISABLED = 0x00000001,
        SF_PATH_ALTREVERSE = 0x00000004,
        SF_PATH_DISABLE_TRAIN = 0x00000008,
        SF_PATH_TELEPORT = 0x00000010,
        SF_PATH_UPHILL = 0x00000020,
        SF_PATH_DOWNHILL = 0x00000040,
        SF_PATH_ALTERNATE = 0x00008000,
    };

    /// <summary>
    /// Guards Link so lookups and back-link writes happen once; it turns true even when no link was
    /// found.
    /// </summary>
    private bool linksLoaded;

    public override void Start()
    {
        base.Start();
        // Named nodes link at Start; a node whose targetName is null links on its first GetNext
        // call instead.
        if (targetName != null)
            Link();
    }

    // Linked tracks
    public path_track m_pprevious;
    public path_track m_pnext;
    /// <summary>
    /// Alternate node, returned by GetNext or GetPrevious only while ALTERNATE is set.
    /// </summary>
    public path_track m_paltpath;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "speed")]
    public float m_speed;

    // Fire on pass by
    [DEFINE_OUTPUT("OnPass")]
    private SourceOutput m_OnPass;
    // Fire on teleport
    [DEFINE_OUTPUT("OnTeleport")]
    private SourceOutput m_OnTeleport;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "orientationtype")]
    public int m_orientationType = 1;



    void OnDrawGizmos()
    {
        Gizmos.DrawCube(transform.position, Vector3.one);

        // Only forward links are drawn; back links via m_pprevious are not.
        if (m_pnext != null)
        {
            Debug.DrawLine(transform.position, m_pnext.transform.position);
        }

        if (m_paltpath != null)
        {
            Debug.DrawLine(transform.position, m_paltpath.transform.position);
        }
    }

    //------------------------------------------------------------------------------
    // Purpose: Connect track links based on my target name.
    //------------------------------------------------------------------------------
    public void Link()
    {
        if (linksLoaded)
            return;

        CBaseEntity pentTarget = null;

        if (GetKeyValue("target") != "")
        {
            // Find next in sequence
            pentTarget = SourceEntitySystem.FindEntityByName(null, this.GetKeyValue("target"), null, null);

            // A self-reference is logged and dropped, so a node never becomes its own next node.
            if (pentTarget == this)
            {
                Debug.LogWarning("ERROR: path_track " + pentTarget.targetName + " refers to itself as a target!");
            }
            else
            {
                // The as-cast yields null when the name finds nothing or finds a non-path_track,
                // so m_pnext is cleared and no back link is set.
                m_pnext = pentTarget as path_track;
                if (m_pnext != null)
                {
                    // A node's back link is overwritten by whichever node links to it last,
                    // through target or altpath.
                    m_pnext.SetPrevious(this);
                }
            }
        }

        if (GetKeyValue("altpath") != "")
        {
            pentTarget = SourceEntitySystem.FindEntityByName(null, this.GetKeyValue("altpath"), null, null);

            // Unlike target, an altpath that finds no entity leaves m_paltpath as it was.
            if (pentTarget != null)
            {
                m_paltpath = pentTarget as path_track;
                if (m_paltpath != null)
                {
                    m_paltpath.SetPrevious(this);		// Assume linkage goes both ways for alternate paths
                }
            }
        }

        // Set even if nothing resolved, so names that failed are not looked up again.
        linksLoaded = true;
    }

    public void SetPrevious(path_track previous)
    {
        m_pprevious = previous;
    }


    // Returns next target in the sequence
    public path_track GetNext()
    {
        if (!linksLoaded && targetName != "")
        {
            Link();
        }

        // With ALTERNATE set and ALTREVERSE clear, forward travel takes the alternate; otherwise
        // m_pnext. The truth test on m_paltpath uses Unity's object check, so a destroyed node
        // counts as absent.
        if (m_paltpath && HasSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE) && !HasSpawnFlags(PathTrackEnums.SF_PATH_ALTREVERSE))
            return m_paltpath;
        return m_pnext;
    }


    public path_track GetPrevious()
    {
        // The alternate wins going backward only with ALTERNATE and ALTREVERSE both set.
        if (m_paltpath && HasSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE) && HasSpawnFlags(PathTrackEnums.SF_PATH_ALTREVERSE))
            return m_paltpath;
        // m_pprevious is set only by another node's Link; this method never runs Link itself.
        return m_pprevious;
    }

    //------------------------------------------------------------------------------
    // Purpose: Disable alternate path.
    //------------------------------------------------------------------------------
    private void DisableAlternatePath()
    {
        // Without an alternate node, the flag is left as it is.
        if (m_paltpath)
        {
            RemoveSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE);
        }
    }

    //------------------------------------------------------------------------------
    // Purpose: Enable alternate path.
    //------------------------------------------------------------------------------
    private void EnableAlternatePath()
    {
        if (m_paltpath)
        {
            AddSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE);
        }
    }

    //------------------------------------------------------------------------------
    // Purpose: Toggle alternate path.
    //------------------------------------------------------------------------------
    private void ToggleAlternatePath()
    {
        // Unlike Enable and Disable, toggling ignores whether an alternate node exists; GetNext
        // then still returns m_pnext.
        if (HasSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE))
        {
            RemoveSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE);
        }
        else
        {
            AddSpawnFlags(PathTrackEnums.SF_PATH_ALTERNATE);
        }
    }

    //------------------------------------------------------------------------------
    // Purpose: Inputs
    //------------------------------------------------------------------------------
    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "InPass")]
    private void InputPass(inputdata_t inputdata)
    {
        // Fires with no activator, whatever entity sent InPass.
        m_OnPass.FireOutput(null, this);
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "InTeleport")]
    private void InputTeleport(inputdata_t inputdata)
    {
        m_OnTeleport.FireOutput(null, this);
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "ToggleAlternatePath")]
    private void InputToggleAlternatePath(inputdata_t inputdata)
    {
        ToggleAlternatePath();
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "EnableAlternatePath")]
    private void InputEnableAlternatePath(inputdata_t inputdata)
    {
        EnableAlternatePath();
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "DisableAlternatePath")]
    private void InputDisableAlternatePath(inputdata_t inputdata)
    {
        DisableAlternatePath();
    }

}
