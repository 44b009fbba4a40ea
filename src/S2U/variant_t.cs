/*
 * Stores one value in a serializable container that has a backing field per kind and a
 * SourceFieldTypes tag, fieldType, naming the live one. The typed setters store a value and retag
 * it. Set converts an arbitrary object, or another variant's boxed value, into the slot its type
 * argument picks, and GetValueObject boxes the live value back. ConvertVal retypes the held value
 * in place from float, integer or string. The Bool, String, Int and Float getters check the tag
 * and return a fallback on mismatch, so a value must be read, or first converted, under the type
 * it was stored as.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace S2U
{
    /// <summary>
    /// Unity serializes the private backing fields marked SerializeField, while HideInInspector
    /// keeps them out of the Inspector, so the value and its tag persist with the owning object.
    /// </summary>
    [Serializable]
    public class variant_t
    {
        // helper enport based-off of the 'type', for less manual casting, primited IO only

        [HideInInspector]
        [SerializeField]
        bool bVal;

        /// <summary>
        /// Starts as an empty string rather than null, so the string branches of ConvertVal can
        /// compare and split it before any SetString.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        string iszVal = String.Empty;

        [HideInInspector]
        [SerializeField]
        int iVal;

        [HideInInspector]
        [SerializeField]
        float flVal;

        [HideInInspector]
        [SerializeField]
        char charVal;

        [HideInInspector]
        [SerializeField]
        Vector3 vecVal = Vector3.zero;

        [HideInInspector]
        [SerializeField]
        Color32 colorVal;

        /// <summary>
        /// Public tag choosing which backing field is live; assigning it directly retypes the value
        /// without converting it.
        /// </summary>
        public SourceFieldTypes fieldType;

        public override string ToString()
        {
            // Falls back to object.ToString, which yields the type's full name, not the stored
            // value.
            return base.ToString();
        }

        public variant_t()
        {
            // A new variant is void, so each tag-checked getter returns its fallback until a
            // setter or Set runs.
            fieldType = SourceFieldTypes.FIELD_VOID;
            iVal = 0;
        }

        public bool Bool
        {
            get
            {
                // Returns false for any other tag, even for an integer 1; call
                // ConvertVal(FIELD_BOOLEAN) first to read such a value as a bool.
                if (fieldType == SourceFieldTypes.FIELD_BOOLEAN)
                    return bVal;

                return false;
            }
        }

        public string String
        {
            get
            {
                if (fieldType == SourceFieldTypes.FIELD_STRING)
                    return iszVal;

                // For a non-string tag this returns the type name from ToString, not a text form
                // of the value.
                return ToString();
            }
        }
        public int Int
        {
            get
            {
                // A FIELD_SHORT value also lives in iVal but reads as 0 here, since only the
                // FIELD_INTEGER tag is accepted.
                if (fieldType == SourceFieldTypes.FIELD_INTEGER)
                    return iVal;

                return 0;
            }
        }
        public float Float
        {
            get
            {
                if (fieldType == SourceFieldTypes.FIELD_FLOAT)
                    return flVal;

                return 0.0f;
            }
        }
        public Color32 Color32
        {
            get
            {
                // No tag check, so this returns whatever was last stored, even after the tag has
                // moved to another type.
                return colorVal;
            }
        }
        public Vector3 Vector3D
        {
            get
            {
                // No tag check, so it serves FIELD_VECTOR, FIELD_POSITION_VECTOR and a 2D value
                // from Set, whose z is 0.
                return vecVal;
            }
        }

        public void SetBool(bool b)
        {
            bVal = b;
            fieldType = SourceFieldTypes.FIELD_BOOLEAN;
        }

        public void SetString(string str)
        {
            iszVal = str;
            fieldType = SourceFieldTypes.FIELD_STRING;
        }

        public void SetInt(int val)
        {
            iVal = val;
            fieldType = SourceFieldTypes.FIELD_INTEGER;
        }

        public void SetFloat(float val)
        {
            flVal = val;
            fieldType = SourceFieldTypes.FIELD_FLOAT;
        }

        public void SetVector3D(Vector3 vector)
        {
            vecVal = vector;
            fieldType = SourceFieldTypes.FIELD_VECTOR;
        }

        /// <summary>
        /// Shares vecVal with SetVector3D; only the tag differs, and GetValueObject returns vecVal
        /// for both tags.
        /// </summary>
        public void SetPositionVector3D(Vector3 vector)
        {
            vecVal = vector;
            fieldType = SourceFieldTypes.FIELD_POSITION_VECTOR;
        }

        public void SetColor32(Color32 color)
        {
            colorVal = color;
            fieldType = SourceFieldTypes.FIELD_COLOR32;
        }

        public void Set(SourceFieldTypes fieldType, object dataIn)
        {
            // The tag is assigned before the switch, so the default branch can overwrite it with
            // FIELD_VOID for types Set cannot store.
            this.fieldType = fieldType;
            variant_t variantInput = dataIn as variant_t;
            // A variant_t argument is unwrapped to its boxed value, so Set(FIELD_FLOAT, other)
            // converts the other variant's current contents, and a void variant unwraps to null.
            object data = variantInput != null ? variantInput.GetValueObject() : dataIn;
            switch (fieldType)
            {
                case SourceFieldTypes.FIELD_CHARACTER:
                    charVal = Convert.ToChar(data);
                    break;
                // True for "1", "true" (in any case), the boxed bool true and the number 1.
                case SourceFieldTypes.FIELD_BOOLEAN:
                    bVal = Convert.ToString(data, CultureInfo.InvariantCulture).ToLower() is "1" or "true";
                    break;
                // A vector, as another vector variant holds, is taken as it is; text is parsed.
                case SourceFieldTypes.FIELD_VECTOR:
                    vecVal = data is Vector3 ? (Vector3)data : ConvertUtils.StringToVector(data.ToString());
                    break;
                case SourceFieldTypes.FIELD_VECTOR2D:
                    // Splits on single spaces and parses the first two parts in the invariant
                    // culture; "1.5 2" stores (1.5, 2, 0) in vecVal through the Vector2-to-Vector3
                    // conversion, which Vector3D then reads back.
                    string[] parts = data.ToString().Split(new char[] { ' ' });
                    vecVal = new Vector2(Convert.ToSingle(parts[0], CultureInfo.InvariantCulture), Convert.ToSingle(parts[1], CultureInfo.InvariantCulture));
                    break;
                case SourceFieldTypes.FIELD_COLOR32:
                    colorVal = ConvertUtils.stringToColor(data as string, 255);
                    break;
                case SourceFieldTypes.FIELD_FLOAT:
                    // Invariant culture, so "0.5" parses the same under any locale.
                    flVal = Convert.ToSingle(data, CultureInfo.InvariantCulture);
                    break;
                case SourceFieldTypes.FIELD_INTEGER:
                    iVal = Convert.ToInt32(data);
                    break;
                case SourceFieldTypes.FIELD_SHORT:
                    // Convert.ToInt16 throws OverflowException outside -32768..32767, for example
                    // on 40000, before iVal is touched; GetValueObject casts the value back to
                    // short.
                    iVal = Convert.ToInt16(data);
                    break;
                case SourceFieldTypes.FIELD_STRING:
                    iszVal = data.ToString();
                    break;
                default:
                    iVal = 0;
                    this.fieldType = SourceFieldTypes.FIELD_VOID;
                    break;
            }
        }

        /// <summary>
        /// Boxes the current value in its stored type. Other types, FIELD_MODELNAME among them, fall
        /// to the default case and return iszVal.
        /// </summary>
        public object GetValueObject()
        {
            switch (this.fieldType)
            {
                case SourceFieldTypes.FIELD_CHARACTER:
                    return this.charVal;
                case SourceFieldTypes.FIELD_COLOR32:
                    return this.colorVal;
                case SourceFieldTypes.FIELD_BOOLEAN:
                    return this.bVal;
                case SourceFieldTypes.FIELD_FLOAT:
                    return this.flVal;
                case SourceFieldTypes.FIELD_INTEGER:
                    return this.iVal;
                case SourceFieldTypes.FIELD_SHORT:
                    // Boxed as short, so a caller must unbox it as short before widening it.
                    return (short)this.iVal;
                case SourceFieldTypes.FIELD_VECTOR:
                case SourceFieldTypes.FIELD_POSITION_VECTOR:
                    return this.vecVal;
                case SourceFieldTypes.FIELD_STRING:
                    return this.iszVal;
                case SourceFieldTypes.FIELD_VOID:
                    // Void yields null, which Set receives as the data when it is given a void
                    // variant.
                    return null;
                default:
                    return this.iszVal;
            }
        }

        /// <summary>
        /// Retypes the held value in place and returns true on success or when no change is needed;
        /// an unsupported pair returns false and leaves both value and tag as they were.
        /// </summary>
        public bool ConvertVal(SourceFieldTypes newType)
        {
            if (this.fieldType == newType)
            {
                return true;
            }
            if (newType == SourceFieldTypes.FIELD_VOID)
            {
                // Goes through Set's default branch, which zeroes iVal and tags the value void.
                this.Set(newType, 0);
                return true;
            }
            if (newType == SourceFieldTypes.FIELD_INPUT)
            {
                // Reports success without touching the value or its tag.
                return true;
            }

            switch (this.fieldType)
            {
                case SourceFieldTypes.FIELD_FLOAT:
                    switch (newType)
                    {
                        case SourceFieldTypes.FIELD_INTEGER:
                            // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                            this.SetInt((int)this.flVal);
                            break;
                        case SourceFieldTypes.FIELD_BOOLEAN:
                            this.SetBool(this.flVal != 0f);
                            break;
                        default:
                            return false;
                    }
                    return true;
                case SourceFieldTypes.FIELD_INTEGER:
                    switch (newType)
                    {
                        case SourceFieldTypes.FIELD_FLOAT:
                            this.SetFloat(this.iVal);
                            break;
                        case SourceFieldTypes.FIELD_BOOLEAN:
                            this.SetBool(this.iVal != 0);
                            break;
                        default:
                            return false;
                    }
                    return true;
                case SourceFieldTypes.FIELD_STRING:
                    switch (newType)
                    {
                        case SourceFieldTypes.FIELD_INTEGER:
                            // Empty text becomes 0; any other text must be an integer in the
                            // current culture, since Convert.ToInt32 throws FormatException for
                            // text such as "1.5" or "abc".
                            if (this.iszVal != "")
                            {
                                this.SetInt(Convert.ToInt32(this.iszVal));
                            }
                            else
                            {
                                this.SetInt(0);
                            }
                            break;
                        case SourceFieldTypes.FIELD_FLOAT:
                            if (this.iszVal != "")
                            {
                                // Invariant culture, as the vector branch, so "1.5" parses the same
                                // under any locale.
                                this.SetFloat(Convert.ToSingle(this.iszVal, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                this.SetFloat(0f);
                            }
                            return true;
                        case SourceFieldTypes.FIELD_BOOLEAN:
                            if (this.iszVal != "")
                            {
                                // Only integer text is accepted here: "0" gives false and "2"
                                // gives true, while "true" makes Convert.ToInt32 throw
                                // FormatException.
                                this.SetBool(Convert.ToInt32(this.iszVal) != 0);
                            }
                            else
                            {
                                this.SetBool(false);
                            }
                            break;
                        case SourceFieldTypes.FIELD_VECTOR:
                            Vector3 vector = Vector3.zero;
                            string[] vectorParts = this.iszVal.Split(new char[]
                            {
                        ' '
                            });
                            // Needs exactly three space-separated parts; "1 2" or a doubled space
                            // gives another count and leaves the zero vector.
                            if (vectorParts.Length == 3)
                            {
                                vector.x = Convert.ToSingle(vectorParts[0], System.Globalization.CultureInfo.InvariantCulture);
                                vector.y = Convert.ToSingle(vectorParts[1], System.Globalization.CultureInfo.InvariantCulture);
                                vector.z = Convert.ToSingle(vectorParts[2], System.Globalization.CultureInfo.InvariantCulture);
                            }
                            this.SetVector3D(vector);
                            break;
                        case SourceFieldTypes.FIELD_COLOR32:
                            int r = 0;
                            int g = 0;
                            int b = 0;
                            int a = 255;
                            string[] colorParts = this.iszVal.Split(new char[]
                            {
                        ' '
                            });
                            // Only a four-part string is parsed, and any other part count leaves
                            // opaque black, so "255 0 0" gives (0, 0, 0, 255).
                            if (colorParts.Length == 4)
                            {
                                r = Convert.ToInt32(colorParts[0]);
                                g = Convert.ToInt32(colorParts[1]);
                                b = Convert.ToInt32(colorParts[2]);
                                a = Convert.ToInt32(colorParts[3]);
                            }
                            this.SetColor32(new Color32((byte)r, (byte)g, (byte)b, (byte)a));
                            return true;
                        default:
                            return false;
                    }
                    return true;
                default:
                    // Sources other than float, integer and string, such as bool or vector, cannot
                    // be converted and return false.
                    return false;
            }
        }
    }
}
