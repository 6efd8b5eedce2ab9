// The host's game session: does the game's and BepInEx's part (loading the plug-ins, the world,
// the local player and the frame loop) and turns each command into one input of the game,
// printing what the player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using API;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ElteVik;
using EpicMMOSystem;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public sealed class GameSession
    {
        public const string Commands = "level N, attr NAME N, give PREFAB N, inv, equip PREFAB, unequip PREFAB, build, remove, hover, use, " +
            "screen, click LABEL, esc, hit PREFAB, kill PREFAB [boss], stats, compendium, lang NAME, set [Section] Key = Value, wait SECONDS, quit";
        private const float FrameSeconds = 0.05f;
        private readonly HashSet<ItemDrop> _seenDrops = new HashSet<ItemDrop>();
        private GameObject _placed;
        private TextsDialog _texts;
        private bool _menuVisible;

        public bool Quit { get; private set; }
        /// <summary>The piece placed by the last build.</summary>
        public GameObject Placed => _placed;

        public GameSession(string gameFolder) { Paths.SetGameRoot(gameFolder); }

        /// <summary>Loads the plug-ins and the world, spawns the local player and lets the game run.</summary>
        public string Start() => Capture(() =>
        {
            new ZNet();
            new ZRoutedRpc();
            new ZDOMan(1001L);
            new ZNetScene();
            new MessageHud();
            new GameObject("ObjectDB").AddComponent<ObjectDB>();
            new GameObject("Menu").AddComponent<Menu>();
            _texts = new GameObject("TextsDialog").AddComponent<TextsDialog>();
            // Only these two plug-ins load, by type and in this order; BepInEx finds plug-ins in
            // its plugins folder and orders them by their dependencies.
            Chainloader.LoadPlugin(typeof(EpicMMOSystemPlugin));
            Chainloader.LoadPlugin(typeof(ElteVikPlugin));
            GamePrefabs.Create();
            // Jotunn's two events are raised here by hand, once, after the placeholder prefabs
            // exist; in the game Jotunn raises them itself as the game loads.
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            GUIManager.InvokeOnCustomGUIAvailable();
            SpawnPlayer("Viking", 1L);
        });

        /// <summary>Replaces the local player with a new character, as logging in with another one.</summary>
        public void SpawnPlayer(string name, long id)
        {
            if (Player.m_localPlayer != null) Object.DestroyImmediate(Player.m_localPlayer.gameObject);
            var go = new GameObject("Player");
            go.SetActive(false);
            go.AddComponent<ZNetView>();
            Player player = go.AddComponent<Player>();
            player.m_playerID = id;
            player.m_playerName = name;
            var visual = new GameObject("Visual");
            visual.transform.SetParent(go.transform, false);
            visual.AddComponent<CharacterAnimEvent>().m_animator = visual.AddComponent<Animator>();
            Player.m_localPlayer = player;
            go.SetActive(true);
            Console.WriteLine($"Spawned {name}.");
            RunFrames(60);
        }

        /// <summary>Runs one command, then the frames after it; returns what was printed.</summary>
        public string Run(string line) => Capture(() =>
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string rest = line.Trim().Substring(words[0].Length).Trim();
            Player player = Player.m_localPlayer;
            switch (words[0].ToLowerInvariant())
            {
                case "level": EpicMMOSystem_API.SetLevel(Number(rest)); Console.WriteLine("Level: " + EpicMMOSystem_API.GetLevel()); break;
                case "attr":
                    if (words.Length == 3 && Enum.TryParse(words[1], true, out Attributes attribute))
                    { EpicMMOSystem_API.SetAttribute(attribute, Number(words[2])); Console.WriteLine($"{attribute}: {EpicMMOSystem_API.GetAttribute(attribute)}"); }
                    else Console.WriteLine("Usage: attr NAME N (" + string.Join(", ", Enum.GetNames(typeof(Attributes))) + ")");
                    break;
                case "give": Give(player, words.ElementAtOrDefault(1), words.Length > 2 ? Number(words[2]) : 1); break;
                case "inv": PrintInventory(player); break;
                case "equip": case "unequip": Equip(player, rest, words[0].ToLowerInvariant() == "equip"); break;
                case "build": Build(player); break;
                case "remove": Remove(); break;
                // Only the last built piece can be looked at or used here; the game raycasts from
                // the camera and takes what it hits.
                case "hover": Console.WriteLine(Plain(Target<Hoverable>()?.GetHoverText() ?? "Nothing to look at.")); break;
                case "use":
                    if (Target<Interactable>()?.Interact(player, false, false) != true) Console.WriteLine("Nothing happens.");
                    break;
                case "screen": break;
                case "click": Click(rest); break;
                case "esc": Input.Press(KeyCode.Escape); break;
                case "hit": Attack(player, rest, 1000f, false); break;
                case "kill": Attack(player, words.ElementAtOrDefault(1) ?? string.Empty, 1f, words.ElementAtOrDefault(2) == "boss"); break;
                case "stats": PrintStats(player); break;
                case "compendium": Compendium(player); break;
                case "lang": Localization.instance.SetLanguage(rest); Console.WriteLine("Language: " + rest); break;
                case "set": Set(rest); break;
                case "wait":
                    float seconds = float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float s) ? s : 1f;
                    // Unlike the game's own loop, each frame here is a fixed 0.05 s after a real
                    // 50 ms sleep, so "wait 1" runs 20 frames.
                    for (int i = 0; i < seconds / FrameSeconds; i++) { Thread.Sleep((int)(FrameSeconds * 1000)); EngineLoop.RunFrame(FrameSeconds); }
                    break;
                case "quit": Object.DestroyImmediate(Chainloader.ManagerObject); Quit = true; Console.WriteLine("Left the game."); return;
                default: Console.WriteLine("Unknown command. Commands: " + Commands); return;
            }
            RunFrames(10);
            Report(words[0].ToLowerInvariant() is "screen" or "use" or "click" or "esc");
        });

        private static string Capture(Action action)
        {
            TextWriter original = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(new Tee(original, captured));
            try { action(); }
            finally { Console.SetOut(original); }
            return captured.ToString();
        }

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame(FrameSeconds);
        }

        private static int Number(string text) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;

        private static string Plain(string text) => Regex.Replace(text, "<[^>]+>", string.Empty);

        /// <summary>Messages, new drops on the ground, the game menu and, when asked, the open window.</summary>
        private void Report(bool window)
        {
            while (MessageHud.instance.m_msgQueue.Count > 0) Console.WriteLine("Message " + MessageHud.instance.m_msgQueue.Dequeue());
            foreach (ItemDrop drop in ItemDrop.s_instances.Where(d => d != null && _seenDrops.Add(d)).ToArray())
                Console.WriteLine($"Dropped on the ground: {drop.m_itemData.m_shared.m_name} x{drop.m_itemData.m_stack}");
            if (Menu.IsVisible() != _menuVisible)
            {
                _menuVisible = Menu.IsVisible();
                Console.WriteLine(_menuVisible ? "The game menu opened." : "The game menu closed.");
            }
            if (window) PrintWindow();
        }

        private static IEnumerable<GameObject> OpenWindows() =>
            GUIManager.CustomGUIFront.transform.Cast<Transform>().Select(t => t.gameObject).Where(go => go.activeSelf);

        private static void PrintWindow()
        {
            bool any = false;
            foreach (GameObject window in OpenWindows()) { any = true; PrintTree(window.transform); }
            if (!any) Console.WriteLine("(no window open)");
        }

        private static void PrintTree(Transform node)
        {
            if (!node.gameObject.activeSelf) return;
            if (node.GetComponent<Button>() is Button button)
            {
                Console.WriteLine("[ " + Label(button) + " ]" + (button.interactable ? string.Empty : " (disabled)"));
                return;
            }
            if (node.GetComponent<Text>() is Text text && text.text.Length > 0) Console.WriteLine(Plain(text.text));
            foreach (Transform child in node) PrintTree(child);
        }

        private static string Label(Button button) => button.GetComponentInChildren<Text>(true)?.text ?? string.Empty;

        private static void Click(string label)
        {
            Button button = OpenWindows().SelectMany(w => w.GetComponentsInChildren<Button>())
                .FirstOrDefault(b => string.Equals(Label(b), label, StringComparison.OrdinalIgnoreCase));
            if (button == null) Console.WriteLine($"No button '{label}'.");
            else if (!button.interactable) Console.WriteLine($"'{label}' is disabled.");
            else button.onClick.Invoke();
        }

        private static void Give(Player player, string prefabName, int amount)
        {
            GameObject prefab = prefabName == null ? null : ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null || amount <= 0) { Console.WriteLine($"No item named '{prefabName}'."); return; }
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = amount;
            item.m_dropPrefab = prefab;
            player.GetInventory().AddItem(item);
            Console.WriteLine($"Received {item.m_shared.m_name} x{amount}.");
        }

        private static void PrintInventory(Player player)
        {
            List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
            Console.WriteLine(items.Count == 0 ? "Inventory is empty." : "Inventory:");
            foreach (ItemDrop.ItemData item in items)
                Console.WriteLine($"  {item.m_shared.m_name} x{item.m_stack} ({item.m_dropPrefab?.name}){(item.m_equipped ? " [equipped]" : string.Empty)}");
        }

        private static void Equip(Player player, string prefabName, bool equip)
        {
            ItemDrop.ItemData item = player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefabName);
            if (item == null) { Console.WriteLine($"No '{prefabName}' in the inventory."); return; }
            if (equip) player.EquipItem(item); else player.UnequipItem(item);
            Console.WriteLine((equip ? "Equipped " : "Unequipped ") + item.m_shared.m_name + ".");
        }

        /// <summary>Places the Hammer's piece in front of the player when its cost is held, and pays it.</summary>
        private void Build(Player player)
        {
            // Always the Hammer table's first piece, set 5 units along world z from the player
            // with no ghost or placement rules; the game lets the player pick a piece and places
            // it where they aim.
            GameObject prefab = PieceManager.Instance.GetPieceTable(PieceTables.Hammer).m_pieces.FirstOrDefault();
            Piece piece = prefab?.GetComponent<Piece>();
            if (piece == null) { Console.WriteLine("The Hammer has nothing to build."); return; }
            Inventory inventory = player.GetInventory();
            string cost = string.Join(", ", piece.m_resources.Select(r => r.m_resItem.m_itemData.m_shared.m_name + " x" + r.m_amount));
            if (piece.m_resources.Any(r => inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount))
            { Console.WriteLine($"Missing materials for {piece.m_name}: {cost}"); return; }
            foreach (Piece.Requirement requirement in piece.m_resources)
                inventory.RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.m_amount);
            _placed = Object.Instantiate(prefab, player.transform.position + new Vector3(0f, 0f, 5f), Quaternion.identity);
            Console.WriteLine($"Built {piece.m_name} for {(cost.Length == 0 ? "nothing" : cost)}.");
        }

        private void Remove()
        {
            if (_placed == null) { Console.WriteLine("Nothing to remove."); return; }
            string name = _placed.GetComponent<Piece>()?.m_name;
            // No hammer, private-area or m_canBeRemoved check is made here, though the game makes
            // these before deconstructing; only the last built piece can be removed.
            _placed.GetComponent<WearNTear>().Remove();
            _placed = null;
            Console.WriteLine($"Removed {name}.");
        }

        /// <summary>The first collider of the placed piece that answers as T, as the crosshair finds it.</summary>
        private T Target<T>() where T : class =>
            _placed == null ? null : _placed.GetComponentsInChildren<Collider>().Select(c => c.GetComponent<T>()).FirstOrDefault(t => t != null);

        /// <summary>Spawns a creature and hits it once with the equipped weapon (or fists).</summary>
        private static void Attack(Player player, string prefabName, float health, bool boss)
        {
            if (prefabName.Length == 0) { Console.WriteLine("Name a creature."); return; }
            var go = new GameObject(prefabName);
            go.SetActive(false);
            go.AddComponent<ZNetView>();
            Character creature = go.AddComponent<Character>();
            creature.m_name = prefabName;
            creature.m_health = health;
            creature.m_boss = boss;
            go.transform.position = player.transform.position + new Vector3(0f, 0f, 2f);
            go.SetActive(true);
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            // The hit carries the weapon's base damages as they are; unlike the game, neither
            // skill level nor item quality scales them, and the target is a bare Character without
            // resistances, AI or drops.
            var hit = new HitData
            {
                m_damage = weapon?.m_shared.m_damages ?? new DamageTypes { m_blunt = 5f },
                m_skill = weapon?.m_shared.m_skillType ?? Skills.SkillType.Unarmed
            };
            hit.SetAttacker(player);
            creature.Damage(hit);
            if (creature.IsDead()) Console.WriteLine($"You killed {prefabName}{(boss ? " (boss)" : string.Empty)}.");
            else
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "You hit {0} for {1:0.##} damage.", prefabName, health - creature.GetHealth()));
                Object.Destroy(go);
            }
        }

        private static void PrintStats(Player player)
        {
            player.GetTotalFoodValue(out float hp, out float stamina, out float eitr);
            float health = 1f, staminaRegen = 1f, eitrRegen = 1f, speed = 1f;
            SEMan seman = player.GetSEMan();
            seman.ModifyHealthRegen(ref health);
            seman.ModifyStaminaRegen(ref staminaRegen);
            seman.ModifyEitrRegen(ref eitrRegen);
            seman.ApplyStatusEffectSpeedMods(ref speed);
            CharacterAnimEvent animation = player.GetComponentInChildren<CharacterAnimEvent>();
            // The game holds m_inAttack true while an attack plays; here it is true for this one
            // update only, so the printed attack speed is the one used during an attack.
            player.m_inAttack = true;
            animation.CustomFixedUpdate(FrameSeconds);
            player.m_inAttack = false;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "Body armor: {0:0.##}\nMax health: {1:0.##}\nMax stamina: {2:0.##}\nMax eitr: {3:0.##}\nCarry weight: {4:0.##}\n" +
                "Health regen: x{5:0.###}\nStamina regen: x{6:0.###}\nEitr regen: x{7:0.###}\nMovement speed: x{8:0.###}\nAttack speed: x{9:0.###}",
                player.GetBodyArmor(), hp, stamina, eitr, player.GetMaxCarryWeight(), health, staminaRegen, eitrRegen, speed, animation.m_animator.speed));
        }

        private void Compendium(Player player)
        {
            _texts.Setup(player);
            Console.WriteLine(_texts.m_texts.Count == 0 ? "The Compendium is empty." : "Compendium:");
            foreach (TextsDialog.TextInfo info in _texts.m_texts)
                Console.WriteLine("== " + info.m_topic + " ==\n" + Plain(info.m_text));
        }

        /// <summary>Changes a config entry in game, as a config manager does.</summary>
        private static void Set(string text)
        {
            // Unlike a config manager's window, this looks through every field of every loaded
            // plug-in for a ConfigFile holding the entry and changes the first match. For example,
            // "[General] Level cap = 90" gives section "General", key "Level cap" and value "90".
            Match match = Regex.Match(text, @"^\[(.+?)\]\s*(.+?)\s*=\s*(.*)$");
            if (!match.Success) { Console.WriteLine("Usage: set [Section] Key = Value"); return; }
            string section = match.Groups[1].Value, key = match.Groups[2].Value;
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
                foreach (FieldInfo field in info.Instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (field.GetValue(info.Instance) is ConfigFile file && file[section, key] is ConfigEntryBase entry)
                    {
                        try { entry.SetSerializedValue(match.Groups[3].Value.Trim()); }
                        catch (Exception) { Console.WriteLine($"'{match.Groups[3].Value}' is not a valid {entry.SettingType.Name}."); return; }
                        Console.WriteLine($"[{section}] {key} = {entry.GetSerializedValue()}");
                        return;
                    }
            Console.WriteLine($"No setting [{section}] {key}.");
        }

        private sealed class Tee : TextWriter
        {
            private readonly TextWriter _a, _b;
            public Tee(TextWriter a, TextWriter b) { _a = a; _b = b; }
            public override System.Text.Encoding Encoding => _a.Encoding;
            public override void Write(char value) { _a.Write(value); _b.Write(value); }
            public override void Write(string value) { _a.Write(value); _b.Write(value); }
            public override void WriteLine(string value) { _a.WriteLine(value); _b.WriteLine(value); }
        }
    }
}
