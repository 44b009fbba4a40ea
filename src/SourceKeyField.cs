using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
/// <summary>
/// This is a container class that is supposed to house FGDKeyField classes and field enums with them.
/// </summary>
public class SourceKeyField
{
    /// <summary>
    /// The field theselves
    /// </summary>
    public List<FieldInfo> fields = new List<FieldInfo>();
    /// <summary>
    /// The reason why this is a new container class is because this field type can be anything.
    /// </summary>
    public SourceFieldTypes fieldType;
}
