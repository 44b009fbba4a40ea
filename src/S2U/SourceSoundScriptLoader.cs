/*
 * Builds the sound script table from the game's sound manifest. LoadSoundScriptManifests finds
 * scripts/game_sounds_manifest.txt, records the value of each plain entry as a manifest path, then
 * hands off to LoadEntries. LoadEntries reads each listed file, turns each master key into a
 * SourceSoundScript filled with wave names, volume, pitch and channel, and stores it in
 * SourceAudio.m_soundScripts under its ToString() value. The two methods share
 * m_gameSoundManifests and the loaded flag, which is set only after LoadEntries finishes, so a
 * missing manifest leaves it false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace S2U
{
    public static class SourceSoundScriptLoader
    {
        /// <summary>
        /// Filled by LoadSoundScriptManifests and read by LoadEntries; nothing here clears it.
        /// </summary>
        private static List<string> m_gameSoundManifests = new List<string>();
        /// <summary>
        /// Becomes true only at the end of LoadEntries, after every listed manifest has been
        /// processed.
        /// </summary>
        public static bool loaded = false;

        public static void LoadSoundScriptManifests()
        {
            // Makes repeat calls do nothing once a full load has finished.
            if (loaded)
                return;

            KeyValues loadKV = null;

            //If running on PC, load the source engine VPKs, also if the project using this is running in unity
            if (!(S2UCrossPlatform.IsVPKPlatform()) || Application.isEditor)
            {
                // Used on non-VPK platforms and always in the editor; a null path means the
                // manifest was not found on disk, and the method returns without loading anything.
                string loadFilePath = SourceFileSystem.SearchFileOS("scripts/game_sounds_manifest.txt");
                if (loadFilePath == null)
                {
                    UnityEngine.Debug.LogError("scripts/game_sounds_manifest.txt does not exist!");
                    return;
                }
                loadKV = SourceKeyValuesLoader.Load(loadFilePath);
            }
            else
            {
                // On VPK platforms outside the editor, the manifest is located through
                // SourceFileSearch and parsed from its bytes instead of a disk path.
                SourceFileSearch search = new SourceFileSearch("scripts/game_sounds_manifest.txt");
                if (search.fileFound)
                    loadKV = SourceKeyValuesLoader.Load(search.GetFileBytes());
                else
                {
                    UnityEngine.Debug.LogError("scripts/game_sounds_manifest.txt does not exist!");
                    return;
                }
            }
            
            // Walks the chain of sibling entries; subkeys are skipped and the string of every
            // other entry is kept as a manifest path, whatever its key name.
            KeyValues kvNext = loadKV;
            while (kvNext != null)
            {
                if (!kvNext.isSubkey)
                    m_gameSoundManifests.Add(kvNext.GetString());

                kvNext = kvNext.GetNext();
            }

            LoadEntries();
        }



        private static void LoadEntries()
        {
            // Same guard as the public entry point, so LoadEntries cannot load twice.
            if (loaded)
                return;

            for (int i = 0; i < m_gameSoundManifests.Count; i++)
            {
                // TrimEnd removes trailing whitespace from the path before the search.
                SourceFileSearch search = new SourceFileSearch(m_gameSoundManifests[i].TrimEnd());
                byte[] loadBytes = search.GetFileBytes();

                // A listed file that yields no bytes is skipped without a log message.
                if (loadBytes != null)
                {
                    KeyValues kvNext = SourceKeyValuesLoader.Load(loadBytes);

                    while (kvNext != null)
                    {
                        // Only master keys become sound scripts; other top-level entries are
                        // passed over.
                        if (kvNext.isMasterKey)
                        {
                            SourceSoundScript sourceSoundScript = new SourceSoundScript();
                            sourceSoundScript.m_soundScriptName = kvNext.GetName();
                            KeyValues[] ssContents = kvNext.GetEverythingInKey();

                            for (int l = 0; l < ssContents.Length; l++)
                            {
                                KeyValues ssKV = ssContents[l];
                                if (ssKV.isSubkey)
                                {
                                    // An rndwave block marks the script as random, and its wave
                                    // entries go into the same m_waveNames list as plain wave
                                    // entries.
                                    if (ssKV.GetName() == "rndwave")
                                    {
                                        sourceSoundScript.m_useRandomSound = true; //Assume its a random sound.

                                        KeyValues[] rndWaveContents = ssKV.GetEverythingInKey();
                                        for (int j = 0; j < rndWaveContents.Length; j++)
                                        {
                                            KeyValues rndWaveKV = rndWaveContents[j];
                                            if (rndWaveKV.GetName() == "wave")
                                            {
                                                sourceSoundScript.m_waveNames.Add(rndWaveKV.GetString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    switch (ssKV.GetName())
                                    {
                                        case "wave":
                                            {
                                                sourceSoundScript.m_waveNames.Add(ssKV.GetString());
                                                break;
                                            }
                                        case "volume":
                                            {
                                                sourceSoundScript.VolumeFromString(ssKV.GetString());
                                                break;
                                            }
                                        case "pitch":
                                            {
                                                sourceSoundScript.PitchFromString(ssKV.GetString());
                                                break;
                                            }
                                        case "channel":
                                            {
                                                try
                                                {
                                                    // The value must match a soundchannel_t member name
                                                    // exactly; Enum.Parse also accepts a numeric string.
                                                    sourceSoundScript.m_iChannel = (int)Enum.Parse(typeof(soundchannel_t), ssKV.GetString());
                                                }
                                                catch
                                                {
                                                    // On failure, m_iChannel keeps its earlier value and
                                                    // loading continues with the next entry.
                                                    S2UDebugging.Write("Failed to parse channel for " + sourceSoundScript.m_soundScriptName + ", channel was " + ssKV.GetString(), ConsoleType.Error);
                                                }
                                                break;
                                            }
                                    }
                                }
                            }

                            // The script is stored under its ToString() value, not directly under
                            // m_soundScriptName.
                            SourceAudio.m_soundScripts.Add(sourceSoundScript.ToString(), sourceSoundScript);
                        }
                        kvNext = kvNext.GetNext();
                    }
                }
            }

            loaded = true;
        }
    }
}
