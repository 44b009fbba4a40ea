/*
 * Keeps a process-wide registry of entity classes and a live list of spawned entities, and
 * delivers delayed entity outputs between them. At startup, reflection over every loaded assembly
 * finds CBaseEntity types. It records the class name each one links to, and caches per type the
 * fields tagged as key fields and outputs and the methods tagged as inputs, merged from the type
 * up through its base types. Entities add themselves through RegisterEntity, which lazily creates
 * the single persistent host object whose coroutines run queued outputs. An output is queued under
 * its caller and waits out its delay; it is dropped if the caller's queue no longer holds it,
 * otherwise it fires on its direct target and on every entity its target name resolves to. Scene
 * changes clear the queue and the entity list but keep the reflection caches.
 */
#define VERBOSE

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;

using Object = UnityEngine.Object;

using static UnityEngine.GameObject;

namespace S2U
{
    /// <summary>
    /// By having all entities be instantiated, and then the map loaded in later, we can juggle the timing between
    /// generic unity game object asset logic (loading up materials, object instantiation, creating delegates and such),
    /// Or source entity IO and logic. 
    /// </summary>
    [System.Serializable]
    public class SourceEntitySystem : MonoBehaviour
    {
        /// <summary>
        /// Maps the class name given in LINK_ENTITY_TO_CLASS to the classType that attribute names.
        /// Only the first type seen for a name is kept, so a later duplicate name is ignored.
        /// </summary>
        private static Dictionary<string, Type> registeredEntities = new Dictionary<string, Type>();

        /// <summary>
        /// Per-type caches, filled once by reflection and then only read. Each entry merges the
        /// type's own tagged members with those of its base types, down to but not including
        /// MonoBehaviour.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, SourceKeyField>> entKeyFields = new Dictionary<Type, Dictionary<string, SourceKeyField>>();
        private static Dictionary<Type, Dictionary<string, SourceInputFunc>> entInputFuncs = new Dictionary<Type, Dictionary<string, SourceInputFunc>>();
        private static Dictionary<Type, Dictionary<string, List<FieldInfo>>> entOutputs = new Dictionary<Type, Dictionary<string, List<FieldInfo>>>();

        /// <summary>
        /// True once Init has created the host; RegisterEntity relies on this to create it on first
        /// use.
        /// </summary>
        public static bool initialized { get { return inst != null; } }

        /// <summary>
        /// Holds pending outputs per caller so they can be cancelled before their delay ends. For
        /// an output with a caller, being present in that caller's list is what lets it fire once
        /// the wait is over.
        /// </summary>
        public static class EventQueue
        {
            /// <summary>
            /// All our events.
            /// A key is a CBaseEntity caller, and a list of cached outputs assigned to that caller.
            /// </summary>
            public static Dictionary<CBaseEntity, List<SourceOutputElement>> eventQueue = new Dictionary<CBaseEntity, List<SourceOutputElement>>();
            /// <summary>
            /// Empties the caller's list but keeps its key. Coroutines already waiting keep
            /// running; when their delay ends they find their element missing, log it and stop
            /// without firing. A null or unknown caller does nothing.
            /// </summary>
            public static void CancelEvents(CBaseEntity pCaller)
            {
                if (pCaller == null)
                {
                    return;
                }

                if (!eventQueue.ContainsKey(pCaller)) return;

                eventQueue[pCaller].Clear();
            }

            /// <summary>
            /// Builds a one-shot output aimed at the target itself, named or not; no other entity
            /// receives it. The target must not be null.
            /// </summary>
            public static void AddEvent(CBaseEntity target, string action, float fireDelay, CBaseEntity pActivator, CBaseEntity pCaller, int outputID = 0)
            {
                // Only targetEntity, input and fireOnce are set here; fireDelay goes in as the
                // extra delay added on top of the element's own delay.
                SourceOutputElement elem = new SourceOutputElement();
                elem.targetEntity = target;
                elem.input = action;
                elem.fireOnce = true;

                // A default variant_t is passed as the parameter for the target's input.
                HandleOutput(elem, pActivator, pCaller, new variant_t(), fireDelay);
            }

            /// <summary>
            /// Precondition: inst must exist, so Init, or RegisterEntity which calls it, has to run
            /// first. With a caller, the element is listed under it before the coroutine starts,
            /// because the coroutine checks that list after the delay to tell whether it was
            /// cancelled. With a null caller nothing is listed, and the output cannot be cancelled.
            /// </summary>
            public static void HandleOutput(SourceOutputElement args, CBaseEntity pActivator, CBaseEntity pCaller, variant_t parameter, float flDelay = 0.0f)
            {
                if (pCaller != null)
                {
                    if (!eventQueue.ContainsKey(pCaller))
                    {
                        eventQueue.Add(pCaller, new List<SourceOutputElement>());
                    }

                    eventQueue[pCaller].Add(args);
                }

                // Coroutines run on the persistent host, so a pending output survives scene loads;
                // the scene-change handler clears the queue, which stops the ones that have a
                // caller.
                inst.StartCoroutine(_HandleOutput(args, pActivator, pCaller, parameter, flDelay));
            }

            private static System.Collections.IEnumerator _HandleOutput(SourceOutputElement args, CBaseEntity pActivator, CBaseEntity pCaller, variant_t parameter, float flDelay = 0.0f)
            {
                // An element already marked as fully fired is never delivered again, even when it
                // is fired anew.
                if (args.firedCompletely)
                {
                    yield break;
                }

                // Marked when queued, so it is delivered once however often it is fired.
                if (args.fireOnce)
                {
                    args.firedCompletely = true;
                }

                // Example: an element with delay 1.5 fired with flDelay 0.5 waits 2 seconds of
                // scaled game time, since WaitForSeconds follows Time.timeScale.
                yield return new WaitForSeconds(args.delay + flDelay);

                // Cancelled.
                if (pCaller != null)
                {
                    // The element must still be in the caller's list; CancelEvents, RemoveEntity
                    // and a scene change all take it away. If the same element was queued twice,
                    // each delivery removes only one occurrence.
                    if (!eventQueue.ContainsKey(pCaller) || !eventQueue[pCaller].Contains(args))
                    {
                        Debug.Log("Event was cancelled? " + pCaller.name);
                        yield break;
                    }

                    eventQueue[pCaller].Remove(args);
                }

                // The direct target, when set, receives the input first; then every entity matched
                // by the target name receives it.
                CBaseEntity targetEntity = null;
                if (args.targetEntity != null) args.targetEntity.FireInput(args, parameter, pActivator, pCaller);
                // Each match is passed back as the start entity, so the search resumes after it in
                // entitiesList and each entity with that target name gets the input once, in list
                // order. For a name starting with '!', the first call resolves it ("!self"
                // resolves to the caller here). The second call returns null because a start
                // entity is given, so at most one entity receives it.
                while ((targetEntity = FindEntityByName(targetEntity, args.target, pCaller, pActivator, pCaller)) != null)
                {
                    targetEntity.FireInput(args, parameter, pActivator, pCaller);
                }
            }
        }

        /// <summary>
        /// The single host component, created by Init and kept across scene loads.
        /// </summary>
        private static SourceEntitySystem inst = null;
        /// <summary>
        /// Every registered entity, in registration order. The search functions walk it by index,
        /// so this order decides which match comes first. Entries that compare equal to null, as
        /// destroyed Unity objects do, are skipped by the searches.
        /// </summary>
        public static List<CBaseEntity> entitiesList = new List<CBaseEntity>();

        public bool panic;
        /// <summary>
        /// Set true at the end of the frame in which the host was created; nothing in this class
        /// resets it.
        /// </summary>
        public static bool entitiesSpawned = false;
        static bool entitiesRegistered = false;
        static bool entityKeyFieldsLoaded = false;
        /// <summary>
        /// Holds the spawn flag back until the end of the frame the host was created in.
        /// </summary>
        private System.Collections.IEnumerator WaitSpawn()
        {
            yield return new WaitForEndOfFrame();

            CallSpawnEvent();
        }

        /// <summary>
        /// Creates the host once; later calls return at once. AddComponent runs Awake immediately,
        /// which starts the spawn-flag coroutine. The scene handler is subscribed here, and the
        /// inst guard keeps it from being added twice.
        /// </summary>
        public static void Init(bool panicMode)
        {
            if (inst != null)
            {
                return;
            }

            inst = new GameObject("SourceEntitySystem").AddComponent<SourceEntitySystem>();
            // Keeps the host and its running coroutines alive when scenes change.
            DontDestroyOnLoad(inst.gameObject);

            SceneManager.activeSceneChanged += EntityManagerChangedScene;
            inst.panic = true;

            // Runs the reflection scan if it has not run yet; the entitiesRegistered flag makes it
            // a no-op otherwise, so this call and Unity's startup call never scan twice.
            GetRegisteredEntities();
        }

        private void Awake()
        {
            StartCoroutine(WaitSpawn());
        }

        private void CallSpawnEvent()
        {
            entitiesSpawned = true;
        }

        /// <summary>
        /// Unity passes the previous and the new active scene. Nothing is cleared when they are the
        /// same scene or when the first has build index -1. Otherwise every queued output and the
        /// entity list are dropped; waiting coroutines with a caller then stop, while those without
        /// one still fire.
        /// </summary>
        static void EntityManagerChangedScene(Scene currentScene, Scene nextScene)
        {
            if (currentScene == nextScene || currentScene.buildIndex == -1)
            {
                return;
            }

            EventQueue.eventQueue.Clear();
            entitiesList.Clear();
        }

        /// <summary>
        /// Parses a key value string into the boxed type of its field. Numbers use the invariant
        /// culture, so "0.5" parses the same in every locale. Field types the switch does not
        /// handle fall through to the raw string.
        /// </summary>
        public static object ConvertFieldToValue(string input, SourceFieldTypes fieldType)
        {
            switch (fieldType)
            {
                case SourceFieldTypes.FIELD_FLOAT: return Convert.ToSingle(input, CultureInfo.InvariantCulture);
                // Takes the first character, so the input must not be empty.
                case SourceFieldTypes.FIELD_CHARACTER: return input[0];
                case SourceFieldTypes.FIELD_SHORT: return Convert.ToInt16(input, CultureInfo.InvariantCulture);
                // A case-insensitive "true" or exactly "1" gives true; anything else, such as
                // "yes" or "0", gives false.
                case SourceFieldTypes.FIELD_BOOLEAN: return (input.ToLower() == "true" || input == "1");
                case SourceFieldTypes.FIELD_INTEGER: return Convert.ToInt32(input, CultureInfo.InvariantCulture);
                case SourceFieldTypes.FIELD_POSITION_VECTOR: return ConvertUtils.StringToVector(input);
                case SourceFieldTypes.FIELD_VECTOR: return ConvertUtils.StringToVector(input, false);
                // Needs two space-separated numbers: "1.5 2" gives Vector2(1.5, 2). Fewer than two
                // parts throw.
                case SourceFieldTypes.FIELD_VECTOR2D: string[] splitVal = input.Split(' '); return new Vector2(Convert.ToSingle(splitVal[0], CultureInfo.InvariantCulture), Convert.ToSingle(splitVal[1], CultureInfo.InvariantCulture));
                case SourceFieldTypes.FIELD_STRING:
                case SourceFieldTypes.FIELD_MODELNAME:
                case SourceFieldTypes.FIELD_SOUNDNAME: return input;
                case SourceFieldTypes.FIELD_COLOR32: return ConvertUtils.stringToColor(input, 255);
                case SourceFieldTypes.FIELD_LIGHT:
                    {
                        // Any parse error, such as a colour value over 255 or a non-number, is
                        // caught and logged, and a zero light is returned.
                        try
                        {
                            string[] vals = input.Split(' ');
                            for (int i = 0; i < vals.Length; ++i)
                            {
                                // A "-1" anywhere in the list means no light and gives all zeros.
                                if (vals[i] == "-1")
                                {
                                    return new SourceLight(0, 0, 0, 0);
                                }
                            }

                            // Four values give colour plus brightness: "255 128 0 200" gives
                            // SourceLight(255, 128, 0, 200).
                            if (vals.Length == 4)
                            {
                                return new SourceLight(Convert.ToByte(vals[0]), Convert.ToByte(vals[1]), Convert.ToByte(vals[2]), Convert.ToInt16(vals[3]));
                            }

                            // With three values, brightness defaults to 255.
                            return new SourceLight(Convert.ToByte(vals[0]), Convert.ToByte(vals[1]), Convert.ToByte(vals[2]), 255);
                        }
                        catch
                        {
                            S2UDebugging.Write("Error parsing light input " + input.ToString(), ConsoleType.Error);
                            return new SourceLight(0, 0, 0, 0);
                        }
                    }
            }

            return input;
        }
        /* REFLECTION STUFFS */
        [RuntimeInitializeOnLoadMethod]
        public static void GetRegisteredEntities()
        {
            if (entitiesRegistered)
            {
                return;
            }

            Assembly[] assemblyList = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblyList.Length; ++i)
            {
                Type[] typeList = assemblyList[i].GetTypes();

                List<Type> validTypes = new List<Type>();

                Type derivedType = typeof(CBaseEntity);

                for (int x = 0; x < typeList.Length; ++x)
                {
                    Type valType = typeList[x];
                    // IsSubclassOf excludes the base type itself, so CBaseEntity is matched
                    // explicitly.
                    if (valType == derivedType || valType.IsSubclassOf(derivedType))
                    {
                        validTypes.Add(valType);
                        DoSourceEntityReflection(valType);
                    }
                }
            }

            entitiesRegistered = true;
            Debug.Log("SOURCE TO UNITY: Registered " + registeredEntities.Count + " classes.");
        }

        /// <summary>
        /// Returns the cached dictionary itself, so changes made by a caller change the cache. A
        /// type that was never reflected gets a new empty dictionary that is not stored.
        /// </summary>
        public static Dictionary<string, SourceKeyField> ReturnEntityKeyFields(Type entity)
        {
            if (entKeyFields.ContainsKey(entity))
            {
                return entKeyFields[entity];
            }

            return new Dictionary<string, SourceKeyField>();
        }

        /// <summary>
        /// Same lookup as ReturnEntityKeyFields, over the output cache.
        /// </summary>
        public static Dictionary<string, List<FieldInfo>> ReturnEntityOutputs(Type entity)
        {
            if (entOutputs.ContainsKey(entity))
            {
                return entOutputs[entity];
            }

            return new Dictionary<string, List<FieldInfo>>();
        }

        /// <summary>
        /// Same lookup as ReturnEntityKeyFields, over the input cache.
        /// </summary>
        public static Dictionary<string, SourceInputFunc> ReturnEntityInputFuncs(Type entity)
        {
            if (entInputFuncs.ContainsKey(entity))
            {
                return entInputFuncs[entity];
            }

            return new Dictionary<string, SourceInputFunc>();
        }

        /// <summary>
        /// Records the class name link, then fills the three member caches. The attribute is looked
        /// up with inheritance, so a subclass without its own LINK_ENTITY_TO_CLASS gets its base's
        /// attribute. The name then maps to that attribute's classType, and the first type to claim
        /// a name keeps it.
        /// </summary>
        static void DoSourceEntityReflection(Type sourceType)
        {
            // A type reflected before is skipped. A class whose subclass inherited its link and
            // came first is still reflected.
            if (entKeyFields.ContainsKey(sourceType))
            {
                return;
            }

            // We extract our custom class-based attributes here.
            Attribute classAttributeClass = Attribute.GetCustomAttribute(sourceType, typeof(LINK_ENTITY_TO_CLASS), true);
            LINK_ENTITY_TO_CLASS classAttribute = null;
            if (classAttributeClass is LINK_ENTITY_TO_CLASS)
            {
                classAttribute = classAttributeClass as LINK_ENTITY_TO_CLASS;
            }

            if (classAttribute != null)
            {
                if (!registeredEntities.ContainsKey(classAttribute.className))
                {
                    registeredEntities.Add(classAttribute.className, classAttribute.classType);
                }
            }
            if (entKeyFields.ContainsKey(sourceType))
            {
                return;
            }

            // entKeyFields is the cache the guard checks, so it serves as the reflected marker for
            // all three caches.
            DoSourceEntityKeyValueReflection(sourceType);
            DoSourceEntityOutputReflection(sourceType);
            DoSourceEntityInputFuncReflection(sourceType);
        }

        /// <summary>
        /// Collects key fields from the type and then from each base type in turn. Most-derived
        /// types come first, so when a key name appears at several levels, the most-derived
        /// definition sets its fieldType.
        /// </summary>
        static void DoSourceEntityKeyValueReflection(Type sourceType)
        {
            Dictionary<string, SourceKeyField> entityKeyFields = new Dictionary<string, SourceKeyField>();

            CreateSourceKeyfields(ref entityKeyFields, GetTypeKeyFields(sourceType));
            Type checkType = sourceType;
            // The loop ends at the first type whose base is null, and breaks before MonoBehaviour,
            // so Unity's own types are never scanned.
            while (checkType.BaseType != null)
            {
                if (checkType == typeof(MonoBehaviour))
                {
                    break;
                }

                CreateSourceKeyfields(ref entityKeyFields, GetTypeKeyFields(checkType));
                checkType = checkType.BaseType;
            }

            entKeyFields[sourceType] = entityKeyFields;
        }

        /// <summary>
        /// Same walk as the key fields; fields from every level that share an output name are all
        /// kept under it.
        /// </summary>
        static void DoSourceEntityOutputReflection(Type sourceType)
        {
            Dictionary<string, List<FieldInfo>> entityOutputs = new Dictionary<string, List<FieldInfo>>();

            CreateSourceOutputs(ref entityOutputs, GetTypeOutputs(sourceType));
            Type checkType = sourceType;
            while (checkType.BaseType != null)
            {
                if (checkType == typeof(MonoBehaviour))
                {
                    break;
                }

                CreateSourceOutputs(ref entityOutputs, GetTypeOutputs(checkType));
                checkType = checkType.BaseType;
            }

            entOutputs[sourceType] = entityOutputs;
        }

        /// <summary>
        /// Same walk; for an input name defined at several levels, the first one found, from the
        /// most-derived type, is kept.
        /// </summary>
        static void DoSourceEntityInputFuncReflection(Type sourceType)
        {
            Dictionary<string, SourceInputFunc> entityInputFuncs = new Dictionary<string, SourceInputFunc>();

            CreateSourceInputFuncs(ref entityInputFuncs, GetTypeInputFuncs(sourceType));
            Type checkType = sourceType;
            while (checkType.BaseType != null)
            {
                if (checkType == typeof(MonoBehaviour))
                {
                    break;
                }

                CreateSourceInputFuncs(ref entityInputFuncs, GetTypeInputFuncs(checkType));
                checkType = checkType.BaseType;
            }

            entInputFuncs[sourceType] = entityInputFuncs;
        }

        /// <summary>
        /// A key name seen for the first time creates its entry with that field type. Every
        /// occurrence, new or not, appends its FieldInfo, so one key can list several fields.
        /// </summary>
        static void CreateSourceKeyfields(ref Dictionary<string, SourceKeyField> entKeyfields, List<SourceReflectionKeyValue> reflKeyvalues)
        {
            for (int i = 0; i < reflKeyvalues.Count; ++i)
            {
                SourceReflectionKeyValue keyVal = reflKeyvalues[i];
                if (!entKeyfields.ContainsKey(keyVal.keyname))
                {
                    SourceKeyField newKeyField = new SourceKeyField();
                    newKeyField.fieldType = keyVal.definition.fieldType;
                    entKeyfields[keyVal.keyname] = newKeyField;
                }

                entKeyfields[keyVal.keyname].fields.Add(keyVal.field);
            }
        }

        /// <summary>
        /// Appends every field of each output name, creating the list on first sight; nothing is
        /// deduplicated.
        /// </summary>
        static void CreateSourceOutputs(ref Dictionary<string, List<FieldInfo>> entOutputs, Dictionary<string, List<FieldInfo>> reflOutputs)
        {
            for (int i = 0; i < reflOutputs.Count; ++i)
            {
                var outputField = reflOutputs.ElementAt(i);
                if (!entOutputs.ContainsKey(outputField.Key))
                {
                    entOutputs[outputField.Key] = new List<FieldInfo>();
                }

                foreach (FieldInfo info in outputField.Value)
                {
                    entOutputs[outputField.Key].Add(info);
                }
            }
        }

        /// <summary>
        /// Adds an input only when its name is new, so earlier entries win.
        /// </summary>
        static void CreateSourceInputFuncs(ref Dictionary<string, SourceInputFunc> entInputFuncs, Dictionary<string, SourceInputFunc> reflInputFuncs)
        {
            for (int i = 0; i < reflInputFuncs.Count; ++i)
            {
                var inputFunc = reflInputFuncs.ElementAt(i);
                if (!entInputFuncs.ContainsKey(inputFunc.Key))
                {
                    entInputFuncs[inputFunc.Key] = inputFunc.Value;
                }
            }
        }


        /// <summary>
        /// Groups the type's instance fields, public and non-public, by DEFINE_OUTPUT name; several
        /// fields may share one name.
        /// </summary>
        static Dictionary<string, List<FieldInfo>> GetTypeOutputs(Type sourceType)
        {
            Dictionary<string, List<FieldInfo>> entOutputs = new Dictionary<string, List<FieldInfo>>();
            FieldInfo[] validFields = sourceType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < validFields.Length; ++i)
            {
                FieldInfo info = validFields[i];
                DEFINE_OUTPUT outputAttrib = (DEFINE_OUTPUT)Attribute.GetCustomAttribute(info, typeof(DEFINE_OUTPUT));

                if (outputAttrib != null)
                {
                    if (!entOutputs.ContainsKey(outputAttrib.outputName))
                    {
                        entOutputs[outputAttrib.outputName] = new List<FieldInfo>();
                    }

                    entOutputs[outputAttrib.outputName].Add(info);
                }
            }

            return entOutputs;
        }

        /// <summary>
        /// Lists every instance field carrying DEFINE_KEYFIELD as a key name, field and attribute
        /// triple; duplicate names are merged later by CreateSourceKeyfields.
        /// </summary>
        static List<SourceReflectionKeyValue> GetTypeKeyFields(Type sourceType)
        {
            List<SourceReflectionKeyValue> entKeyfields = new List<SourceReflectionKeyValue>();

            FieldInfo[] validFields = sourceType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < validFields.Length; ++i)
            {
                FieldInfo info = validFields[i];
                DEFINE_KEYFIELD keyAttrib = (DEFINE_KEYFIELD)Attribute.GetCustomAttribute(info, typeof(DEFINE_KEYFIELD));

                if (keyAttrib != null)
                {
                    SourceReflectionKeyValue newKey = new SourceReflectionKeyValue();
                    newKey.keyname = keyAttrib.keyName;
                    newKey.field = info;
                    newKey.definition = keyAttrib;

                    entKeyfields.Add(newKey);
                }
            }

            return entKeyfields;
        }

        /// <summary>
        /// Maps DEFINE_INPUTFUNC names to their method and the field type the attribute declares. A
        /// second method with the same name in one lookup is logged and skipped, keeping the one
        /// reflection returned first.
        /// </summary>
        static Dictionary<string, SourceInputFunc> GetTypeInputFuncs(Type sourceType)
        {
            Dictionary<string, SourceInputFunc> entityInputFuncs = new Dictionary<string, SourceInputFunc>();

            MethodInfo[] classMethods = sourceType.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            for (int i = 0; i < classMethods.Length; ++i)
            {
                MethodInfo info = classMethods[i];
                DEFINE_INPUTFUNC inputAttrib = (DEFINE_INPUTFUNC)Attribute.GetCustomAttribute(info, typeof(DEFINE_INPUTFUNC));

                if (inputAttrib != null)
                {
                    if (entityInputFuncs.ContainsKey(inputAttrib.inputFuncName))
                    {
                        Debug.LogWarning("Double inputfunc declaration " + inputAttrib.inputFuncName);
                        continue;
                    }

                    SourceInputFunc newInputFunc = new SourceInputFunc();
                    newInputFunc.theMethod = info;
                    newInputFunc.funcType = inputAttrib.fieldType;

                    entityInputFuncs[inputAttrib.inputFuncName] = newInputFunc;
                }
            }

            return entityInputFuncs;
        }
        /* END REFLECTION */

        public static bool IsEntityRegistered(string className)
        {
            // Logs a warning for unknown names, so every failed GetEntityType lookup is logged
            // too.
            bool valid = registeredEntities.ContainsKey(className);
            if (!valid)
            {
                Debug.LogWarning("Entity " + className + " does not exist/is not registered.");
            }

            return valid;
        }

        /// <summary>
        /// Returns null for an unregistered class name.
        /// </summary>
        public static Type GetEntityType(string className)
        {
            if (!IsEntityRegistered(className)) return null;
            return registeredEntities[className];
        }

        /// <summary>
        /// Official "source" entity manager will handle assignment of KV pairs and firing events.
        /// </summary>
        public static void RegisterEntity(CBaseEntity entity)
        {
            // Registering lazily creates the host, so entities can register before anything calls
            // Init.
            if (!initialized)
            {
                Init(true);
            }

            // Hard check just incase.
            if (entitiesList.Contains(entity))
            {
                return;
            }

            // Appending puts the entity last, so searches find it after everything registered
            // before it.
            entitiesList.Add(entity);
        }

        /// <summary>
        /// Only an entity that is in the list is removed. Its queue entry goes too, so outputs it
        /// queued as caller and that are still waiting get cancelled, as with CancelEvents.
        /// </summary>
        public static void RemoveEntity(CBaseEntity entity)
        {
            if (entitiesList.Contains(entity))
            {
                entitiesList.Remove(entity);

                // Destroy any outputs that were to be handled...
                if (EventQueue.eventQueue.ContainsKey(entity))
                {
                    EventQueue.eventQueue.Remove(entity);
                }
            }
        }
        #region Entity_Search_Functions
        // Method useful for those enumerators such as and such, or also some output parameter search strings.
        public static CBaseEntity FindEntityByIndex(int index)
        {
            // Out-of-range indexes in either direction return null rather than throwing.
            if (index < 0)
            {
                return null;
            }

            if (index >= entitiesList.Count)
            {
                return null;
            }

            return entitiesList[index];
        }

        /// <summary>
        /// Finds the next entity after startEntity with this target name, or the first one when
        /// startEntity is null. Empty and null names match nothing. A name starting with '!' is
        /// resolved through FindEntityProcedural on the first call only, and returns null once a
        /// start entity is given, which ends a caller's search loop after one result.
        /// </summary>
        public static CBaseEntity FindEntityByName(CBaseEntity startEntity, string target, CBaseEntity searchingEntity = null, CBaseEntity activator = null, CBaseEntity caller = null)
        {
            if (target == "" || target == null)
            {
                return null;
            }

            if (target[0] == '!')
            {
                // Special targetname naming:
                if (startEntity == null)
                {
                    return FindEntityProcedural(target, searchingEntity, activator, caller);
                }
                else
                {
                    return null; // invalid naming.
                }
            }
            else
            {
                int listIteration = 0;
                if (startEntity != null)
                {
                    // IndexOf plus one resumes just after the previous match. Example: with
                    // matches at indexes 2 and 5, starting from the entity at index 2 begins the
                    // scan at 3 and returns the one at index 5.
                    listIteration = entitiesList.IndexOf(startEntity) + 1; // Skip on the end and start from the current entity
                }

                // When the start entity is last, nothing follows it.
                if (listIteration == entitiesList.Count)
                {
                    return null;
                }

                for (int i = listIteration; i < entitiesList.Count; i++)
                {
                    CBaseEntity ent = entitiesList[i];
                    if (ent != null && ent.targetName == target)
                    {
                        return ent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same resumable scan as FindEntityByName, but by className and with no reserved names.
        /// </summary>
        public static CBaseEntity FindEntityByClassName(CBaseEntity startEntity, string name)
        {
            int listIteration = 0;
            if (startEntity != null)
            {
                listIteration = entitiesList.IndexOf(startEntity) + 1; // Skip on the end and start from the current entity
            }

            for (int i = listIteration; i < entitiesList.Count; ++i)
            {
                CBaseEntity ent = entitiesList[i];
                if (ent != null && ent.className == name)
                {
                    return ent;
                }
            }

            return null;
        }

        /// Find the entity using a reserved name.
        /// !activator - The activator that triggered this event.
        /// !caller - The caller that has triggered this event.
        /// !player or !player# - the local player.
        /// !self - whatever entity called this method, not used for events like above.
        /// !picker - Not used
        public static CBaseEntity FindEntityProcedural(string name, CBaseEntity searchingEntity = null, CBaseEntity activator = null, CBaseEntity caller = null)
        {
            // Names are matched exactly, so each reserved name maps to one case, and any other '!'
            // name logs a warning and returns null. The name must not be empty; a name without '!'
            // returns null.
            if (name[0] == '!')
            {
                switch (name)
                {
                    // Always the player at index 0.
                    case "!player": return SourcePlayer.PlayerByIndex(0);
                    case "!activator": return activator;
                    case "!caller": return caller;
                    case "!picker": return null;
                    case "!self": return searchingEntity;
                    default: Debug.LogWarning("Invalid entity search name " + name); return null;
                }
            }

            return null;
        }

        // Get the registered classname from the class type.
        public static string GetClassEntityName(Type @class)
        {
            // Reverse lookup over the registry. When several class names map to the same type,
            // FirstOrDefault returns whichever the dictionary enumerates first; an unregistered
            // type gives an empty string.
            if (registeredEntities.ContainsValue(@class))
            {
                return registeredEntities.FirstOrDefault(x => x.Value == @class).Key;
            }

            return "";
        }

        /// <summary>
        /// Linear scan of the entity list comparing game objects, skipping entries that compare
        /// equal to null.
        /// </summary>
        public static bool IsSourceEntity(GameObject obj)
        {
            for (int i = 0; i < entitiesList.Count; ++i)
            {
                CBaseEntity ent = entitiesList[i];
                if (ent == null) continue;

                if (ent.gameObject == obj)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
