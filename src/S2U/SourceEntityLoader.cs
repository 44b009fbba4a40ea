/*
 * Turns one entity, given as a flat list of alternating keys and values, into a Unity GameObject
 * with an entity component. Load pairs the list into a SourceKeyValue. LoadOutputs reads the
 * entries after the "hammerid" key as output connections. FinalizeEntity builds the GameObject,
 * attaches the component chosen by classname, hands it the outputs and keyvalues, and calls
 * OnEntityLoaded. Brush entities reuse a model GameObject already held in SourceMap.currentMap, so
 * that map must be loaded first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;
namespace S2U
{
    public class SourceEntityLoader
    {
        public static void Load(List<string> entityInfo, bool loadingFromEditor)
        {
            bool isBrush = false;
            // Only a list whose first key is "model" counts as a brush. A model value such as "*3"
            // loses its first character and indexes models[3], so an unparsable or out-of-range
            // value throws here before anything is built.
            if (entityInfo[0] == "model")
            {
                string modelid = entityInfo[entityInfo.IndexOf("model") + 1].Substring(1);
                int id = int.Parse(modelid);
                GameObject model = SourceMap.currentMap.models[id];
                isBrush = true;
            }
            SourceKeyValue keyvalues = LoadKeyValues(entityInfo);
            var entityOutputs = LoadOutputs(keyvalues);
            FinalizeEntity(entityOutputs, keyvalues, isBrush, loadingFromEditor);
        }

        /// <summary>
        /// Pairs element 0 with 1, 2 with 3 and so on. An odd-length list throws when it reaches
        /// the missing last value.
        /// </summary>
        private static SourceKeyValue LoadKeyValues(List<string> entityInfo)
        {
            //Load keyvalues
            int currentCount = 0;
            SourceKeyValue keyvalues = new SourceKeyValue();
            for (; currentCount < entityInfo.Count; currentCount+=2)
            {
                keyvalues.keys.Add(entityInfo[currentCount]);
                keyvalues.values.Add(entityInfo[currentCount + 1]);
            }
            return keyvalues;
        }

        /// <summary>
        /// Returns an empty dictionary when "hammerid" is the last key. When it is absent, IndexOf
        /// gives -1, plus one is 0, and the result is null. Otherwise it returns one SourceOutput
        /// per distinct key after it.
        /// </summary>
        private static SerializableDictionary<string, SourceOutput> LoadOutputs(SourceKeyValue keyvalue)
        {
            //ignore entities with no outputs
            if(keyvalue.keys[keyvalue.keys.Count-1] == "hammerid")
            {
                return new SerializableDictionary<string, SourceOutput>();
            }

            //Load outputs
            int outputStart = keyvalue.keys.IndexOf("hammerid") + 1;
            if (outputStart == -1 || outputStart == 0)
            {
                return null;
            }
            var entityOutputs = new SerializableDictionary<string, SourceOutput>();
            for (int i = outputStart; i < keyvalue.keys.Count; i++)
            {
                string key = keyvalue.keys[i];
                string value = keyvalue.values[i];
                //create key if not found
                var outputElement = new SourceOutputElement();
                var valueSplit = value.Split(',');
                // Repeated keys such as two OnTrigger entries share one SourceOutput and append to
                // its elements. An empty key gets no entry and is skipped just below.
                if (!entityOutputs.ContainsKey(key) && !String.IsNullOrEmpty(key))
                {
                    entityOutputs.Add(key, new SourceOutput());
                    entityOutputs[key].m_outputName = key;
                }

                if (key == "")
                    continue;

                //add output if all the values are there
                if (valueSplit.Length < 5)
                    continue;
                // A value like "door1,Open,,0.5,-1" gives target door1, input Open, an empty
                // parameterOverride, delay 0.5 and fireOnce false, since only -1 marks an output
                // that can repeat. Values with fewer than five fields leave the output with no
                // elements.
                outputElement.target = valueSplit[0];
                outputElement.input = valueSplit[1];
                outputElement.parameterOverride = valueSplit[2];
                // Invariant culture parses the decimal point the same on every machine locale.
                outputElement.delay = System.Convert.ToSingle(valueSplit[3], CultureInfo.InvariantCulture);
                outputElement.fireOnce = valueSplit[4] != "-1";
                entityOutputs[key].m_outputElements.Add(outputElement);
            }
            return entityOutputs;
        }

        /// <summary>
        /// Brushes take their GameObject from the map's models by the same "*N" index. Other
        /// entities get a fresh one, which is parented under entRoot at the end, while brushes keep
        /// their existing parent.
        /// </summary>
        private static void FinalizeEntity(SerializableDictionary<string, SourceOutput> entityOutputs, SourceKeyValue keyvalues, bool isBrush, bool loadingFromEditor)
        {
            //create gameobject
            GameObject go = isBrush?SourceMap.currentMap.models[Int32.Parse(keyvalues.values[keyvalues.keys.IndexOf("model")].Substring(1))]:new GameObject();

            //lookup to see if there is an entity class for the gameobject and use that class if it exists,otherwise default to base entity
            var entityType = SourceEntitySystem.GetEntityType(GetKeyValueLoader(ref keyvalues, "classname"));
            CBaseEntity sourceEntity = null;
            if(isBrush)
            {
                // The Rigidbody is kinematic with every constraint frozen, so physics never moves
                // the brush.
                var rb = go.AddComponent<Rigidbody>();
                rb.constraints = RigidbodyConstraints.FreezeAll;
                rb.isKinematic = true;
            }
            if(entityType != null)
            {
                // If the found type does not derive from CBaseEntity, the cast yields null and the
                // setup below is skipped, though the component stays added.
                sourceEntity = go.AddComponent(entityType) as CBaseEntity;
            }
            else
            {
                sourceEntity = go.AddComponent<CBaseEntity>();
            }
            
            //setup entity
            if (sourceEntity != null)
            {
                // A null from LoadOutputs becomes an empty dictionary. Outputs are assigned and
                // LoadOutputs runs before the keyvalues are copied, and OnEntityLoaded runs last
                // so it sees both.
                sourceEntity.entityOutputs = entityOutputs == null ? new SerializableDictionary<string, SourceOutput>() : entityOutputs;
                sourceEntity.LoadOutputs();
                for (int i = 0; i < keyvalues.keys.Count; i++)
                {
                    sourceEntity.keyvalues.Add(keyvalues.keys[i],keyvalues.values[i]);
                }

                sourceEntity.OnEntityLoaded(loadingFromEditor, SourceConfiguration.game,S2USettings.Inst.gameProfile.bspVersion);
            }

            if(!isBrush)
                go.transform.parent = SourceMap.currentMap.entRoot.transform;
        }

        private static string GetKeyValueLoader(ref SourceKeyValue keyvalue,string key)
        {
            // Returns the value of the first matching key, or an empty string when the key is
            // absent.
            int keyLoc = keyvalue.keys.IndexOf(key);
            if (keyLoc == -1)
            {
                return "";
            }
            else
            {
                return keyvalue.values[keyLoc];
            }
        }

        //temp data for gameobject creation, easier access
        class SimpleSourceEntityInfo
        {
            public string targetName = "";
            public string className = "";
            public List<string> keys = new List<string>();
            public List<string> values = new List<string>();
        }

    }
}
