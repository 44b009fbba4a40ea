// Entity files write FIELD_VOID, FIELD_FLOAT, ... bare; SourceVector3 and Vector3 keyfields both take
// ConvertUtils.StringToVector's value, so the two are one type.
global using static SourceFieldTypes;
global using SourceVector3 = UnityEngine.Vector3;
