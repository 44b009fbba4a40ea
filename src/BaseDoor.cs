/*
 * A door entity that turns about its yaw between a closed angle set and an open angle set, driven
 * by map keyvalues, player use, player touch and the Lock, Unlock, Open, Close and Toggle inputs.
 * Loading reads the lock flag and lock sound keys and adds an AudioSource, Precache fills blank
 * sound names with defaults chosen by BSP version, and Start places the door closed or open and
 * arms touch. Use, touch and the inputs only change toggleState or the lock flag, and Update does
 * the motion each frame and marks arrival. A chainstodoor name forwards use and touch to other
 * doors with that name.
 */
using S2U;
using System;
using UnityEngine;
[DECLARE_CLASS(typeof(BaseDoor), typeof(BaseToggle))]
public class BaseDoor : BaseToggle
{
    /// <summary>
    /// Bit values tested against the entity's spawnflags with HasSpawnFlags, so several can be set
    /// at once.
    /// </summary>
    [Flags]
    public enum BaseDoorEnums
    {
        STARTS_OPEN_OBSOLETE = 1 << 0,
        NON_SOLID_TO_PLAYER = 1 << 2,
        PASSABLE = 1 << 3,
        TOGGLE = 1 << 5,
        USE_OPENS = 1 << 8,
        NPCS_CANT = 1 << 9,
        PLAYER_TOUCH_OPENS = 1 << 10,
        STARTS_LOCKED = 1 << 11,
        DOOR_SILENT = 1 << 12,
    }
    
    /// <summary>
    /// When true, use and player touch fire OnLockedUse and play the locked sound instead of
    /// moving, and the Open and Toggle inputs do nothing; Close still works.
    /// </summary>
    public bool m_bLocked;

    #region Keys

    /// <summary>
    /// Only noise1, noise2 and the two lock sounds get defaults in Precache; the two close sounds
    /// are precached exactly as given.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_SOUNDNAME, "noise1")]
    string m_noiseMoving = "";
    [DEFINE_KEYFIELD(FIELD_SOUNDNAME, "noise2")]
    string m_noiseArrived = "";

    [DEFINE_KEYFIELD(FIELD_SOUNDNAME, "startclosesound")]
    string m_noiseMovingClosed = "";
    [DEFINE_KEYFIELD(FIELD_SOUNDNAME, "closesound")]
    string m_noiseArrivedClosed = "";

    /// <summary>
    /// Its locked and unlocked sound names are read in OnEntityLoaded; the sentence fields are not
    /// read in this class.
    /// </summary>
    public locksound_t m_ls = new locksound_t();

    [DEFINE_KEYFIELD(FIELD_FLOAT, "dmg")]
    public float dmg = 100;
    /// <summary>
    /// Turning rate: Update passes speed * Time.deltaTime as the yaw step each frame, so 100 at 50
    /// frames per second gives a step of 2.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_FLOAT, "speed")]
    public float speed = 100;

    /// <summary>
    /// When true, Start puts the door at m_vecPosition2 and marks it open.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_BOOLEAN, "spawnpos")]
    public bool spawnPos = false;

    /// <summary>
    /// Name of other doors to drive along with this one; an empty string turns chaining off.
    /// </summary>
    [DEFINE_KEYFIELD(FIELD_STRING, "chainstodoor")]
    public string chainstodoor = "";

    [DEFINE_KEYFIELD(FIELD_BOOLEAN, "forceclosed")]
    public bool forceClosed = false;

    [DEFINE_KEYFIELD(FIELD_BOOLEAN, "ignoredebris")]
    public bool ignoreDebris = false;
    #endregion
    #region Outputs
    [DEFINE_OUTPUT("OnLockedUse")]
    SourceOutput m_OnLockedUse;
    #endregion

    /// <summary>
    /// Set on a door only while another door's chain is driving it, so that its own ChainUse and
    /// ChainTouch return at once; without it two doors naming each other would call each other
    /// without end.
    /// </summary>
    bool chaining = false;

    /// <summary>
    /// Kept serialized so the component added during loading stays referenced; Spawn adds a new one
    /// if it is null.
    /// </summary>
    [SerializeField, HideInInspector]
    AudioSource doorSound;
    public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
    {
        base.OnEntityLoaded(loadedFromEditor, game, bspVersion);
        // Only sets the lock; a door already marked locked stays locked.
        if (HasSpawnFlags(BaseDoorEnums.STARTS_LOCKED))
            m_bLocked = true;
        // The lock sounds live on m_ls, so they are read by reference here rather than through a
        // field attribute.
        DEFINE_KEYFIELD_LAME(ref m_ls.sUnlockedSound, FIELD_SOUNDNAME, "unlocked_sound");
        DEFINE_KEYFIELD_LAME(ref m_ls.sLockedSound, FIELD_SOUNDNAME, "locked_sound");
        PrepareDoorSoundComponent();
    }
    public override void Precache(string game, int bspVersion)
    {
        base.Precache(game, bspVersion);
        // Subclasses that report a rotating door get the rotating set of default sounds.
        if (IsRotatingDoor())
        {
            // Each blank name gets a default: script sound names for bspVersion above 18, wave
            // file paths otherwise.
            SourceUtil.ValidateSoundName(ref m_noiseMoving, bspVersion > 18 ? "RotDoorSound.DefaultMove" : "doors/func_door_rotating/default_move.wav");
            SourceUtil.ValidateSoundName(ref m_noiseArrived, bspVersion > 18 ? "RotDoorSound.DefaultArrive" : "doors/func_door_rotating/default_stop.wav");
            SourceUtil.ValidateSoundName(ref m_ls.sLockedSound, bspVersion > 18 ? "RotDoorSound.DefaultLocked" : "doors/func_door_rotating/default_locked.wav");
            SourceUtil.ValidateSoundName(ref m_ls.sUnlockedSound, bspVersion > 18 ? "DoorSound.Null" : "common/null.wav");
        }
        else
        {
            SourceUtil.ValidateSoundName(ref m_noiseMoving, bspVersion > 18 ? "DoorSound.DefaultMove" : "doors/func_door/default_move.wav");
            SourceUtil.ValidateSoundName(ref m_noiseArrived, bspVersion > 18 ? "DoorSound.DefaultArrive" : "doors/func_door/default_stop.wav");
            SourceUtil.ValidateSoundName(ref m_ls.sLockedSound, bspVersion > 18 ? "DoorSound.DefaultLocked" : "doors/func_door/default_locked.wav");
            SourceUtil.ValidateSoundName(ref m_ls.sUnlockedSound, bspVersion > 18 ? "DoorSound.Null" : "common/null.wav");
        }

        // Below 19 the names are raw sound files, from 19 on they are script sounds, matching the
        // split used for the defaults above.
        if(bspVersion < 19)
        {
            PrecacheSound(m_noiseMoving);
            PrecacheSound(m_noiseArrived);
            PrecacheSound(m_noiseMovingClosed);
            PrecacheSound(m_noiseArrivedClosed);
            PrecacheSound(m_ls.sLockedSound);
            PrecacheSound(m_ls.sUnlockedSound);
        } else
        {
            PrecacheScriptSound(m_noiseMoving);
            PrecacheScriptSound(m_noiseArrived);
            PrecacheScriptSound(m_noiseMovingClosed);
            PrecacheScriptSound(m_noiseArrivedClosed);
            PrecacheScriptSound(m_ls.sLockedSound);
            PrecacheScriptSound(m_ls.sUnlockedSound);
        }
        
    }

    /// <summary>
    /// Returns false here; a subclass overrides it to pick the rotating defaults in Precache.
    /// </summary>
    public virtual bool IsRotatingDoor()
    {
        return false;
    }
    void PrepareDoorSoundComponent()
    {
        doorSound = gameObject.AddComponent<AudioSource>();
        // A spatialBlend of 1 makes the door sounds fully 3D, heard from the door's position.
        doorSound.spatialBlend = 1;
    }
    public override void Spawn()
    {
        base.Spawn();
        // Covers an instance whose load step did not add the component.
        if (doorSound == null)
            PrepareDoorSoundComponent();
        MeshCollider[] meshColls = GetComponentsInChildren<MeshCollider>();
        foreach(MeshCollider mesh in meshColls)
        {
            // Unity requires convex mesh colliders on a non-kinematic Rigidbody, which the next
            // step sets up.
            mesh.convex = true;
        }
        //allow for the door to move
        Rigidbody rigidBody = GetComponent<Rigidbody>();
        if(rigidBody != null)
        {
            rigidBody.isKinematic = false;
        }
    }

    public override void Start()
    {
        base.Start();

        // The closed angles are whatever rotation the door has when Start runs.
        m_vecPosition1 = transform.rotation.eulerAngles;

        // Either the spawnpos key or the obsolete starts-open flag starts the door open.
        if (spawnPos || HasSpawnFlags(BaseDoorEnums.STARTS_OPEN_OBSOLETE))
        {
            transform.eulerAngles = m_vecPosition2;
            toggleState = TOGGLE_STATE.TS_AT_TOP;
        }
        else
        {
            transform.eulerAngles = m_vecPosition1;
            toggleState = TOGGLE_STATE.TS_AT_BOTTOM;
        }

        SetTouch(DoorTouch);
    }

    public override void Update()
    {
        base.Update();
        // Touch is allowed again as soon as the door is at rest in either end state.
        if (allowTouch == false)
        {
            if (toggleState == TOGGLE_STATE.TS_AT_TOP || toggleState == TOGGLE_STATE.TS_AT_BOTTOM)
            {
                allowTouch = true;
            }
        }
            // Only the y angle moves; x and z are copied from the current rotation.
            if (toggleState == TOGGLE_STATE.TS_GOING_UP)
            {
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, MathUtils.MoveToValueEuler(transform.rotation.eulerAngles.y, m_vecPosition2.y, speed * Time.deltaTime), transform.eulerAngles.z);
                // Arrival is detected when the Euler angles equal the target angles; touch is
                // armed again at that point.
                if (transform.eulerAngles == m_vecPosition2)
                {
                    toggleState = TOGGLE_STATE.TS_AT_TOP;
                    SetTouch(DoorTouch);
                }
            } else if(toggleState == TOGGLE_STATE.TS_GOING_DOWN)
            {
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, MathUtils.MoveToValueEuler(transform.rotation.eulerAngles.y, m_vecPosition1.y, speed * Time.deltaTime), transform.eulerAngles.z);
                if (transform.eulerAngles == m_vecPosition1)
                {
                    toggleState = TOGGLE_STATE.TS_AT_BOTTOM;
                    SetTouch(DoorTouch);
                }
            }
    }

    #region Use

    /// <summary>
    /// Stores the activator, runs the chain, then decides from toggleState and spawnflags whether
    /// to activate.
    /// </summary>
    public override void Use(CBaseEntity pActivator = null, CBaseEntity pCaller = null, USE_TYPE useType = USE_TYPE.USE_TOGGLE, float value = 0)
    {
        base.Use(null, null);

        activator = pActivator;

        // Chaining runs before the player check below, so linked doors are used even when this
        // door ignores player use.
        if (chainstodoor != "")
            ChainUse();

        // A player activator does nothing unless the use-opens flag is set.
        if (activator != null && activator.isPlayer && !HasSpawnFlags(BaseDoorEnums.USE_OPENS))
            return;

        bool canActivate = false;

        // New rules let a closed or closing door open, and a toggle door also close while open or
        // opening; old rules only allow at bottom, or at top for toggle doors. Example: a
        // non-toggle door that is closing is ignored under old rules, but under new rules
        // DoorActivate sends it back up.
        if (HasSpawnFlags(func_door_rotating.FuncDoorRotatingSpawnflags.NEW_FUNC_DOOR_USE_RULES))
        {
            if(toggleState == TOGGLE_STATE.TS_AT_BOTTOM
            ||toggleState == TOGGLE_STATE.TS_GOING_DOWN
            ||(HasSpawnFlags(BaseDoorEnums.TOGGLE) && (toggleState == TOGGLE_STATE.TS_AT_TOP || toggleState == TOGGLE_STATE.TS_GOING_UP))){
                canActivate = true;
            }
        } else
        {
            if (toggleState == TOGGLE_STATE.TS_AT_BOTTOM || (HasSpawnFlags(BaseDoorEnums.TOGGLE)
            && toggleState == TOGGLE_STATE.TS_AT_TOP))
                canActivate = true;
        }
        if (canActivate)
        {
            // A locked door only fires OnLockedUse, plays its locked sound and does not move.
            if (m_bLocked == true)
            {
                m_OnLockedUse.FireOutput(pActivator, pCaller); //door is locked!
                PlayLockSounds(this, ref m_ls, true, false);
                return;
            }
            DoorActivate();
        }
    }

    /// <summary>
    /// Sets the activator and chains to linked doors before the flag, player and lock checks, so
    /// chained doors are touched even by non-players.
    /// </summary>
    public void DoorTouch(CBaseEntity collider)
    {
        activator = collider;
        if (chainstodoor != "")
            ChainTouch(collider);
        if (!HasSpawnFlags(BaseDoorEnums.PLAYER_TOUCH_OPENS))
            return;
        // Only players can open a door by touch.
        if (!collider.isPlayer)
            return;
        if (m_bLocked)
        {
            m_OnLockedUse.FireOutput(collider, collider);
            PlayLockSounds(this, ref m_ls, true, false);
            return;
        }
        // Touch is switched off once the door moves and armed again when it comes to rest.
        if (DoorActivate())
            SetTouch(null);
    }

    /// <summary>
    /// Uses every linked door in turn: the loop passes the previous match back in to continue the
    /// search until it returns null.
    /// </summary>
    void ChainUse()
    {
        if (chaining)
            return;
        CBaseEntity target = null;
        while ((target = SourceEntitySystem.FindEntityByName(target, chainstodoor)) != null)
        {
            BaseDoor door = target as BaseDoor;
            if (door != null)
            {
                // The flag stays set only for the length of the call, so the target does not chain
                // back to this door.
                door.SetChaining(true);
                {
                    door.Use(activator);
                }
                door.SetChaining(false);
            }
        }
    }

    /// <summary>
    /// Chaining for Touch
    /// </summary>
    void ChainTouch(CBaseEntity pOther)
    {
        if (chaining)
            return;
        CBaseEntity target = null;
        while ((target = SourceEntitySystem.FindEntityByName(target, chainstodoor)) != null)
        {
            BaseDoor door = target as BaseDoor;
            if (door != null)
            {
                door.SetChaining(true);
                {
                    // activator was set to the toucher in DoorTouch just before this runs, so it
                    // is the same entity as pOther.
                    door.Touch(activator);
                }
                door.SetChaining(false);
            }
        }
    }

    void SetChaining(bool chaining)
    {
        this.chaining = chaining;
    }
#endregion
    /// <summary>
    /// Does nothing for doors with the silent flag; otherwise plays the locked or the unlocked
    /// sound. The sound always plays through this door's own AudioSource; pEdict is used only for
    /// the silent check.
    /// </summary>
    public void PlayLockSounds(CBaseEntity pEdict, ref locksound_t pls, bool bLocked, bool bButton)
    {
        if (pEdict.HasSpawnFlags(BaseDoor.BaseDoorEnums.DOOR_SILENT))
            return;

        if (bLocked)
        {
            bool blockSound = pls.sLockedSound != null;
            bool lockSentence = pls.sLockedSentence != null;

            if (blockSound)
            {
                doorSound.PlayOneShot(SourceAudio.GetSound(pls.sLockedSound));
            }
        }
        else if (pls.sUnlockedSound != null)
            doorSound.PlayOneShot(SourceAudio.GetSound(pls.sUnlockedSound));
    }


    /// <summary>
    /// Always returns true, so DoorTouch always turns touch off after calling it. Example: a toggle
    /// door at top goes down with no sound; a non-toggle door at top plays the unlocked sound and
    /// stays put.
    /// </summary>
    public bool DoorActivate()
    {
        // Toggle doors that are fully open close; anything else opens unless it is already open or
        // opening.
        if (HasSpawnFlags(BaseDoorEnums.TOGGLE) && toggleState == TOGGLE_STATE.TS_AT_TOP)
            DoorGoDown();
        else
        {
            PlayLockSounds(this, ref m_ls, false, false);
            if (toggleState != TOGGLE_STATE.TS_AT_TOP && toggleState != TOGGLE_STATE.TS_GOING_UP)
                DoorGoUp();
        }
        return true;
    }
    /// <summary>
    /// Only sets the state; Update turns the door toward m_vecPosition2.
    /// </summary>
    public void DoorGoUp()
    {
        toggleState = TOGGLE_STATE.TS_GOING_UP;
    }
    public void DoorGoDown()
    {
        toggleState = TOGGLE_STATE.TS_GOING_DOWN;
    }
    #region Inputs
    /// <summary>
    /// Lock the door.
    /// </summary>
    public void Lock()
    {
        m_bLocked = true;
    }
    public void Unlock()
    {
        m_bLocked = false;
    }
    [DEFINE_INPUTFUNC(FIELD_VOID, "Lock")]
    void InputLock(inputdata_t data)
    {
        Lock();
    }
    [DEFINE_INPUTFUNC(FIELD_VOID, "Unlock")]
    void InputUnlock(inputdata_t data)
    {
        Unlock();
    }
    [DEFINE_INPUTFUNC(FIELD_VOID,"Open")]
    public void InputOpen(inputdata_t data)
    {
        // A door already open or opening is left alone, so the lock is only checked when it would
        // move.
        if (toggleState != TOGGLE_STATE.TS_AT_TOP && toggleState != TOGGLE_STATE.TS_GOING_UP)
        {
            if (m_bLocked == true)
                return;
            PlayLockSounds(this, ref m_ls, false, false);
            DoorGoUp();
        }
    }
    [DEFINE_INPUTFUNC(FIELD_VOID, "Close")]
    public void InputClose(inputdata_t data)
    {
        // Closing ignores the lock.
        if (toggleState != TOGGLE_STATE.TS_AT_BOTTOM)
            DoorGoDown();
    }
    [DEFINE_INPUTFUNC(FIELD_VOID, "Toggle")]
    public void InputToggle(inputdata_t data)
    {
        // Toggling only acts on a door at rest; a moving door ignores it.
        if (m_bLocked) //we're locked
            return;
        if (toggleState == TOGGLE_STATE.TS_AT_BOTTOM)
            DoorGoUp();
        else if (toggleState == TOGGLE_STATE.TS_AT_TOP)
            DoorGoDown();
    }
    #endregion

}
