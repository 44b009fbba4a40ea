/*
 * Turns a map "light" entity into a Unity Light whose color, range and intensity come from its key
 * fields. Lights that have a name, a style or a pattern also get a think loop that plays a pattern
 * string, one character every 0.1 s. Each character sets the intensity as a fraction or multiple
 * of the starting intensity saved at load. The TurnOn and TurnOff inputs enable or disable the
 * component. While it is disabled the pattern stops advancing, and TurnOn restarts the pattern
 * from its first character.
 */
using S2U;
using UnityEngine;

[LINK_ENTITY_TO_CLASS("light", typeof(BaseLight))]
public class BaseLight : CBaseEntity
{
    /// <summary>
    /// Spawn-flag bit checked at the end of loading; when it is set, the light is switched off
    /// through the TurnOff input after all setup is done.
    /// </summary>
    public readonly static int SF_LIGHT_START_OFF = 1;

    public Light light;

    #region Inspector Keyfields

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_LIGHT, "_light")]
    private SourceLight m_lightColor;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_LIGHT, "_lightHDR")]
    private SourceLight m_lightColorHDR;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_FLOAT, "_lightHDRscale")]
    private float m_lightHDRscale;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_INTEGER, "style")]
    private int m_lightStyle;

    [DEFINE_KEYFIELD(SourceFieldTypes.FIELD_STRING, "pattern")]
    private string m_lightPattern;

    #endregion

    /// <summary>
    /// Index of the next pattern character to apply; it wraps to 0 after the last character.
    /// </summary>
    int curLightPattern = 0;
    const int alphabetCount = 26;
    float startIntensity;

   /// <summary>
   /// Built-in patterns chosen by style number. Each character is one 0.1 s brightness step, read
   /// by SetLightStyle.
   /// </summary>
   static string[] g_DefaultLightstyles = {
              "m",    // 0 normal
              "mmnmmommommnonmmonqnmmo",    // 1 FLICKER (first variety)
              "abcdefghijklmnopqrstuvwxyzyxwvutsrqponmlkjihgfedcba",    // 2 SLOW STRONG PULSE
              "mmmmmaaaaammmmmaaaaaabcdefgabcdefg",    // 3 CANDLE (first variety)
              "mamamamamama",                                           // 4 FAST STROBE
              "jklmnopqrstuvwxyzyxwvutsrqponmlkj",    // 5 GENTLE PULSE 1
              "nmonqnmomnmomomno",    // 6 FLICKER (second variety)
              "mmmaaaabcdefgmmmmaaaammmaamm",    // 7 CANDLE (second variety)
              "mmmaaammmaaammmabcdefaaaammmmabcdefmmmaaaa",    // 8 CANDLE (third variety)
              "aaaaaaaazzzzzzzz",    // 9 SLOW STROBE (fourth variety)
              "mmamammmmammamamaaamammma",    // 10 FLUORESCENT FLICKER
              "abcdefghijklmnopqrrqponmlkjihgfedcba",    // 11 SLOW PULSE NOT FADE TO BLACK
              "mmnnmmnnnmmnn"};

    public override void OnEntityLoaded(bool loadedFromEditor, string game, int bspVersion)
    {
        base.OnEntityLoaded(loadedFromEditor, game, bspVersion);

        light = gameObject.AddComponent<Light>();

        light.color = m_lightColor;
        light.range = m_lightColor.lightIntensity / 48;
        // Maps 0-255 brightness onto 0-3, e.g. 255 gives 3 and 85 gives 1. Pattern steps later
        // scale from this value.
        light.intensity = (m_lightColor.lightIntensity / 255f) * 3f;
        startIntensity = light.intensity;

        // A named light with no style and no pattern still thinks, but UpdateLightPattern returns
        // at once because its pattern is empty.
        if (!string.IsNullOrEmpty(targetName) || m_lightStyle > 0 || !string.IsNullOrEmpty(m_lightPattern))
        {
            SetThink(PatternThink);
            SetNextThink(Time.time + 0.1f);
        }
        else
        {
            // Clears bit 8 (value 256), so a light with no name, style or pattern stops lighting
            // layer 8.
            light.cullingMask &= ~(256);
        }

        if(m_lightStyle > 0 && string.IsNullOrEmpty(m_lightPattern))
        {
            // An explicit pattern wins over the style. Subtracting 32 here and adding it back in
            // GetDefaultLightstyleString gives styles 1 to 31 their own index, e.g. style 4
            // becomes -28 and then 4 ("mamama..."). Styles from 32 upward land on index style -
            // 32.
            m_lightPattern = GetDefaultLightstyleString(m_lightStyle - 32);
        }

        if(HasSpawnFlags(SF_LIGHT_START_OFF))
        {
            AcceptInput("TurnOff", this, this, null);
        }
    }

    public void PatternThink()
    {
        UpdateLightPattern();
        SetNextThink(Time.time + 0.1f);
    }

    protected void UpdateLightPattern()
    {
        // While the light is off, curLightPattern does not advance.
        if (!light.enabled)
            return;

        if (string.IsNullOrEmpty(m_lightPattern))
            return;

        SetLightStyle(m_lightPattern[curLightPattern]);

        curLightPattern++;

        if (curLightPattern >= m_lightPattern.Length)
            curLightPattern = 0;
    }

    private void SetLightStyle(char lightChar)
    {
        //Lowercase and uppercase letters map to the same value.
        var c = (lightChar % 32) - 1;

        // 'a' is dark, 'm' (c = 12) is startIntensity and 'z' (c = 25) twice it, in even steps
        // between: c = 13 gives 1 + 1/13 of startIntensity.
        float light_level = c <= 12 ? c / 12f : 1f + (c - 12) / 13f;

        // E.g. 'g' (c = 6) gives half of startIntensity.
        light_level *= startIntensity;

        light.intensity = light_level;
    }

    /// <summary>
    /// Any index past the table falls back to "m", a steady light at startIntensity.
    /// </summary>
    private string GetDefaultLightstyleString(int styleIndex)
    {
        if (styleIndex < 0)
            styleIndex += 32;

        if (styleIndex < g_DefaultLightstyles.Length)
            return g_DefaultLightstyles[styleIndex];

        return "m";
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "TurnOn")]
    public void InputTurnOn(inputdata_t inputdata)
    {
        light.enabled = true;

        // Resetting the index makes a re-enabled light play its pattern from the start.
        curLightPattern = 0;
    }

    [DEFINE_INPUTFUNC(SourceFieldTypes.FIELD_VOID, "TurnOff")]
    public void InputTurnOff(inputdata_t inputdata)
    {
        light.enabled = false;
    }
}
