/*
 * Draws a minimap that follows the player. Start fills a fixed pool of node images, and a
 * coroutine rescans the area around the player every UpdateTime seconds. On each scan it places
 * pool nodes for players, friendlies, items and enemies, then hides the unused nodes. Update
 * shifts the whole container opposite to the player, so the player stays at the map's center.
 * "OnSetPlayer" supplies the player transform, and until it arrives, scans are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
/// <summary>
/// Per-spawn-type override for a node's color and scale, keyed by SpawnID.
/// </summary>
[Serializable]
public class MapNode
{
    public HRDSpawnID SpawnID;
    public Color NodeColor = Color.white;
    public float ScaleFactor = 1f;
}

public class HRDUIMiniMap : MonoBehaviour
{
    Transform _player;
    public float MoveFactor = 2.0f;
    public float ScanRadius = 10.0f;
    public float UpdateTime = 1.0f;
    public GameObject Prefab;
    public Color PlayerColor;
    public Color FriendlyColor;
    public Color EnemyColor;
    /// <summary>
    /// Fixed number of node images. Entities beyond this count are not drawn.
    /// </summary>
    public int PreloadedNodes = 20;
    [SerializeField]
    public MapNode[] SpecialNodes;
    /// <summary>
    /// Built from SpecialNodes in Start. If a SpawnID appears twice, the later entry wins.
    /// </summary>
    Dictionary<HRDSpawnID, MapNode> _specialNodes = new Dictionary<HRDSpawnID, MapNode>();

    float _nodesize = 10.0f;

    Image[] _loadedNodes;

    int _playermask, _friendlymask, _itemmask, _enemymask;

    [Header("Toggle Map Zoom")]
    public Transform ParentMap;
    public float ZoomFactor = 1.2f;
    float _originalZoom;
    bool _expandedMap;

    // Use this for initialization
    void Start ()
    {
        _loadedNodes = new Image[PreloadedNodes];
        for (int i = 0; i < PreloadedNodes; i++)
        {
            GameObject node = GameObject.Instantiate(Prefab, transform);
            node.SetActive(false);
            _loadedNodes[i] = node.GetComponent<Image>();

            if (i == 0)
            {
                // The width of the first pooled node is recorded as the node size.
                _nodesize = ((RectTransform)node.transform).rect.width;
            }
        }

        _playermask = HRDGameUtils.PlayerLayerMask;
        _friendlymask = HRDGameUtils.GoodNPCLayerMask;
        _enemymask = HRDGameUtils.NPCLayerMask;
        _itemmask = HRDGameUtils.ItemLayerMask;

        if(SpecialNodes != null)
        {
            foreach (MapNode node in SpecialNodes)
            {
                _specialNodes[node.SpawnID] = node;
            }
        }


        StartCoroutine(this.UpdateMapNodes());

        // The starting x scale becomes the base that ToggleMapZoom scales from and returns to.
        _originalZoom = ParentMap.localScale.x;
    }

    /// <summary>
    /// Alternates between the base scale and the base times ZoomFactor. For example, 1 becomes 1.2
    /// and then returns to 1. The z scale is always set to 1.
    /// </summary>
    public void ToggleMapZoom()
    {
        if(!_expandedMap)
        {
            ParentMap.localScale = new Vector3(_originalZoom * ZoomFactor, _originalZoom * ZoomFactor, 1.0f);
        }
        else
        {
            ParentMap.localScale = new Vector3(_originalZoom, _originalZoom, 1.0f);
        }

        _expandedMap = !_expandedMap;
    }

    IEnumerator UpdateMapNodes()
    {
        while(true)
        {
            if (_player != null)
            {
                // Pool slots are shared across the four scans in order, so currentnode carries
                // over from one category to the next.
                int currentnode = 0;

                Action<HRDSyncData[], Color> addnodes = (scanned, color) =>
                {
                    // The fill stops at the pool size, so later categories lose out first. With 20
                    // nodes and 3 players, 5 friendlies, 10 items and 6 enemies, only 2 enemies
                    // get a slot.
                    int end_index = Mathf.Min(PreloadedNodes, currentnode + scanned.Length);
                    int index = 0;

                    while (currentnode < end_index)
                    {
                        HRDSyncData data = scanned[index];
                        Image img = _loadedNodes[currentnode];

                        // The local player's own hit uses up a slot, but that slot is hidden.
                        if (_player == data.transform)
                        {
                            img.gameObject.SetActive(false);
                        }
                        else
                        {
                            if (_specialNodes.ContainsKey(data.SpawnID))
                            {
                                MapNode node = _specialNodes[data.SpawnID];
                                img.color = node.NodeColor;
                                img.transform.localScale = Vector3.one *  node.ScaleFactor;
                            }
                            else
                            {
                                img.color = color;
                                img.transform.localScale = Vector3.one;
                            }
                            
                            // World x and z, scaled by MoveFactor, become the map's x and y.
                            // Height is dropped.
                            Vector3 nodePos = data.transform.position * MoveFactor;
                            nodePos.y = nodePos.z;
                            nodePos.z = 0;
                            img.transform.localPosition = nodePos;
                            
                            img.gameObject.SetActive(true);
                        }

                        index++;
                        currentnode++;
                    }
                    return;
                };
                
                Vector3 pos = _player.position;
                HRDEntityData[] players = HRDGameUtils.SphereCast<HRDEntityData>(pos, ScanRadius, _playermask, false);
                addnodes.Invoke(players, PlayerColor);

                HRDEntityData[] friendlys = HRDGameUtils.SphereCast<HRDEntityData>(pos, ScanRadius, _friendlymask, false);
                addnodes.Invoke(friendlys, FriendlyColor);

                HRDSyncData[] items = HRDGameUtils.SphereCast<HRDSyncData>(pos, ScanRadius, _itemmask, true);
                // Items are drawn with FriendlyColor.
                addnodes.Invoke(items, FriendlyColor);

                HRDEntityData[] enemies = HRDGameUtils.SphereCast<HRDEntityData>(pos, ScanRadius, _enemymask, false);
                addnodes.Invoke(enemies, EnemyColor);

                // Slots left over from an earlier, busier scan are hidden here.
                while (currentnode < _loadedNodes.Length)
                {
                    Image img = _loadedNodes[currentnode];
                    img.gameObject.SetActive(false);
                    currentnode++;
                }
            }

            yield return new WaitForSeconds(UpdateTime);
        }
    }

    void Awake()
    {
        Core.SubscribeEvent("OnSetPlayer", OnSetPlayer);
    }

    /// <summary>
    /// args[0] may be the HRDEntityBrain or its GameObject. Any other type leaves the current
    /// player unchanged.
    /// </summary>
    void OnSetPlayer(object sender, params object[] args)
    {
        object player = args[0];
        if (player is HRDEntityBrain)
        {
            _player = (player as HRDEntityBrain).GetComponent<Transform>();

        }
        else if (player is GameObject)
        {
            _player = (player as GameObject).GetComponent<Transform>();
        }
    }

    void OnDestroy()
    {
        Core.UnsubscribeEvent("OnSetPlayer", OnSetPlayer);
    }

    void Update ()
    {

        if (_player)
        {
            // The container is moved by the negative scaled position, which cancels the player
            // node's own offset. With a MoveFactor of 2 and the player at (5, 0, 3), the container
            // goes to (-10, -6), and an entity at (7, 0, 3) ends up 4 units right of center.
            Vector3 pos = _player.position * -MoveFactor;
            pos.y = pos.z;
            pos.z = 0;
            transform.localPosition = pos;
        }
	}
}
