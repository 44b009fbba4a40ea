/*
 * Map-driven game controller: on wake it hides the TV static object, finds two music sources and
 * builds a nav mesh a short time later. Each frame it checks whether player 0 is gone; the first
 * time it is, it shows the static and reloads scene 0 after a random delay. Map inputs change
 * ambient light, music, TV static and the creepy TV flag, remove enemies, and spawn the amogal
 * prefab at a named node. The static flags creepyTVSequence and Amogal.mobile are cleared on
 * restart because static fields keep their values across a scene load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using S2U;

[LINK_ENTITY_TO_CLASS("amon_gamemanager", typeof(GameManager))]
public class GameManager : CBaseEntity
{
    NavMeshSurface navSurf = null;
    bool finishedNav = false;
    /// <summary>
    /// Shared through a static field; set by StartCreepyTVSequence and cleared on uncage, death and
    /// restart.
    /// </summary>
    public static bool creepyTVSequence = false;

    [DEFINE_OUTPUT("OnVideoEnded")]
    public SourceOutput m_onVideoEnded;

    GameObject tvStaticObj = null;
    /// <summary>
    /// Makes the death branch in Update run only once.
    /// </summary>
    bool gameOver = false;
    AudioSource escapeMusic;
    AudioSource samuelMusic;

    IEnumerator RestartGame()
    {
        creepyTVSequence = false; //in case player died
        Amogal.mobile = false; //in case player died
        // Waits a random 3.5 to 7 seconds before reloading.
        yield return new WaitForSeconds(Random.Range(3.5f, 7f));

        // Reloads the scene at build index 0.
        AsyncOperation loadLevel = SceneManager.LoadSceneAsync(0);
        loadLevel.allowSceneActivation = true;
        while (!loadLevel.isDone)
        {
            yield return null;
        }
    }

    #region Inputs

    [DEFINE_INPUTFUNC(FIELD_VOID, "AdjustAmbientLight")]
    void InputAdjustAmbientLight(inputdata_t input)
    {
        RenderSettings.ambientLight = Color.black;
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "RestartGame")]
    void InputRestartGame(inputdata_t input)
    {
        StartCoroutine(RestartGame());
    }
    #endregion

    public override void Awake()
    {
        base.Awake();
        navSurf = gameObject.AddComponent<NavMeshSurface>();
        navSurf.layerMask = 256;

        SourceGraphics.SetTextureFilterMode(FilterMode.Point);

        // The scene must contain these objects: GameObject.Find returns null otherwise and the
        // next call throws.
        tvStaticObj = GameObject.Find("tv/static");
        tvStaticObj.SetActive(false);

        samuelMusic = GameObject.Find("samuelmusic").GetComponent<AudioSource>();
        escapeMusic = GameObject.Find("escapemusic").GetComponent<AudioSource>();

        // Defers the nav mesh build by 0.1 seconds.
        Invoke("PrepareNav", 0.1f);

    }

    void EnablePlayer()
    {
        
        AmongoloPlayer player = SourcePlayer.PlayerByIndex(0) as AmongoloPlayer;
        player.GetComponent<FirstPersonController>().enabled = true;
        player.shotgunWep.enabled = true;
        player.shotgunWep.GetComponent<WeaponSwaying>().enabled = true;
    }

    void PrepareNav()
    {
        navSurf = gameObject.AddComponent<NavMeshSurface>();
        navSurf.layerMask = 256;
        navSurf.BuildNavMesh();
        finishedNav = true;
    }

    public override void Update()
    {
        // A missing player 0 is treated as the player having died.
        if (SourcePlayer.PlayerByIndex(0) == null && gameOver == false)
        {
            creepyTVSequence = false; //in case player died
            Amogal.mobile = false; //in case player died
            gameOver = true;
            EnableTVStatic();
            StartCoroutine(RestartGame());
        }
    }

    public void EnableTVStatic()
    {
        if (SourcePlayer.PlayerByIndex(0) == null)
        {
            // With the player gone, the Camera object's listener is enabled so audio still has a
            // listener.
            GameObject.Find("Camera").GetComponent<AudioListener>().enabled = true;
        }
        tvStaticObj.gameObject.SetActive(true);
    }

    public void DisableTVStatic()
    {
        tvStaticObj.gameObject.SetActive(false);
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "CleanEvil")]
    public void InputCleanEvil(inputdata_t inpdata)
    {
        Zombie[] zombies = FindObjectsOfType<Zombie>();
        foreach(Zombie zombie in zombies)
            Destroy(zombie.gameObject);

        Amogal amon = FindObjectOfType<Amogal>();
        Destroy(amon.gameObject);
    }

    [DEFINE_INPUTFUNC(FIELD_FLOAT, "DoTvStatic")]
    public void InputDoTvStatic(inputdata_t inpdata)
    {
        StaticCreator.Create(inpdata.value.Float);
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "PlayEscapeMusic")]
    public void InputPlayEscapeMusic(inputdata_t inpdata)
    {
        escapeMusic.Play();
    }
    [DEFINE_INPUTFUNC(FIELD_VOID, "PlaySamuelMusic")]
    public void InputPlaySamuelMusic(inputdata_t inpdata)
    {
        samuelMusic.Play();
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "StopEscapeMusic")]
    public void StopEscapeMusic(inputdata_t inpdata)
    {
        escapeMusic.Stop();
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "StartCreepyTVSequence")]
    public void InputStartCreepyTVSequence(inputdata_t inpdata)
    {
        creepyTVSequence = true;
    }

    [DEFINE_INPUTFUNC(FIELD_STRING, "PlayVideo")]
    public void InputPlayVideo(inputdata_t inpdata)
    {
        
    }
    
    [DEFINE_INPUTFUNC(FIELD_STRING, "PlayVideoMonitor")]
    public void InputPlayVideoMonitor(inputdata_t inpdata)
    {
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "UncageAmongal")]
    public void InputUnleashAmongal(inputdata_t inputdata)
    {
        (SourcePlayer.PlayerByIndex(0) as AmongoloPlayer).GetComponent<FirstPersonController>().enabled = true;
        creepyTVSequence = false;

        // The prefab is placed at the node named amogalnode and turned 180 degrees about y.
        CBaseEntity node = SourceEntitySystem.FindEntityByName(null, "amogalnode");
        GameObject amogg = GameObject.Instantiate(Resources.Load<GameObject>("amogal"));
        amogg.transform.position = node.transform.position;
        amogg.transform.Rotate(0, 180,0);
    }

    [DEFINE_INPUTFUNC(FIELD_VOID, "ToggleRunText")]
    public void InputToggleRunText(inputdata_t data)
    {
        // Flips runText on or off; does nothing if there is no UI instance.
        if (AmongoloUI.inst != null)
        {
            if (AmongoloUI.inst.runText.enabled == false)
            {
                AmongoloUI.inst.runText.enabled = true;
                return;
            }
            AmongoloUI.inst.runText.enabled = false;
        }
    }
}
