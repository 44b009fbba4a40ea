/*
 * Copies the game and mod from the assigned profile into the static SourceConfiguration and, in
 * the editor only, the profile's editor path when it is not empty. Awake registers the instance
 * and applies the profile only if SourceConfiguration reports settings not yet loaded.
 */
using UnityEngine;

namespace S2U
{
    public class S2USettings : MonoBehaviour
    {
        private static S2USettings inst;

        public SourceGameProfile gameProfile;

        public static S2USettings Inst
        {
            get
            {
                // With no registered instance, searches the loaded scenes; a null result is
                // stored, so the next call searches again.
                return inst ?? (inst = FindObjectOfType<S2USettings>());
            }
        }

        private void Awake()
        {
            inst = this;
            if (!SourceConfiguration.settingsLoaded)
            {
                ApplySettings();
            }
            PrepareLaunchParameters();
        }

        public void ApplySettings()
        {
            SourceConfiguration.game = gameProfile.game;
            SourceConfiguration.mod = gameProfile.mod;
            if (Application.isEditor && !string.IsNullOrEmpty(gameProfile.GetEditorPath()))
            {
                SourceConfiguration.path = gameProfile.GetEditorPath();
            }
        }

        private void PrepareLaunchParameters()
        {
            System.Environment.GetCommandLineArgs();
        }
    }
}
