using System;
using UnityEngine;

[S2U.LINK_ENTITY_TO_CLASS("func_door_rotating", typeof(func_door_rotating))]
public class func_door_rotating : BaseDoor
{
	[System.Flags]
	public enum FuncDoorRotatingSpawnflags
	{
		REVERSE_DIR			= 2,
		ONE_WAY				= 16,
		X_AXIS				= 64,
		Y_AXIS				= 128,

		NEW_FUNC_DOOR_USE_RULES	= (1<<16),
	};

	public override bool IsRotatingDoor() { return true; }

	public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion) {
		base.OnEntityLoaded( loadedFromEditor, game, bspVersion );
        // The distance is negated when loaded, so a map value of 90 becomes -90.
        distance = -int.Parse(GetKeyValue("distance"));
    }


	[S2U.DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "distance")]	// angle to open
	public int distance = 90;

	public override void Start()
	{
		// The reverse flag flips the sign again, so 90 in the map with this flag gives +90.
		if ( HasSpawnFlags( FuncDoorRotatingSpawnflags.REVERSE_DIR ) )
			distance *= -1;

		// Only the Y angle is replaced: the placed yaw plus the distance, wrapped into 0..360 as the
		// door's angles read back.
		m_vecPosition2 = new Vector3(transform.eulerAngles.x, Mathf.Repeat(transform.eulerAngles.y + distance, 360f), transform.eulerAngles.z);

		// m_vecPosition2 must be set before the base Start runs.
		base.Start();
	}

    public bool opening = false;
}
