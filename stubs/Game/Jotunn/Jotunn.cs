// Stand-in for the Jotunn library: prefab, piece, item, render and GUI managers with the entities
// and configs that ElteVik uses. Pieces go into the game's piece tables and items into ObjectDB.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Configs
{
    public static class PieceTables { public const string Hammer = "Hammer"; }

    public sealed class RequirementConfig
    {
        public string Item;
        public int Amount;
        public bool Recover;
    }

    public sealed class PieceConfig
    {
        public string Name, Description, PieceTable, Category, CraftingStation;
        public string[] Usage;
        public bool AllowedInDungeons;
        public Sprite Icon;
        public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();

        public void AddRequirement(string item, int amount, bool recover) =>
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount, Recover = recover });

        /// <summary>Writes the name, icon and resolved build cost onto the prefab's Piece.</summary>
        public void Apply(GameObject prefab)
        {
            Piece piece = prefab.GetComponent<Piece>();
            // Category, CraftingStation and AllowedInDungeons are not applied here, where Jotunn's
            // PieceConfig.Apply also sets the piece's category, crafting station and dungeon flag.
            piece.m_name = Name;
            piece.m_description = Description;
            if (Icon != null) piece.m_icon = Icon;
            var resources = new List<Piece.Requirement>();
            foreach (RequirementConfig requirement in Requirements)
            {
                ItemDrop item = Managers.PrefabManager.Instance.GetPrefab(requirement.Item)?.GetComponent<ItemDrop>();
                if (item == null) Console.WriteLine($"[Warning:    Jotunn] Requirement item '{requirement.Item}' was not found.");
                else resources.Add(new Piece.Requirement { m_resItem = item, m_amount = requirement.Amount, m_recover = requirement.Recover });
            }
            piece.m_resources = resources.ToArray();
        }
    }

    public sealed class ItemConfig
    {
        public string Name, Description;
        public int StackSize = 1;

        public void Apply(GameObject prefab)
        {
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            if (Name != null) shared.m_name = Name;
            if (Description != null) shared.m_description = Description;
            shared.m_maxStackSize = StackSize;
        }
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            // fixReference is ignored here; in Jotunn it asks for the prefab's mock references to
            // be replaced by the game's real objects.
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            PieceTable = pieceConfig.PieceTable;
            pieceConfig.Apply(piecePrefab);
        }
    }

    public sealed class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }

        /// <summary>Clones the named base prefab and applies the config to the clone.</summary>
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject source = Managers.PrefabManager.Instance.GetPrefab(basePrefabName);
            ItemPrefab = UnityEngine.Object.Instantiate(source, Managers.PrefabManager.Container, false);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            itemConfig.Apply(ItemPrefab);
        }
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private static GameObject _container;
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        /// <summary>Inactive parent that keeps custom prefabs out of the running game.</summary>
        internal static Transform Container
        {
            get
            {
                if (_container == null) { _container = new GameObject("_JotunnPrefabContainer"); _container.SetActive(false); }
                return _container.transform;
            }
        }

        /// <summary>Host: the game's prefabs are loaded.</summary>
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name) =>
            _prefabs.TryGetValue(name, out GameObject prefab) && prefab != null ? prefab
            : ZNetScene.instance?.GetPrefab(name) ?? ObjectDB.instance?.GetItemPrefab(name);

        /// <summary>A new prefab with a ZNetView and, when asked, a one-metre cube mesh.</summary>
        public GameObject CreateEmptyPrefab(string name, bool addMesh = true)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(Container, false);
            prefab.AddComponent<ZNetView>();
            if (addMesh)
            {
                // The mesh has only bounds and no vertices or triangles, so the prefab shows
                // nothing, unlike the cube that Jotunn's CreateEmptyPrefab gives it.
                prefab.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
                prefab.AddComponent<MeshRenderer>();
                prefab.AddComponent<BoxCollider>();
            }
            _prefabs[name] = prefab;
            return prefab;
        }
    }

    public sealed class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        private readonly Dictionary<string, PieceTable> _tables = new Dictionary<string, PieceTable>();

        public PieceTable GetPieceTable(string name)
        {
            if (!_tables.TryGetValue(name, out PieceTable table)) _tables[name] = table = new PieceTable();
            return table;
        }

        /// <summary>Rejects a piece without a prefab, Piece or icon, or whose name is taken.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            PieceTable table = GetPieceTable(customPiece.PieceTable ?? PieceTables.Hammer);
            if (customPiece.PiecePrefab == null || customPiece.Piece == null || customPiece.Piece.m_icon == null ||
                table.m_pieces.Any(p => p.name == customPiece.PiecePrefab.name))
                return false;
            table.m_pieces.Add(customPiece.PiecePrefab);
            ZNetScene.instance?.m_prefabs.Add(customPiece.PiecePrefab);
            return true;
        }
    }

    public sealed class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public bool AddItem(CustomItem customItem)
        {
            // Without a loaded ObjectDB the item is refused and not kept here, whereas Jotunn's
            // ItemManager keeps added items and puts them into ObjectDB once it loads.
            if (customItem.ItemPrefab == null || customItem.ItemDrop == null || ObjectDB.instance == null ||
                ObjectDB.instance.GetItemPrefab(customItem.ItemPrefab.name) != null)
                return false;
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ZNetScene.instance?.m_prefabs.Add(customItem.ItemPrefab);
            return true;
        }
    }

    public sealed class RenderManager
    {
        public static RenderManager Instance { get; } = new RenderManager();
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

        /// <summary>Nothing is rendered here: the icon is a blank sprite.</summary>
        public Sprite Render(GameObject target, Quaternion rotation)
        {
            var texture = new Texture2D(64, 64);
            return Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(.5f, .5f));
        }
    }

    public sealed class GUIManager
    {
        public static GUIManager Instance { get; private set; }
        public static GameObject CustomGUIFront { get; private set; }
        public static event Action OnCustomGUIAvailable;
        public static bool InputBlocked { get; private set; }
        public Color ValheimOrange { get; } = new Color(1f, .631f, .235f);
        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };

        /// <summary>Host: the game's GUI exists; a new front canvas is created and announced.</summary>
        public static void InvokeOnCustomGUIAvailable()
        {
            Instance ??= new GUIManager();
            if (CustomGUIFront != null) UnityEngine.Object.DestroyImmediate(CustomGUIFront);
            CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas));
            OnCustomGUIAvailable?.Invoke();
        }

        /// <summary>
        /// Only the flag is stored here; Jotunn's BlockInput also stops the game's player and
        /// camera input.
        /// </summary>
        public static void BlockInput(bool block) => InputBlocked = block;

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            var button = new GameObject("Button", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button), typeof(ButtonSfx));
            Place(button, parent, anchorMin, anchorMax, position, width, height);
            var label = new GameObject("Text", typeof(RectTransform), typeof(Text));
            label.transform.SetParent(button.transform, false);
            label.GetComponent<Text>().text = text;
            return button;
        }

        public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize,
            Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
        {
            // outline, outlineColor and addContentSizeFitter are ignored here, where Jotunn adds
            // an Outline and a ContentSizeFitter when they are asked for.
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            Place(go, parent, anchorMin, anchorMax, position, width, height);
            Text label = go.GetComponent<Text>();
            label.text = text;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            return go;
        }

        private static void Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
        {
            go.transform.SetParent(parent, false);
            var rect = (RectTransform)go.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
        }
    }
}
