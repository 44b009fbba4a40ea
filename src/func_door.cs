/*
 * Registers the map class "func_door" as an entity that holds door settings such as sounds, lock
 * sentences and block damage, and at Start reads its movement direction from the "movedir" key.
 */
using UnityEngine;
using S2U;

[LINK_ENTITY_TO_CLASS("func_door", typeof(func_door))]
public class func_door : CBaseEntity
{
	/// <summary>
	/// Stays Vector3.zero until Start, which replaces it with the parsed "movedir" value.
	/// </summary>
	public Vector3 m_vecMoveDir	= Vector3.zero;
    public string m_bLockedSentence = "";
	public string m_bUnlockedSentence = "";
	public bool m_bLocked;
	public string m_NoiseMoving = "";
	public string m_NoiseArrived = "";
    public string m_NoiseMovingClosed = "";
    public string m_NoiseArrivedClosed = "";
    public float m_flWaveHeight;
    public float m_flBlockDamage;
    public bool m_bForceClosed;
    public bool m_bDoorGroup;
    public string m_ChainTarget = "";
    public Vector3 m_eSpawnPosition = Vector3.zero;
    public bool m_bLoopMoveSound;
    public bool m_bIgnoreDebris;

    public override void Start()
    {
        // The base Start runs before the move direction is read.
        base.Start();
        // Get door travel info, if it wasn't overridden via keyvalues
        m_vecMoveDir = ConvertUtils.StringToVector(GetKeyValue("movedir"));
    }
}
