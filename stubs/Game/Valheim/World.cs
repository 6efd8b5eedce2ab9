// Stand-in for Valheim's items, pieces, prefab tables, networking for one machine (ZNetView, ZDO,
// RPCs delivered to the view they are registered on), menus, messages, localization and the
// Compendium. Nothing is sent over a network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public ItemData m_itemData = new ItemData();

    private void Awake() => s_instances.Add(this);
    private void OnDestroy() => s_instances.Remove(this);

    /// <summary>Spawns the item's prefab in the world holding amount of it.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item;
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    public class ItemData
    {
        public enum ItemType { None = 0, Material = 1, OneHandedWeapon = 3, Bow = 4, Shield = 5, Chest = 7, Legs = 11, TwoHandedWeapon = 14 }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        /// <summary>A copy of this stack; the shared item data stays shared.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();
        /// <summary>
        /// Always the first icon; the game picks the icon of the item's variant.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon or ItemType.Bow;
        public bool IsArmor() => m_shared.m_itemType is ItemType.Chest or ItemType.Legs;

        public class SharedData
        {
            public string m_name = string.Empty, m_description = string.Empty;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public float m_armor, m_movementModifier;
            public DamageTypes m_damages;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() => instance = this;
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);
}

public class StatusEffect : UnityEngine.Object
{
    public EffectList m_startEffects = new EffectList();
}

public class EffectList
{
    public class EffectData { public GameObject m_prefab; public bool m_enabled = true; }
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        // The scale and variant arguments are ignored here, unlike the game, which scales effects
        // and picks their variant.
        var created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab != null))
        {
            GameObject instance = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (baseParent != null) instance.transform.SetParent(baseParent, true);
            created.Add(instance);
        }
        return created.ToArray();
    }
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public string m_name = string.Empty, m_description = string.Empty;
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
    public bool m_canBeRemoved = true;

    /// <summary>Drops every recoverable build resource where the piece stands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        foreach (Requirement requirement in m_resources)
            if (requirement.m_recover && requirement.m_resItem != null && requirement.m_amount > 0)
                ItemDrop.DropItem(requirement.m_resItem.m_itemData.Clone(), requirement.m_amount, transform.position + Vector3.up, Quaternion.identity);
    }
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble }
    public float m_health = 100f;
    public MaterialType m_materialType;
    public HitData.DamageModifiers m_damages;
    public EffectList m_destroyedEffect = new EffectList(), m_hitEffect = new EffectList(), m_switchEffect = new EffectList();
    public bool m_noRoofWear, m_noSupportWear, m_supports = true, m_autoCreateFragments = true;

    /// <summary>Deconstruction: the piece drops its resources and is destroyed.</summary>
    public void Remove()
    {
        // The game goes through the owner by RPC and plays m_destroyedEffect; here the resources
        // drop and the object is destroyed at once.
        GetComponent<Piece>()?.DropResources();
        Destroy(gameObject);
    }
}

public sealed class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

/// <summary>
/// Empty here; the game's offering bowl takes items to summon a boss.
/// </summary>
public class OfferingBowl : MonoBehaviour { }

public sealed class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public ZNetScene() { instance = this; }
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p != null && p.name == name);
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID { get; }
    public uint ID { get; }
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(UserID, ID);
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public class ZDO
{
    public ZDOID m_uid;
    private long _owner;
    private readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
    public long GetOwner() => _owner;
    public void SetOwner(long owner) => _owner = owner;
    public string GetString(string name, string defaultValue = "") => _strings.TryGetValue(name, out string value) ? value : defaultValue;
    public void Set(string name, string value) => _strings[name] = value;
}

public sealed class ZDOMan
{
    public static ZDOMan instance;
    private readonly long _myId;
    private uint _nextId;
    private readonly Dictionary<ZDOID, ZDO> _objects = new Dictionary<ZDOID, ZDO>();
    public ZDOMan(long myId) { _myId = myId; instance = this; }
    public long GetMyID() => _myId;

    public ZDO CreateNewZDO()
    {
        var zdo = new ZDO { m_uid = new ZDOID(_myId, ++_nextId) };
        zdo.SetOwner(_myId);
        _objects[zdo.m_uid] = zdo;
        return zdo;
    }
    public ZDO GetZDO(ZDOID id) => _objects.TryGetValue(id, out ZDO zdo) ? zdo : null;
    internal void DestroyZDO(ZDO zdo) => _objects.Remove(zdo.m_uid);
}

public sealed class ZNet { public static ZNet instance; public ZNet() { instance = this; } }
public sealed class ZRoutedRpc { public static ZRoutedRpc instance; public ZRoutedRpc() { instance = this; } }

public class ZNetView : MonoBehaviour
{
    [NonSerialized] private ZDO m_zdo;
    [NonSerialized] private Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    /// <summary>
    /// A view woken while ZDOMan exists gets a new ZDO owned by this machine, so IsOwner holds for
    /// it; in the game, other peers can own objects.
    /// </summary>
    private void Awake() { if (ZDOMan.instance != null) m_zdo = ZDOMan.instance.CreateNewZDO(); }
    private void OnDestroy() { if (m_zdo != null) ZDOMan.instance?.DestroyZDO(m_zdo); m_zdo = null; }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && ZDOMan.instance != null && m_zdo.GetOwner() == ZDOMan.instance.GetMyID();

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T1, T2, T3>(string name, Action<long, T1, T2, T3> f) => m_functions[name] = f;

    /// <summary>Delivers the call to the handler registered under name, sent by this machine.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        // The handler runs at once, inside this call, on this view alone, with this machine's ID
        // as sender; in the game the call goes over the network to the object's owner. An
        // unregistered name is ignored.
        if (!m_functions.TryGetValue(method, out Delegate handler) || ZDOMan.instance == null) return;
        handler.DynamicInvoke(new object[] { ZDOMan.instance.GetMyID() }.Concat(parameters).ToArray());
    }
}

/// <summary>The game menu; Escape opens and closes it.</summary>
public class Menu : MonoBehaviour
{
    public static Menu instance;
    private bool _visible;
    private void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance._visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) _visible = !_visible;
    }
}

public sealed class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly Queue<string> m_msgQueue = new Queue<string>();
    public MessageHud() { instance = this; }
    /// <summary>
    /// Nothing is drawn: each message is queued as text tagged with its type, such as "[Center]
    /// Hello", until the host reads the queue.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_msgQueue.Enqueue($"[{type}] {text}");
}

public sealed class Localization
{
    public static Localization instance { get; } = new Localization();
    private string _language = "English";
    public string GetSelectedLanguage() => _language;
    public void SetLanguage(string language) => _language = language;
}

/// <summary>The Compendium: topics and their texts.</summary>
public class TextsDialog : MonoBehaviour
{
    public class TextInfo
    {
        public string m_topic, m_text;
        public TextInfo(string topic, string text) { m_topic = topic; m_text = text; }
    }

    public List<TextInfo> m_texts = new List<TextInfo>();

    public void Setup(Player player) => UpdateTextsList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextsList()
    {
        // Only clears the list, so unless other code adds to it the Compendium is empty; the game
        // fills it from the texts the player knows.
        m_texts.Clear();
    }
}

/// <summary>A button's click sound; it listens to its button once it starts.</summary>
public class ButtonSfx : MonoBehaviour
{
    public static int s_played;
    private void Start() => GetComponent<Button>()?.onClick.AddListener(OnClick);
    /// <summary>
    /// Counts the click instead of playing the game's sound.
    /// </summary>
    public void OnClick() => s_played++;
}

/// <summary>The game's settings store; it reads through to PlayerPrefs here.</summary>
public static class PlatformPrefs
{
    public static float GetFloat(string key, float defaultValue) => PlayerPrefs.GetFloat(key, defaultValue);
}
