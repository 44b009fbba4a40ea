/*
 * Implements the base entity that maps Source-style map entities onto Unity objects: keyvalues,
 * reflected keyfields, named inputs and outputs, think timing, touch and use callbacks, damage,
 * spawn flags, models, collision and sound channels. Awake registers the entity with
 * SourceEntitySystem, fetches the keyfield, output and input tables for the runtime type, fills
 * null output fields and precaches; Start then runs Spawn and Activate and resolves the parent by
 * name. Adds and replacements in the keyvalues dictionary flow through _KeyValue into SetKeyField,
 * which converts the string and writes every field tagged with that key. Inputs arrive through
 * AcceptInput or FireInput, which look up a reflected method by name and invoke it with an
 * inputdata_t. Update fires the think callback once per scheduled time, and Unity trigger and
 * collision messages become StartTouch, Touch and EndTouch calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using System.Collections.Specialized;
using System.Globalization;

namespace S2U
{
    public class CBaseEntity : MonoBehaviour
    {
        /// <summary>
        /// Stored as an int in m_takeDamage; OnTakeDamage tests only DAMAGE_NO and
        /// DAMAGE_EVENTS_ONLY, so any other value, DAMAGE_YES or DAMAGE_AIM, lets health drop.
        /// </summary>
        public enum TakeDamageSettings
        {
            DAMAGE_NO = 0,
            DAMAGE_EVENTS_ONLY,
            DAMAGE_YES,
            DAMAGE_AIM
        }

        /// <summary>
        /// Filled from the "targetname" keyvalue; when it is not empty, OnEntityLoaded uses it as
        /// entityName and as the GameObject name.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "targetname")]
        public string targetName = "";

        private string _entityName;
        /// <summary>
        /// The private setter is used in two places: Awake, from the class-name lookup, and
        /// OnEntityLoaded, from targetName or else className.
        /// </summary>
        public string entityName
        {
            get
            {
                return _entityName;
            }
            private set
            {
                _entityName = value;
            }
        }

        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "classname")]
        public string className = "";

        /// <summary>
        /// Awake reuses an existing Rigidbody or adds one; the velocity, angular velocity and
        /// kinematic helpers below all act on it.
        /// </summary>
        [HideInInspector] public Rigidbody physicsComponent;
        /// <summary>
        /// Start falls back to the entity's own GameObject; ClearModel destroys this only when it
        /// is a separate object, so a model change never destroys the entity itself.
        /// </summary>
        [HideInInspector] public GameObject entityModel;

        /// <summary>
        /// Set by SetUse and invoked by Use; while null, Use does nothing.
        /// </summary>
        private Action<CBaseEntity, CBaseEntity, USE_TYPE, float> useCallback;
        /// <summary>
        /// Awake clears this through SetTouch(null); Touch invokes it for each stay contact once a
        /// subclass sets it.
        /// </summary>
        public Action<CBaseEntity> touchCallback;
        /// <summary>
        /// Awake points this at the virtual Think; Update calls it when nextThink is reached, and a
        /// null value stops all thinking.
        /// </summary>
        public Action thinkCallback;

        /// <summary>
        /// Keyed by output name; AddOutput fills it at runtime and LoadOutputs copies its entries
        /// into the matching output fields.
        /// </summary>
        public Dictionary<string, SourceOutput> entityOutputs = new Dictionary<string, SourceOutput>();
        /// <summary>
        /// Maps each output name to the fields tagged with it, as returned by
        /// SourceEntitySystem.ReturnEntityOutputs for the runtime type.
        /// </summary>
        private Dictionary<string, List<FieldInfo>> linkedEntityOutputs = new Dictionary<string, List<FieldInfo>>();
        /// <summary>
        /// Replaced in Awake by the reflected input table for the runtime type; FireInput resolves
        /// input names here.
        /// </summary>
        public Dictionary<string, SourceInputFunc> inputFunctions = new Dictionary<string, SourceInputFunc>();

        //The keyword "input" is conflicting with the Unity input system, so we have to use another term - the raw name "inputs" is used in its IO documentation so this doesn't matter
        public Dictionary<string, SourceInputFunc> inputs = new Dictionary<string, SourceInputFunc>();

        /// <summary>
        /// Key name to declared field type and tagged fields; SetKeyField ignores keys missing from
        /// this table unless the caller says they exist.
        /// </summary>
        public Dictionary<string, SourceKeyField> keyfields = new Dictionary<string, SourceKeyField>();

        /// <summary>
        /// One AudioSource per channel id, created on first request by CreateEmitChannel and
        /// parented to this entity.
        /// </summary>
        private Dictionary<int, AudioSource> emitChannels = new Dictionary<int, AudioSource>();
        /// <summary>
        /// Raw string keyvalues; Awake subscribes _KeyValue to its change event so added and
        /// replaced keys update the tagged fields.
        /// </summary>
        public SerializableDictionary<string, string> keyvalues = new SerializableDictionary<string, string>();

        //ENTITY ID AND INDEX
        //BECAUSE, UNLIKE SOURCE ENGINE, WE USE REFERENCES INSTEAD OF ONLY USING IDs TO TAKE USE OF A LIST OF ENTITIES
        public int entityIndex
        {
            get
            {
                // Computed on each read from the shared entity list rather than stored, so it
                // follows changes to that list.
                return SourceEntitySystem.entitiesList.IndexOf(this);
            }
        }

        public bool allowTouch = true;
        public bool allowUse = true;

        /// <summary>
        /// Holds one of the LIFE_ constants below; isAlive is true only for LIFE_ALIVE, and
        /// EventKilled sets LIFE_DEAD.
        /// </summary>
        public int m_lifeState;
        public const int LIFE_ALIVE = 0;
        public const int LIFE_DYING = 1;
        public const int LIFE_DEAD = 2;
        public const int LIFE_RESPAWNABLE = 3;
        public const int LIFE_DISCARDBODY = 4;

        /// <summary>
        /// A TakeDamageSettings value as int; its default of 0 is DAMAGE_NO, so damage is ignored
        /// until something raises it.
        /// </summary>
        public int m_takeDamage;
        /// <summary>
        /// Start raises this to health when health starts higher, so an entity spawned with health
        /// 50 and maxHealth 0 ends with maxHealth 50.
        /// </summary>
        [HideInInspector]
        public float maxHealth;
        /// <summary>
        /// Filled from the "health" keyvalue as a float, while GetHealth and TakeHealth work in
        /// whole numbers.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "health")] public float health;

        /// <summary>
        /// Bit mask read from the "spawnflags" keyvalue and managed through the spawn flag methods
        /// below.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "spawnflags")]
        private int m_flags;

        /// <summary>
        /// Read from "origin" and applied to transform.position in OnEntityLoaded.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_POSITION_VECTOR, "origin")]
        private SourceVector3 m_origin;
        /// <summary>
        /// Read from "angles"; OnEntityLoaded negates its x and y before applying them as Euler
        /// angles, but only when that keyvalue exists.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_VECTOR, "angles")]
        private Vector3 m_angles;
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "pitch")]
        private float m_pitch;
        /// <summary>
        /// Resolved by name in Start; the entity is parented to the match, if one is found.
        /// </summary>
        [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "parentname")]
        private string m_parent;

        /// <summary>
        /// Awake gives each of the four user outputs a SourceOutput when null, and the FireUser1 to
        /// FireUser4 inputs fire them with this entity as caller.
        /// </summary>
        [DEFINE_OUTPUT("OnUser1")]
        private SourceOutput m_OnUser1;

        [DEFINE_OUTPUT("OnUser2")]
        private SourceOutput m_OnUser2;

        [DEFINE_OUTPUT("OnUser3")]
        private SourceOutput m_OnUser3;

        [DEFINE_OUTPUT("OnUser4")]
        private SourceOutput m_OnUser4;

        /// <summary>
        /// Both start at -1; Update fires only when nextThink is zero or more and Time.time has
        /// reached it, then resets nextThink to -1 so each schedule fires once.
        /// </summary>
        private float lastThink = -1f;
        private float nextThink = -1f;
        //How much time passed between the last two thinks
        private float thinkDelta;
        /// <summary>
        /// A nextThink of -1 fails Update's nextThink &gt;= 0 test, so passing this to SetNextThink
        /// cancels thinking until a new time is given.
        /// </summary>
        public const float CLIENT_THINK_NEVER = -1f;
        /// <summary>
        /// Just past the current time, so SetNextThink(CLIENT_THINK_ALWAYS) fires on a following
        /// frame; to keep thinking, Think must set it again, since Update clears nextThink before
        /// the callback.
        /// </summary>
        public float CLIENT_THINK_ALWAYS
        {
            get
            {
                return Time.time + 0.0001f;
            }
        }

        public float GetLastThink() => lastThink;
        public float GetNextThink() => nextThink;

        /// <summary>
        /// Scheduled time of this think minus the previous one; on the first think lastThink is -1,
        /// so a think scheduled at 2.0 reports 3.0.
        /// </summary>
        public float GetThinkDelta() => thinkDelta;
        /// <summary>
        /// Virtual so subclasses can change scheduling; Update reads nextThink directly.
        /// </summary>
        public virtual void SetNextThink(float time) { nextThink = time; }
        /// <summary>
        /// Default think target set in Awake; does nothing unless overridden.
        /// </summary>
        public virtual void Think() { }

        //Called when the map is loaded; Precaching of sounds and others is to be done here
        public virtual void Precache(string game, int bspVersion) { }

        /// <summary>
        /// Set by the base Spawn and read by isSpawned; an override that skips base.Spawn leaves it
        /// false.
        /// </summary>
        private bool _spawned;

        //Called AFTER entity initialization on the map loading, BUT before any game events are done
        public virtual void Spawn() {
            _spawned = true;
        }

        //Called after all the entities are done loading
        public virtual void Activate() { }

        /// <summary>
        /// Overrides need to call base.Awake, since it wires keyvalue handling, the reflected
        /// tables, default outputs, the Rigidbody and the bounding box.
        /// </summary>
        public virtual void Awake()
        {
            SourceEntitySystem.RegisterEntity(this);

            //Assign Keyfields
            Type entityType = this.GetType();

            // From here on, adds and replacements in keyvalues are pushed into fields by
            // _KeyValue.
            keyvalues.KeyValueChanged += _KeyValue;
            // Replaces any serialized keyfields table with the one for the runtime type, so
            // subclass keyfields are included.
            keyfields = SourceEntitySystem.ReturnEntityKeyFields(entityType);
            linkedEntityOutputs = SourceEntitySystem.ReturnEntityOutputs(entityType);
            //Assign Inputs
            inputFunctions = SourceEntitySystem.ReturnEntityInputFuncs(entityType);

            // The default think runs only after SetNextThink gives a time of zero or more.
            SetThink(Think);
            // Touch invokes nothing until a subclass installs a callback.
            SetTouch(null);

            //Every linked output field gets an output, even if none was given
            foreach (var outputListing in linkedEntityOutputs.ToArray())
            {
                // Fields that already hold an output keep it; filling the null ones lets the
                // FireUser inputs call FireOutput on m_OnUser1 to m_OnUser4 without a null check.
                foreach(FieldInfo field in outputListing.Value)
                {
                    if(field.GetValue(this) == null)
                    {
                        field.SetValue(this, new SourceOutput());
                    }
                }
            }

            //Precache all we need
            Precache(SourceConfiguration.game, S2USettings.Inst.gameProfile.bspVersion);

            //Read the classname and see if there isn't a name specified, too
            if(targetName == "" && className == "")
            {
                // When the lookup returns an empty string both names stay empty and the GameObject
                // keeps its current name.
                string classnameMethod = SourceEntitySystem.GetClassEntityName(this.GetType());
                className = classnameMethod;
                entityName = classnameMethod;

                if(entityName != "")
                {
                    transform.name = entityName;
                }
            }

            if(physicsComponent == null)
            {
                physicsComponent = gameObject.GetComponent<Rigidbody>();
                if(physicsComponent == null)
                {
                    // A newly added Rigidbody is fully frozen, so the entity does not fall or spin
                    // under physics until its constraints are changed.
                    physicsComponent = gameObject.AddComponent<Rigidbody>();
                    physicsComponent.constraints = RigidbodyConstraints.FreezeAll;
                }
            }

            // An existing BoxCollider becomes the bounding box; otherwise a zero-size disabled one
            // is added so SetSolid and SetCollisionBounds have a box to work on.
            if(boundingBox == null)
            {
                BoxCollider possibleCollider = GetComponent<BoxCollider>();
                if(possibleCollider == null)
                {
                    boundingBox = gameObject.AddComponent<BoxCollider>();
                    boundingBox.size = Vector3.zero;
                    boundingBox.enabled = false;
                }
                else
                {
                    boundingBox = possibleCollider;
                }
            }
        }

        /// <summary>
        /// Spawn then Activate run from Unity's Start, so they come after Awake has registered the
        /// entity and built its tables.
        /// </summary>
        public virtual void Start()
        {
            Spawn();
            Activate();

            if(entityModel == null)
            {
                entityModel = this.gameObject;
            }

            // Fractional health is truncated here, so a starting health of 80.5 with maxHealth 0
            // gives maxHealth 80.
            if(health > maxHealth)
            {
                SetMaxHealth((int)health);
            }

            if(!string.IsNullOrEmpty(m_parent))
            {
                // A parent name that matches no entity leaves the entity unparented.
                CBaseEntity parentEntity = SourceEntitySystem.FindEntityByName(null, m_parent, null, null, null);
                if(parentEntity != null)
                    transform.parent = parentEntity.transform;
            }
        }

        public virtual void Update()
        {
            if(thinkCallback != null)
            {
                // nextThink is cleared before the callback runs, so a Think that calls
                // SetNextThink schedules its next run instead of having it wiped afterwards.
                if (nextThink >= 0 && Time.time >= nextThink)
                {
                    thinkDelta = nextThink - lastThink;
                    lastThink = nextThink;
                    nextThink = -1f;
                    thinkCallback.Invoke();
                }
            }
        }

        /// <summary>
        /// Removes the entity from SourceEntitySystem whenever Unity destroys the component,
        /// including after Kill, KillHierarchy and EventKilled.
        /// </summary>
        public virtual void OnDestroy()
        {
            SourceEntitySystem.RemoveEntity(this);
        }

        public bool isPlayer
        {
            get
            {
                // Exact, case-sensitive comparison against the class name.
                return className == "player";
            }
        }

        public bool isAlive
        {
            get
            {
                return m_lifeState == LIFE_ALIVE;
            }
        }

        /// <summary>
        /// Hook called after SetKeyField for each added or replaced keyvalue; _KeyValue does not
        /// read the return value.
        /// </summary>
        public virtual bool KeyValue(string key, string value) { return false; }

        /// <summary>
        /// Removals and other collection actions are ignored; tagged fields are written before the
        /// KeyValue hook runs, so an override sees the converted values.
        /// </summary>
        private void _KeyValue(KeyValueChangedArgs args)
        {
            if (!(args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace))
            {
                return;
            }

            SetKeyField(args.Key, args.Value);
            KeyValue(args.Key, args.Value);
        }

        public bool KeyValueExists(string key)
        {
            return keyvalues.ContainsKey(key);
        }

        public void AddKeyValue(string key, string value)
        {
            keyvalues.Add(key, value);
        }

        /// <summary>
        /// Missing keys give an empty string, which the DEFINE_KEYFIELD_LAME helpers take as
        /// leaving the field unchanged.
        /// </summary>
        public string GetKeyValue(string key)
        {
            if (!KeyValueExists(key))
                return "";

            return keyvalues[key];
        }

        /// <summary>
        /// Returns null for unknown names; FireInput logs an error and stops in that case.
        /// </summary>
        private SourceInputFunc GetInputFuncForInput(string inputName)
        {
            SourceInputFunc inputFunc = null;

            if (inputFunctions.ContainsKey(inputName))
            {
                inputFunc = inputFunctions[inputName];
            }

            return inputFunc;
        }

        /// <summary>
        /// knownToExist lets a caller skip the membership test when it has already checked that the
        /// key is in keyfields.
        /// </summary>
        public virtual void SetKeyField(string keyvalueName, object input, bool knownToExist = false)
        {
            if(!knownToExist && !keyfields.ContainsKey(keyvalueName))
            {
                return;
            }

            // The input is turned into its string form and converted once for the key's declared
            // field type, then the same value is written to every field tagged with that key.
            object inputValue = SourceEntitySystem.ConvertFieldToValue(input.ToString(), keyfields[keyvalueName].fieldType);
            for (int i = 0; i < keyfields[keyvalueName].fields.Count; i++)
            {
                try
                {
                    keyfields[keyvalueName].fields[i].SetValue(this, inputValue);
                }
                catch (ArgumentException)
                {
                    // FieldInfo.SetValue throws ArgumentException on a type mismatch; that field
                    // is logged and skipped, and the remaining fields are still set.
                    Debug.LogError(keyvalueName + " keyfield type mismatch on " + transform.name + ", " + string.Format("input:{0} ", inputValue.GetType()) + string.Format("expected:{0}", keyfields[keyvalueName].fields[i].FieldType));
                }
            }
        }

        /// <summary>
        /// Wraps the name in a fresh SourceOutputElement and hands off to FireInput.
        /// </summary>
        public virtual void AcceptInput(string inputName, CBaseEntity pActivator, CBaseEntity pCaller, variant_t Value = null, int outputID = 0)
        {
            SourceOutputElement it = new SourceOutputElement();
            it.input = inputName;

            FireInput(it, Value, pActivator, pCaller);
        }

        public virtual void FireInput(SourceOutputElement args, variant_t value, CBaseEntity pActivator = null, CBaseEntity pCaller = null)
        {
            // Only args.input is read from the element.
            SourceInputFunc inputFunc = GetInputFuncForInput(args.input);

            if (inputFunc == null)
            {
                Debug.LogError("No inputfunc for " + args.input + " at object " + targetName + " (" + className + ")");
                return;
            }

            inputdata_t inputdata = new inputdata_t();

            inputdata.value = new variant_t();
            inputdata.pCaller = pCaller;
            inputdata.pActivator = pActivator;

            // The raw value is stored under the input's declared field type, then the reflected
            // method is invoked on this entity with the inputdata as its single argument.
            inputdata.value.Set(inputFunc.funcType, value);
            inputFunc.theMethod.Invoke(this, new object[] { inputdata });
        }

        /// <summary>
        /// Fires OnUser1 with no activator and this entity as caller; the other FireUser inputs do
        /// the same for their own outputs.
        /// </summary>
        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "FireUser1")]
        public virtual void InputFireUser1(inputdata_t inputdata)
        {
            m_OnUser1.FireOutput(null, this);
        }

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "FireUser2")]
        public virtual void InputFireUser2(inputdata_t inputdata)
        {
            m_OnUser2.FireOutput(null, this);
        }

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "FireUser3")]
        public virtual void InputFireUser3(inputdata_t inputdata)
        {
            m_OnUser3.FireOutput(null, this);
        }

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "FireUser4")]
        public virtual void InputFireUser4(inputdata_t inputdata)
        {
            m_OnUser4.FireOutput(null, this);
        }
        /// <summary>
        /// Assigning transform.parent keeps the world position, so the entity stays in place at the
        /// scene root.
        /// </summary>
        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "ClearParent")]
        public void InputClearParent(inputdata_t inputdata)
        {
            transform.parent = null;
        }

        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_STRING, "SetParent")]
        public void InputSetParent(inputdata_t inputdata)
        {
            // An unknown name leaves the current parent in place; SetParent keeps the world
            // position.
            var newParent = SourceEntitySystem.FindEntityByName(null, inputdata.value.String, null, null, null);
            if (newParent != null)
            {
                transform.SetParent(newParent.transform);
            }
        }

        /// <summary>
        /// Parses "output:target:input:parameter:delay:fireonce"; "OnTrigger:door:Open::1.5:-1"
        /// gives target door, input Open, empty parameter, delay 1.5 and fireOnce false, and any
        /// last field but -1 makes fireOnce true.
        /// </summary>
        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_STRING, "AddOutput")]
        public virtual void AddOutput(inputdata_t inputdata)
        {
            string[] outputSettings = inputdata.value.String.Split(':');

            SourceOutputElement outputElement = new SourceOutputElement();

            // An unseen name gets an entry first; the empty-name return comes after, but the
            // condition keeps an empty name from being added.
            if (!entityOutputs.ContainsKey(outputSettings[0]) && outputSettings[0] != "")
            {
                // An output the entity declares is the one its field holds, so the field fires it.
                entityOutputs.Add(outputSettings[0], linkedEntityOutputs.ContainsKey(outputSettings[0]) ? (SourceOutput)linkedEntityOutputs[outputSettings[0]][0].GetValue(this) : new SourceOutput());
            }

            if (outputSettings[0] == "")
            {
                return;
            }
            outputElement.target = outputSettings[1];
            outputElement.input = outputSettings[2];
            outputElement.parameterOverride = outputSettings[3];
            // Invariant culture makes "1.5" parse as one and a half on any system locale.
            outputElement.delay = Convert.ToSingle(outputSettings[4], CultureInfo.InvariantCulture);
            outputElement.fireOnce = outputSettings[5] != "-1";

            // Elements are appended, so repeated AddOutput calls for one output accumulate
            // targets.
            entityOutputs[outputSettings[0]].m_outputElements.Add(outputElement);
        }

        /// <summary>
        /// Destroying the GameObject takes its children with it, unlike Kill, which moves them up
        /// to this object's parent.
        /// </summary>
        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "KillHierarchy")]
        public virtual void KillHierarchy(inputdata_t inputdata)
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the loop below still runs and moves the
        /// direct children up to this object's parent, keeping them alive. It walks a copy of the
        /// child list, since each move takes a child out of the list.
        /// </summary>
        [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "Kill")]
        public virtual void Kill(inputdata_t inputdata)
        {
            Destroy(gameObject);
            foreach(Transform transformObject in this.transform.Cast<Transform>().ToArray())
            {
                if(transformObject.transform.parent == this.transform)
                {
                    transformObject.transform.parent = this.transform.parent;
                }
            }
        }

        /// <summary>
        /// Filters by layer before the GetComponent lookup; colliders off the entity layer, or
        /// whose own GameObject lacks a CBaseEntity, produce no call.
        /// </summary>
        private void OnTouchEvent(Collider theCollider, int touchType)
        {
            if(theCollider.gameObject.layer == S2U.SourceEngine.entityLayer)
            {
                var entityFound = theCollider.gameObject.GetComponent<CBaseEntity>();

                if (entityFound != null)
                {
                    switch (touchType)
                    {
                        case 0:
                            StartTouch(entityFound);
                            break;
                        case 1:
                            Touch(entityFound);
                            break;
                        case 2:
                            EndTouch(entityFound);
                            break;
                    }
                }
            }
        }

        //0=Start,1=Stay,2=End
        void OnTriggerEnter(Collider other)
        {
            OnTouchEvent(other, 0);
        }

        void OnTriggerStay(Collider other)
        {
            OnTouchEvent(other, 1);
        }

        void OnTriggerExit(Collider other)
        {
            OnTouchEvent(other, 2);
        }

        /// <summary>
        /// Collision messages go through the same touch path as trigger messages, with the other
        /// collider passed along.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            OnTouchEvent(collision.collider, 0);
        }

        void OnCollisionStay(Collision collision)
        {
            OnTouchEvent(collision.collider, 1);
        }

        void OnCollisionExit(Collision collision)
        {
            OnTouchEvent(collision.collider, 2);
        }

        public virtual void StartTouch(CBaseEntity collider)
        {

        }

        /// <summary>
        /// Unity sends stay messages every physics step while contact lasts, so the callback can
        /// run many times for one contact.
        /// </summary>
        public virtual void Touch(CBaseEntity collider)
        {
            if (touchCallback != null)
            {
                touchCallback.Invoke(collider);
            }
        }

        public virtual void EndTouch(CBaseEntity collider)
        {

        }

        /// <summary>
        /// Defaults to a toggle with value 0; nothing happens until SetUse installs a callback.
        /// </summary>
        public virtual void Use(CBaseEntity activator = null, CBaseEntity caller = null, USE_TYPE useType = USE_TYPE.USE_TOGGLE, float value = 0f)
        {
            if (useCallback != null)
            {
                useCallback.Invoke(activator, caller, useType, value);
            }
        }

        public virtual void TakeDamage(CTakeDamageInfo info)
        {
            OnTakeDamage(info);
        }

        /// <summary>
        /// DAMAGE_NO ignores the hit. DAMAGE_EVENTS_ONLY returns before health changes. Damage is
        /// taken as given, so 7.9 removes 7.9. Health of 0 or less kills.
        /// </summary>
        int OnTakeDamage(CTakeDamageInfo info)
        {
            if (m_takeDamage == (int)TakeDamageSettings.DAMAGE_NO)
            {
                return 0;
            }

            if (m_takeDamage == (int)TakeDamageSettings.DAMAGE_EVENTS_ONLY)
            {
                return (int)TakeDamageSettings.DAMAGE_EVENTS_ONLY;
            }

            // Example: health 10 and damage 12 sets health to -2, which passes the check below and
            // calls EventKilled.
            SetHealth(health - info.GetDamage());

            if (health <= 0)
            {
                EventKilled(info);
                return 0;
            }

            // A surviving hit returns the DAMAGE_EVENTS_ONLY value, 1; a kill or an ignored hit
            // returns 0.
            return (int)TakeDamageSettings.DAMAGE_EVENTS_ONLY;
        }

        /// <summary>
        /// DAMAGE_NO is set before Destroy, which takes effect at the end of the frame, so further
        /// hits while the object still exists are ignored.
        /// </summary>
        public virtual void EventKilled(CTakeDamageInfo info)
        {
            m_takeDamage = (int)TakeDamageSettings.DAMAGE_NO;

            m_lifeState = LIFE_DEAD;

            Destroy(gameObject);
        }

        /// <summary>
        /// Works in whole numbers: flHealth is truncated, so 2.9 heals 2. With health 95, max 100
        /// and flHealth 10, health becomes 100 and 5 is returned; at or above max, 0 is returned.
        /// </summary>
        public int TakeHealth(float flHealth, int bitsDamageType)
        {
            int maxHealth = GetMaxHealth();

            if (health >= maxHealth)
            {
                return 0;
            }
            int oldHealth = (int)health;
            health += (int)flHealth;

            if (health > maxHealth)
            {
                health = maxHealth;
            }
            return (int)(health - oldHealth);
        }

        /// <summary>
        /// Applies the parsed origin and angles to the transform, picks the name from targetName
        /// then className, and puts the object and its direct children on the entity layer as
        /// non-static.
        /// </summary>
        public virtual void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
        {
            // Editor-loaded entities only refresh the keyfield table; entities from other sources
            // register with the entity system here.
            if (loadedFromEditor)
            {
                keyfields = SourceEntitySystem.ReturnEntityKeyFields(this.GetType());
            }
            //Except if we loaded from the BSP or a cloned model
            else
            {
                SourceEntitySystem.RegisterEntity(this);
            }
            transform.position = m_origin;

            // Without an "angles" keyvalue, m_angles is applied unchanged.
            if (KeyValueExists("angles"))
            {
                m_angles.y = -m_angles.y;
                m_angles.x = -m_angles.x;
            }
            transform.eulerAngles = m_angles;

            if (targetName != "")
            {
                entityName = targetName;
            }
            else
            {
                if (className != "")
                {
                    entityName = className;
                }
            }

            // When both names are empty, entityName keeps its previous value.
            transform.name = entityName;
            gameObject.isStatic = false;
            gameObject.layer = S2U.SourceEngine.entityLayer;
            // Enumerating a Transform yields direct children only, so deeper descendants keep
            // their layer and static flag.
            foreach (Component child in transform)
            {
                child.gameObject.layer = S2U.SourceEngine.entityLayer;
                child.gameObject.isStatic = false;
            }
        }

        /// <summary>
        /// The Enum overloads convert the flag to int and defer to the int versions below.
        /// </summary>
        public bool HasSpawnFlags(Enum flag)
        {
            int realFlag = Convert.ToInt32(flag);
            return HasSpawnFlags(realFlag);
        }

        public void AddSpawnFlags(Enum flag)
        {
            int realFlag = Convert.ToInt32(flag);
            AddSpawnFlags(realFlag);
        }

        public void RemoveSpawnFlags(Enum flag)
        {
            int realFlag = Convert.ToInt32(flag);
            RemoveSpawnFlags(realFlag);
        }

        /// <summary>
        /// The first pass writes each parsed output into the fields linked to its m_outputName; the
        /// second gives each linked name the entityOutputs entry under that key, or a new empty
        /// SourceOutput when there is none, so the second pass sets each field's final value.
        /// </summary>
        public void LoadOutputs()
        {
            for (int i = 0; i < entityOutputs.Count; i++)
            {
                var indexedOutput = entityOutputs.ElementAt(i);

                if (linkedEntityOutputs.ContainsKey(indexedOutput.Value.m_outputName))
                {
                    foreach (FieldInfo fields in linkedEntityOutputs[indexedOutput.Value.m_outputName])
                    {
                        fields.SetValue(this, indexedOutput.Value);
                    }
                }
            }

            for (int i = 0; i < linkedEntityOutputs.Count; i++)
            {
                var indexedOutput = linkedEntityOutputs.ElementAt(i);

                if (entityOutputs.ContainsKey(indexedOutput.Key))
                {
                    foreach (FieldInfo fields in linkedEntityOutputs[indexedOutput.Key])
                    {
                        fields.SetValue(this, entityOutputs[indexedOutput.Key]);
                    }
                }
                else
                {
                    foreach (FieldInfo fields in linkedEntityOutputs[indexedOutput.Key])
                    {
                        fields.SetValue(this, new SourceOutput());
                    }
                }
            }
        }

        public int GetSpawnFlags()
        {
            return m_flags;
        }

        /// <summary>
        /// True when any bit of nFlags is set, not all of them; with m_flags 5 (binary 101),
        /// HasSpawnFlags(6) is true because bit 4 overlaps.
        /// </summary>
        public bool HasSpawnFlags(int nFlags)
        {
            return (m_flags & nFlags) != 0;
        }

        public void AddSpawnFlags(int nFlags)
        {
            // Skips the write when every bit is already set; the OR sets just the missing ones.
            if ((m_flags & nFlags) != nFlags)
                m_flags |= nFlags;
        }

        public void RemoveSpawnFlags(int nFlags)
        {
            // Clears all bits of nFlags when any of them is set; flags 7 with nFlags 6 leaves 1.
            if (HasSpawnFlags(nFlags))
                m_flags &= ~nFlags;
        }

        public void ClearSpawnFlags()
        {
            m_flags = 0;
        }

        /// <summary>
        /// Uses the same string converter as SetKeyField, on the raw keyvalue string.
        /// </summary>
        private System.Object DefineKeyField(SourceFieldTypes fieldType, string keyName)
        {
            return SourceEntitySystem.ConvertFieldToValue(GetKeyValue(keyName), fieldType);
        }


        /// <summary>
        /// Each overload leaves the field unchanged for a missing or empty key; the fieldType
        /// passed has to convert to the field's own type, since the result is cast directly.
        /// </summary>
        public void DEFINE_KEYFIELD_LAME(ref int field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (int)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref bool field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (bool)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref string field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (string)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref float field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (float)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref Vector3 field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (Vector3)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref Vector2 field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (Vector2)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref Color32 field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (Color32)DefineKeyField(fieldType, keyName);
        }

        public void DEFINE_KEYFIELD_LAME(ref SourceLight field, SourceFieldTypes fieldType, string keyName)
        {
            if (GetKeyValue(keyName) == "")
            {
                return;
            }

            field = (SourceLight)DefineKeyField(fieldType, keyName);
        }

        /// <summary>
        /// A missing output gives a fresh empty SourceOutput rather than null.
        /// </summary>
        public void DEFINE_OUTPUT_LAME(ref SourceOutput sourceOutput, string outputName)
        {
            if (!entityOutputs.ContainsKey(outputName))
            {
                sourceOutput = new SourceOutput();
                return;
            }
            sourceOutput = entityOutputs[outputName];
        }

        /// <summary>
        /// Passing null stops Update from thinking whatever nextThink holds.
        /// </summary>
        public void SetThink(Action thinkMethod)
        {
            thinkCallback = thinkMethod;
        }

        public void SetUse(Action<CBaseEntity, CBaseEntity, USE_TYPE, float> useMethod)
        {
            useCallback = useMethod;
        }

        public void SetTouch(Action<CBaseEntity> touchMethod)
        {
            touchCallback = touchMethod;
        }

        /// <summary>
        /// This helper and SetAbsVelocity go through the Rigidbody set up in Awake.
        /// </summary>
        public Vector3 GetLocalAngularVelocity()
        {
            return physicsComponent.angularVelocity;
        }

        /// <summary>
        /// Returns the transform position, not a bounds center.
        /// </summary>
        public Vector3 WorldSpaceCenter()
        {
            return transform.position;
        }

        public void SetAbsVelocity(Vector3 velocity)
        {
            physicsComponent.velocity = velocity;
        }

        /// <summary>
        /// Leaves entityModel pointing at the destroyed object until the caller assigns a new one.
        /// </summary>
        private void ClearModel()
        {
            if (entityModel != null && entityModel != gameObject)
            {
                Destroy(entityModel);
            }
        }

        public bool isSpawned
        {
            get
            {
                return _spawned;
            }
        }

        /// <summary>
        /// A null pObject only clears the old model and still returns true; otherwise the prefab is
        /// cloned as a child at the entity's position and rotation.
        /// </summary>
        public bool SetModelGameObject(GameObject pObject)
        {
            ClearModel();

            if (pObject == null)
                return true;

            entityModel = Instantiate(pObject, transform.position, transform.rotation, transform);

            return true;
        }

        /// <summary>
        /// Returns false without touching the current model when the name is empty or
        /// Resources.Load finds nothing; the clone copies the entity's local scale.
        /// </summary>
        public bool SetModelResource(string modelName)
        {
            if (string.IsNullOrEmpty(modelName))
                return false;
            var loadedModel = Resources.Load<GameObject>(modelName);
            if (loadedModel == null)
                return false;

            ClearModel();
            var clonedModel = Instantiate(loadedModel, transform.position, transform.rotation, gameObject.transform);
            clonedModel.transform.localScale = transform.localScale;
            entityModel = clonedModel;

            return true;
        }

        /// <summary>
        /// An empty name clears the current model before the file check; otherwise the studio model
        /// is built under a new child holder aligned and scaled like the entity, and entityModel
        /// points at the holder.
        /// </summary>
        public bool SetModel(string modelName)
        {
            //Not only we handle Resources itself, but we also need MDL fallbacks
            if (modelName == null || modelName == "")
            {
                ClearModel();
            }
            if (!SourceFileSystem.FileExists(modelName))
            {
                return false;
            }

            //A model will be cloned from the model source
            //layout: EntityName -> SourceModel -> EntityModels etc
            ClearModel();
            var modelSource = new GameObject();
            modelSource.transform.rotation = transform.rotation;
            modelSource.transform.localScale = transform.localScale;
            modelSource.transform.parent = transform;
            modelSource.transform.localPosition = Vector3.zero;

            SourceStudioModel newEntityModel = new SourceStudioModel();
            newEntityModel.Load(modelName);
            newEntityModel.GetInstance(modelSource, true);
            entityModel = modelSource;

            return true;
        }

        /// <summary>
        /// Set in Awake to either an existing BoxCollider or a disabled zero-size one.
        /// </summary>
        private BoxCollider boundingBox;

        /// <summary>
        /// SOLID_NONE destroys every other collider on the object and its children and disables the
        /// box; BBOX and OBB both just enable the box, and BSP leaves colliders as they are.
        /// </summary>
        public void SetSolid(SourceSolidType collisionType)
        {
            switch (collisionType)
            {
                case SourceSolidType.SOLID_NONE:
                    foreach (Collider child in GetComponentsInChildren<Collider>())
                    {
                        //Keep the bounding box
                        if (child == boundingBox)
                            continue;
                        Destroy(child);
                    }
                    boundingBox.enabled = false;
                    break;
                case SourceSolidType.SOLID_BBOX:
                    boundingBox.enabled = true;
                    break;
                case SourceSolidType.SOLID_OBB:
                    boundingBox.enabled = true;
                    break;
                case SourceSolidType.SOLID_BSP:
                    break;
            }
        }

        /// <summary>
        /// MOVETYPE_NONE makes the Rigidbody kinematic and every other move type makes it dynamic;
        /// a Rigidbody added in Awake still keeps its FreezeAll constraints.
        /// </summary>
        public void SetMoveType(SourceMoveType moveType)
        {
            if (moveType == SourceMoveType.MOVETYPE_NONE)
            {
                physicsComponent.isKinematic = true;
            }
            else
            {
                physicsComponent.isKinematic = false;
            }
        }

        public string GetClassname()
        {
            return className;
        }

        public string GetTargetname()
        {
            return targetName;
        }

        /// <summary>
        /// Checks the given entity, not this one; a null entity or an empty name gives false.
        /// </summary>
        public bool FClassnameIs(CBaseEntity entity, string className)
        {
            if (entity == null)
                return false;
            if (string.IsNullOrEmpty(className))
                return false;

            return entity.className == className;
        }

        /// <summary>
        /// Only the size changes and the box center stays, so mins (-1,0,-1) and maxs (1,2,1) give
        /// size (2,2,2) around the old center.
        /// </summary>
        public void SetCollisionBounds(Vector3 mins, Vector3 maxs)
        {
            boundingBox.size = maxs - mins;
        }

        /// <summary>
        /// The int health getters truncate toward zero, so health 7.9 reads as 7.
        /// </summary>
        public virtual int GetMaxHealth()
        {
            return (int)maxHealth;
        }

        public virtual void SetMaxHealth(int amt)
        {
            maxHealth = amt;
        }

        public virtual int GetHealth()
        {
            return (int)health;
        }

        /// <summary>
        /// Neither clamps nor kills; OnTakeDamage checks for death after calling it.
        /// </summary>
        public virtual void SetHealth(float amt)
        {
            health = amt;
        }

        public Vector3 GetAbsOrigin()
        {
            return transform.position;
        }

        /// <summary>
        /// Unity Euler angles, each in the 0 to 360 range.
        /// </summary>
        public Vector3 GetAbsAngles()
        {
            return transform.eulerAngles;
        }

        public void PrecacheSound(string soundName)
        {
            SourceAudio.PrecacheSound(soundName);
        }

        public void PrecacheScriptSound(string soundscriptName)
        {
            SourceAudio.PrecacheScriptSound(soundscriptName);
        }

        /// <summary>
        /// A known id returns its existing source; a new one gets a child GameObject named after
        /// the soundchannel_t value, with a fully 3D AudioSource, custom rolloff and a maximum
        /// distance of 12.
        /// </summary>
        public AudioSource CreateEmitChannel(int channelID)
        {
            if (EmitChannelExists(channelID))
            {
                return emitChannels[channelID];
            }

            GameObject newChannel = new GameObject("EMITTER_" + ((soundchannel_t)channelID).ToString());
            AudioSource createdEmitChannel = newChannel.AddComponent<AudioSource>();

            createdEmitChannel.spatialBlend = 1f;
            createdEmitChannel.rolloffMode = AudioRolloffMode.Custom;
            createdEmitChannel.maxDistance = 12f;

            newChannel.transform.position = transform.position;
            // Position is set before parenting, and parenting keeps world position, so the emitter
            // sits on the entity with zero local offset.
            newChannel.transform.parent = transform;

            emitChannels.Add(channelID, createdEmitChannel);

            return createdEmitChannel;
        }

        public AudioSource GetEmitChannel(int channelID)
        {
            if (!EmitChannelExists(channelID))
            {
                return CreateEmitChannel(channelID);
            }

            return emitChannels[channelID];
        }

        public bool EmitChannelExists(int channelID)
        {
            return emitChannels.ContainsKey(channelID);
        }

        /// <summary>
        /// Same as the three-argument overload with zero time and duration.
        /// </summary>
        public void EmitSound(string soundName)
        {
            EmitSound(soundName, 0f, 0f);
        }

        /// <summary>
        /// Packs the arguments into an EmitSound_t with direct wave warnings turned on and lets
        /// SourceAudio play it for this entity.
        /// </summary>
        public void EmitSound(string soundname, float soundtime = 0, float duration = 0)
        {
            EmitSound_t soundEmit = new EmitSound_t();

            soundEmit.m_pSoundName = soundname;
            soundEmit.m_flSoundTime = soundtime;
            soundEmit.m_pflSoundDuration = duration;
            soundEmit.m_bWarnOnDirectWaveReference = true;

            SourceAudio.EmitSound(this, soundEmit);
        }
    }
}
