using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace S2U
{
    /// <summary>Links a map classname to the entity class that plays it. Subclasses inherit the link.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class LINK_ENTITY_TO_CLASS : Attribute
    {
        public string className;
        public Type classType;

        public LINK_ENTITY_TO_CLASS(string className, Type classType)
        {
            this.className = className;
            this.classType = classType;
        }
    }

    /// <summary>Names the class and its base class, as the entity declarations do.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DECLARE_CLASS : Attribute
    {
        public Type type;
        public Type baseType;

        public DECLARE_CLASS(Type type, Type baseType)
        {
            this.type = type;
            this.baseType = baseType;
        }
    }

    /// <summary>A field filled from the map key of this name, converted to the field type.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DEFINE_KEYFIELD : Attribute
    {
        public SourceFieldTypes fieldType;
        public string keyName;

        public DEFINE_KEYFIELD(SourceFieldTypes fieldType, string keyName)
        {
            this.fieldType = fieldType;
            this.keyName = keyName;
        }
    }

    /// <summary>A SourceOutput field that the map's connections of this output name fill.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DEFINE_OUTPUT : Attribute
    {
        public string outputName;

        public DEFINE_OUTPUT(string outputName)
        {
            this.outputName = outputName;
        }
    }

    /// <summary>A method taking inputdata_t that receives the input of this name, its parameter converted to the field type.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class DEFINE_INPUTFUNC : Attribute
    {
        public SourceFieldTypes fieldType;
        public string inputFuncName;

        public DEFINE_INPUTFUNC(SourceFieldTypes fieldType, string inputFuncName)
        {
            this.fieldType = fieldType;
            this.inputFuncName = inputFuncName;
        }
    }

    /// <summary>One connection of an output: target name, input, parameter, delay and fire-once.</summary>
    [Serializable]
    public class SourceOutputElement
    {
        public string target = "";
        public CBaseEntity targetEntity;
        public string input = "";
        public string parameterOverride = "";
        public float delay;
        public bool fireOnce;
        public bool firedCompletely;
    }

    /// <summary>An entity output: its connections and its own value.</summary>
    [Serializable]
    public class SourceOutput
    {
        public string m_outputName = "";
        public List<SourceOutputElement> m_outputElements = new List<SourceOutputElement>();
        public variant_t m_Value = new variant_t();

        /// <summary>
        /// Hands each connection to the event queue. A connection with a parameter passes it on;
        /// otherwise the output's own value is passed.
        /// </summary>
        public void FireOutput(CBaseEntity pActivator, CBaseEntity pCaller = null, float fDelay = 0f)
        {
            foreach (SourceOutputElement element in m_outputElements.ToArray())
            {
                variant_t parameter = m_Value;
                if (!string.IsNullOrEmpty(element.parameterOverride))
                {
                    parameter = new variant_t();
                    parameter.Set(SourceFieldTypes.FIELD_STRING, element.parameterOverride);
                }

                SourceEntitySystem.EventQueue.HandleOutput(element, pActivator, pCaller, parameter, fDelay);
            }
        }

        /// <summary>Stores the value, then fires.</summary>
        public void Set(SourceFieldTypes fieldType, object value, CBaseEntity pActivator, CBaseEntity pCaller)
        {
            Init(fieldType, value);
            FireOutput(pActivator, pCaller);
        }

        /// <summary>Stores the value converted to the type, without firing.</summary>
        public void Init(SourceFieldTypes fieldType, object value)
        {
            m_Value.Set(fieldType, value);
        }

        public object Get()
        {
            return m_Value.GetValueObject();
        }

        public float GetMaxDelay()
        {
            return m_outputElements.Count == 0 ? 0f : m_outputElements.Max(e => e.delay);
        }
    }

    public class SourceInputFunc
    {
        public MethodInfo theMethod;
        public SourceFieldTypes funcType;
    }

    public class SourceReflectionKeyValue
    {
        public string keyname;
        public FieldInfo field;
        public DEFINE_KEYFIELD definition;
    }

    /// <summary>An entity's keys and values from the map, in file order.</summary>
    public class SourceKeyValue
    {
        public List<string> keys = new List<string>();
        public List<string> values = new List<string>();
    }
}
