/*
 * Caches Unity layer indices when the singleton wakes, then serves static helpers: layer tests and
 * masks built from HRDGameLayer flags, sphere, ray and cone queries that return T components from
 * hit colliders, and XML settings load and save under the persistent data path. Layer fields and
 * masks read zero until Awake runs. A string-keyed memory stores arbitrary objects and lazily
 * fills in objective transforms found by tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Global utility class holding commonly used functions and structs.
/// </summary>
public class HRDGameUtils : SimpleSingleton<HRDGameUtils>
{
    public const short CurrentVersion = 328;
    public const short CompatibleVersion = 325;

    #region Public Members

    /// <summary>
    /// Set in Awake by LayerMask.NameToLayer, which gives -1 for a layer name not defined in the
    /// project.
    /// </summary>
    public static int PlayerLayer;
    public static int NPCLayer;
    public static int InteractableLayer;
    public static int GroundLayer;
    public static int DeadLayer;
    public static int GoodNPCLayer;
    public static int ItemLayer;

    public const float WeaponHeight = 1.3f;

    /// <summary>
    /// Used as tags, not object names: TryToFindAgain passes them to FindGameObjectWithTag during
    /// Awake and on failed Recall calls.
    /// </summary>
    public string AlphaBaseObjectName;
    public string BetaBaseObjectName;
    public string ChargePortObjectName;
    public string PortalAlphaBaseName;

    public static HRDNetType DataNetType;

    #endregion Public Members

    #region Private/Protected Fields

    private static string _SettingsPath = "projecthorde.config";

    /// <summary>
    /// Values are kept as object and cast back in Recall; RememberEntity stores Transforms.
    /// </summary>
    private Dictionary<string, object> _gamememory = new Dictionary<string, object>();
    
    #endregion Private/Protected Fields

    #region Public Properties

    /// <summary>
    /// One bit at the cached index, e.g. layer 8 gives 256; C# masks shift counts to five bits, so
    /// an index of -1 gives 1 &lt;&lt; 31.
    /// </summary>
    public static int NPCLayerMask { get { return 1 << NPCLayer; } }

    public static int PlayerLayerMask { get { return 1 << PlayerLayer; } }

    public static int GroundLayerMask { get { return 1 << GroundLayer; } }

    public static int InteractableLayerMask { get { return 1 << InteractableLayer; } }

    public static int DeadLayerMask { get { return 1 << DeadLayer; } }

    public static int GoodNPCLayerMask { get { return 1 << GoodNPCLayer; } }

    public static int ItemLayerMask { get { return 1 << ItemLayer; } }

    #endregion Public Properties

    #region Public Static Functions

    /// <summary>
    /// True when layerid equals the cached index of any layer whose flag is set, e.g. Player |
    /// Ground with layerid == GroundLayer passes the second test; an empty flag set gives false.
    /// </summary>
    public static bool IsInGameLayer(int layerid, HRDGameLayer layer)
    {
        if ((layer & HRDGameLayer.Player) != 0 && layerid == PlayerLayer)
        {
            return true;
        }
        if ((layer & HRDGameLayer.Ground) != 0 && layerid == GroundLayer)
        {
            return true;
        }
        if ((layer & HRDGameLayer.GoodNPC) != 0 && layerid == GoodNPCLayer)
        {
            return true;
        }
        if ((layer & HRDGameLayer.EnemyNPC) != 0 && layerid == NPCLayer)
        {
            return true;
        }
        if ((layer & HRDGameLayer.Item) != 0 && layerid == ItemLayer)
        {
            return true;
        }
        if ((layer & HRDGameLayer.Dead) != 0 && layerid == DeadLayer)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// ORs the single-bit mask of every set flag, e.g. Player on 8 and Dead on 10 give 256 | 1024 =
    /// 1280; no flags gives 0, which matches nothing in a physics query.
    /// </summary>
    public static int GetCombinedLayer(HRDGameLayer layer)
    {
        int mask = 0;
        if ((layer & HRDGameLayer.Player) != 0)
        {
            mask |= PlayerLayerMask;
        }
        if ((layer & HRDGameLayer.Ground) != 0)
        {
            mask |= GroundLayerMask;
        }
        if ((layer & HRDGameLayer.GoodNPC) != 0)
        {
            mask |= GoodNPCLayerMask;
        }
        if ((layer & HRDGameLayer.EnemyNPC) != 0)
        {
            mask |= NPCLayerMask;
        }
        if ((layer & HRDGameLayer.Dead) != 0)
        {
            mask |= DeadLayerMask;
        }
        if ((layer & HRDGameLayer.Item) != 0)
        {
            mask |= ItemLayerMask;
        }
        return mask;
    }

    #endregion Public Static Functions

    #region Event Handling

    /// <summary>
    /// InitSingleton runs first, then the layer indices are cached, then objectives already in the
    /// scene are looked up by tag.
    /// </summary>
    private void Awake()
    {
        InitSingleton();
        PlayerLayer = LayerMask.NameToLayer("Player");
        NPCLayer = LayerMask.NameToLayer("NPC");
        InteractableLayer = LayerMask.NameToLayer("Interactable");
        GroundLayer = LayerMask.NameToLayer("Ground");
        DeadLayer = LayerMask.NameToLayer("Dead");
        GoodNPCLayer = LayerMask.NameToLayer("GoodNPC");
        ItemLayer = LayerMask.NameToLayer("Item");
        TryToFindAgain();
    }

    public void Remember(string key, object memory)
    {
        _gamememory[key] = memory;
    }

    /// <summary>
    /// Fills a key only while it is absent, so a value from Remember is never replaced. Lookup
    /// errors such as an undefined tag are swallowed, and a missing match leaves the key absent, to
    /// be retried by the next failing Recall.
    /// </summary>
    private void RememberEntity(string key, string tag)
    {
        if (!_gamememory.ContainsKey(key))
        {
            try
            {
                GameObject obj = GameObject.FindGameObjectWithTag(tag);
                if (obj != null)
                {
                    _gamememory[key] = obj.transform;
                }
            }
            catch (Exception)
            {
                //Ignore all exceptions
            }//try to find based on the tag, if possible 
        }
    }

    private void TryToFindAgain()
    {
        // Keys are ObjectiveTag member names from ToString; Recall callers must use those strings.
        RememberEntity(ObjectiveTag.AlphaBase.ToString(), AlphaBaseObjectName);
        RememberEntity(ObjectiveTag.BetaBase.ToString(), BetaBaseObjectName);
        RememberEntity(ObjectiveTag.ChargePort.ToString(), ChargePortObjectName);
        RememberEntity(ObjectiveTag.PortalAlphaBase.ToString(), PortalAlphaBaseName);
    }
    
    /// <summary>
    /// A missing key starts a new tag search but still returns false, so a freshly found object
    /// only comes back on a later call. A value that cannot be cast to T also returns false; memory
    /// is left unchanged either way.
    /// </summary>
    public bool Recall<T>(string key, ref T memory)
    {
        if (!_gamememory.ContainsKey(key))
        {
            TryToFindAgain();
            return false;
        }

        try
        {
            memory = (T)_gamememory[key];
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    // Use this for initialization
    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        // Cancel only raises the ExitGame event; nothing in this class stops the game itself.
        if (Core.GetButtonDown("Cancel"))
        {
            ExitGame();
        }
    }

    #endregion Event Handling

    #region Public Functions
    
    public void ExitGame()
    {
        Core.BroadcastEvent("ExitGame", this);
    }

    /// <summary>
    /// includetrigger picks whether trigger colliders count. Each collider adds its first T
    /// component or nothing, and no hits gives an empty array rather than null.
    /// </summary>
    public static T[] SphereCast<T>(Vector3 center, float radius, int layermask, bool includetrigger = false)
    {
        LayerMask mask = layermask;
        Collider[] cols = null;
        if (includetrigger)
        {
            cols = Physics.OverlapSphere(center, radius,
                mask, QueryTriggerInteraction.Collide);
        }
        else
        {
            cols = Physics.OverlapSphere(center, radius,
                mask, QueryTriggerInteraction.Ignore);
        }
        
        List<T> results = new List<T>();
        if (cols != null && cols.Length > 0)
        {
            foreach (Collider col in cols)
            {
                T obj = col.GetComponent<T>();
                if (obj != null)
                {
                    results.Add(obj);
                }
            }
        }
        return results.ToArray();
    }
    
    public static void LoadSettings()
    {
        string fullpath = string.Format("{0}/{1}", Application.persistentDataPath, _SettingsPath);
        // On a missing or unreadable file Load returns false without assigning, so Settings keeps
        // its current values.
        HRDGameSettings.Load(fullpath, ref Settings);
    }
    
    public static void SaveSettings()
    {
        string fullpath = string.Format("{0}/{1}", Application.persistentDataPath, _SettingsPath);
        Settings.Save(fullpath);
    }

    public static Color GetColor(HRDColorID colortype)
    {
        switch (colortype)
        {
            case HRDColorID.Red:
                return new Color32(255, 150, 150, 255);
            case HRDColorID.Blue:
                return new Color32(100, 150, 255, 255);
            case HRDColorID.Green:
                return Color.green;
            case HRDColorID.LightBlue:
                return new Color32(0, 102, 204, 255);
            case HRDColorID.Orange:
                return new Color32(255, 128, 0, 255);
            case HRDColorID.Pink:
                return new Color32(255, 0, 127, 255);
            case HRDColorID.Purple:
                return new Color32(102, 0, 204, 255);
            case HRDColorID.White:
                return Color.white;
            case HRDColorID.Yellow:
                return Color.yellow;
            default:
                return Color.white;
        }
    }
    
    public static StartGameData Data = null;
    public static HRDGameSettings Settings = new HRDGameSettings();


    /// <summary>
    /// The match id is cleared before SaveSettings so the cleared value is written, and saving
    /// finishes before the scene is loaded.
    /// </summary>
    public static void BackToLobby(bool resetmatch)
    {
        DataNetType = HRDNetType.LobbyClient;
        if (resetmatch)
        {
            Settings.LastMatchID = Guid.Empty;
        }
        SaveSettings();
        SceneManager.LoadScene("Assets/scenes/returnwarroom.unity");
    }

    /// <summary>
    /// With maxhits 1 a single Raycast runs: a hit with T returns it alone, a hit without T still
    /// shortens rayDistance but returns empty, and a miss leaves rayDistance alone. Otherwise hits
    /// fill a new buffer of maxhits, rayDistance becomes the nearest distance and components come
    /// back nearest first, e.g. hits at 4 and 2 give rayDistance 2 and order 2, 4; colliders
    /// without T leave null entries.
    /// </summary>
    public static T[] RayCastLine<T>(Vector3 origin
       , Vector3 direction
       , LayerMask layer
       , int maxhits
       , ref float rayDistance)
    {
        
        int cnt = 0;
        Ray ray = new Ray(origin, direction);
        RaycastHit[] hits = null;
        if (maxhits == 1)
        {
            RaycastHit rch;
            if (Physics.Raycast(ray, out rch, rayDistance, layer, QueryTriggerInteraction.UseGlobal))
            {
                T obj = rch.collider.GetComponent<T>();
                rayDistance = rch.distance;

                // to avoid another array creation
                if (obj != null)
                {
                    return new T[] { obj };
                }
            }
        }
        else
        {
            hits = new RaycastHit[maxhits];
            cnt = Physics.RaycastNonAlloc(ray, hits, rayDistance, layer);
        }
        
        if (cnt == 0)
        {
            return new T[] { };
        }

        // Take(cnt) skips unfilled slots, whose default distance of zero would otherwise win the
        // minimum.
        rayDistance = hits.Take(cnt).Min(x => x.distance);

        IOrderedEnumerable<RaycastHit> res = hits.Where(x => x.collider != null).OrderBy(x => x.distance);
        return Array.ConvertAll(res.ToArray(), x => x.collider.GetComponent<T>());
    }

    /// <summary>
    /// Walks hits nearest first and keeps those with T until the first hit without T, which hides
    /// everything behind it, or until maxhits are taken. E.g. NPC at 1, NPC at 3, wall at 5, NPC at
    /// 7 with maxhits 5 give the first two.
    /// </summary>
    public static T[] RayCastToAll<T>(Vector3 origin, Vector3 direction, float distance, LayerMask layer, int maxhits)
    {
        Ray ray = new Ray(origin, direction);
        RaycastHit[] hits = null;
        
        hits = Physics.RaycastAll(ray, distance, layer);
        bool hitsomethingelse = false;
        int nbhit = 0;
        // The filter mutates hitsomethingelse and nbhit, so it depends on the single in-order
        // enumeration done by ToArray below.
        IEnumerable<RaycastHit> res = hits.OrderBy(x => x.distance).Where(x =>
        {
            //first NPC before a wall in the raycast
            if (!hitsomethingelse && x.collider.GetComponent<T>() != null)
            {
                nbhit++;
                if (nbhit > maxhits)
                {
                    hitsomethingelse = true;
                    return false;
                }
                return true;
            }
            hitsomethingelse = true;
            return false;
        });

        return Array.ConvertAll(res.ToArray(), x => x.collider.GetComponent<T>());
    }


    /// <summary>
    /// Gathers at most 30 colliders from a capsule of radius spreadRadius reaching range along
    /// direction, keeps those inside the horizontal cone and returns their T components. A straight
    /// up or down direction flattens to zero, so every dot is 0 and only a spreadAngle of 90 or
    /// more lets anything through.
    /// </summary>
    public static T[] ConeCast<T>(Vector3 origin, Vector3 direction, Vector3 up, LayerMask layer,
        float range, float spreadRadius, float spreadAngle)
    {
        int cnt = 0;
        Collider[] cols = new Collider[30];
        List<Collider> colsInCone = new List<Collider>(30);
        List<T> comps = new List<T>(30);
        
        direction.Normalize();

        // The overlap capsule
        cnt = Physics.OverlapCapsuleNonAlloc(origin
            , origin + direction * range
            , spreadRadius, cols
            , layer);
        
        if (cnt == 0)
        {
            return comps.ToArray();
        }

        // But the capsule contains things outside of our cone
        // Calculate the two traces outsides of our cone
        Vector3 flatdir = new Vector3(
            direction.x, 0, direction.z).normalized;
        // The cone test works in the horizontal plane and uses each collider's transform position,
        // not its surface. With spreadAngle 45, dotLimit is about 0.707, keeping colliders within
        // 45° either side of the aim, whichever way it points.
        float dotLimit = Mathf.Cos(spreadAngle * Mathf.Deg2Rad);

        Vector3 flatcoldir = Vector3.zero;
        float currentdot = 0;

        for (int i = 0; i < cnt; i++)
        {
            flatcoldir = cols[i].transform.position - origin;
            flatcoldir = new Vector3(flatcoldir.x, 0, flatcoldir.z).normalized;
            currentdot = Vector3.Dot(flatdir, flatcoldir);
            if (currentdot >= dotLimit)
            {
                colsInCone.Add(cols[i]);
            }
        }

        // Finally return the enemies or any other components
        foreach (Collider item in colsInCone)
        {
            T npc = item.gameObject.GetComponent<T>();
            if (npc != null)
                comps.Add(npc);
        }

        return comps.ToArray();
    }

#endregion Public Functions
}

/// <summary>
/// Public fields are what XmlSerializer writes to and reads from the settings file.
/// </summary>
[XmlRoot("HRDGameSettings")]
public class HRDGameSettings
{
    public HRDWeaponType LastWeapon;
    public HRDColorID LastColor;
    public Guid LastMatchID = Guid.Empty;

    public string Nickname = string.Empty;
    public float MasterVolume = 1;
    public float MusicVolume = 0.8f;
    public float SoundFXVolume = 1;

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor when loading.
    /// </summary>
    public HRDGameSettings()
    {
    }

    /// <summary>
    /// Opening with Create truncates the old file first, so a Serialize failure can leave it partly
    /// written; errors are logged, not thrown, and the stream is closed either way.
    /// </summary>
    public void Save(string path)
    {
        FileStream writer = null;
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HRDGameSettings));
            writer = new FileStream(path, FileMode.Create);

            serializer.Serialize(writer, this);

        }
        catch (IOException io)
        {
            Debug.Log(io.Message);
        }
        catch (Exception ex)
        {
            //Just ignore it, anyway, is not affecting game play, in case the path is invalid
            Debug.Log(ex.Message);
        }
        finally
        {
            if(writer != null)
                writer.Close();
        }
    }

    /// <summary>
    /// Assigns settings only after a complete parse; a missing file or any read or parse error
    /// returns false and leaves settings untouched.
    /// </summary>
    public static bool Load(string path, ref HRDGameSettings settings)
    {
        if (File.Exists(path))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(HRDGameSettings));
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open))
                {
                    settings = (HRDGameSettings)serializer.Deserialize(fs);
                }
                return true;
            }
            catch (Exception)
            {
                //Just ignore it, return false
            }
        }
        return false;
    }
}
