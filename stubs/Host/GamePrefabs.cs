// The game's content for the host: a small table of named placeholder prefabs (the altar's source
// pieces, the Eikthyr location, items, weapons, armor and one status effect), kept under an
// inactive root as the game keeps its prefabs out of the world.
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace Host
{
    internal static class GamePrefabs
    {
        private static Transform _root;

        public static void Create()
        {
            var root = new GameObject("GamePrefabs");
            root.SetActive(false);
            _root = root.transform;

            Piece("stone_floor_2x2", new Bounds(new Vector3(0f, -0.07f, 0f), new Vector3(2f, 0.5f, 2f)));
            Piece("stone_stair", new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(2f, 1f, 1.5f)));
            Piece("piece_brazierfloor01", new Bounds(new Vector3(0f, 0.6f, 0f), new Vector3(0.8f, 1.2f, 0.8f)));
            var fire = new GameObject("fire");
            fire.transform.SetParent(ZNetScene.instance.GetPrefab("piece_brazierfloor01").transform, false);
            fire.AddComponent<ParticleSystem>();
            fire.AddComponent<Light>();
            fire.SetActive(false);
            Solid(Prefab("Runestone_Meadows"), new Bounds(new Vector3(0f, 1.5f, 0f), new Vector3(1.6f, 3f, 0.8f)));
            GameObject location = Prefab("Eikthyrnir");
            var bowl = new GameObject("offeringbowl");
            bowl.transform.SetParent(location.transform, false);
            bowl.AddComponent<OfferingBowl>();
            Solid(bowl, new Bounds(new Vector3(0f, 0.5f, 0f), new Vector3(1.2f, 1f, 1.2f)));

            foreach (string material in new[] { "Wood", "Stone", "Thunderstone", "Wisp", "Bronze", "Iron", "BlackMetal", "TrollHide", "DeerHide",
                "BoneFragments", "Ruby", "SurtlingCore", "AmberPearl", "Feathers", "LeatherScraps", "Flint", "Resin", "BronzeNails",
                "GreydwarfEye", "Amber", "Thistle", "Honey", "BlackCore" })
                Item(material, material, ItemType.Material, 50);
            Item("Coins", "Coins", ItemType.Material, 999);
            Weapon("SwordIron", "Iron sword", ItemType.OneHandedWeapon, SkillType.Swords, new DamageTypes { m_slash = 55f });
            Weapon("AxeBronze", "Bronze axe", ItemType.OneHandedWeapon, SkillType.Axes, new DamageTypes { m_slash = 40f });
            Weapon("MaceIron", "Iron mace", ItemType.OneHandedWeapon, SkillType.Clubs, new DamageTypes { m_blunt = 55f });
            Weapon("AtgeirBronze", "Bronze atgeir", ItemType.TwoHandedWeapon, SkillType.Polearms, new DamageTypes { m_pierce = 40f });
            Weapon("SpearBronze", "Bronze spear", ItemType.OneHandedWeapon, SkillType.Spears, new DamageTypes { m_pierce = 40f });
            Weapon("KnifeFlint", "Flint knife", ItemType.OneHandedWeapon, SkillType.Knives, new DamageTypes { m_slash = 10f, m_pierce = 10f });
            Weapon("Bow", "Crude bow", ItemType.Bow, SkillType.Bows, new DamageTypes { m_pierce = 22f });
            Weapon("CrossbowArbalest", "Arbalest", ItemType.Bow, SkillType.Crossbows, new DamageTypes { m_pierce = 100f });
            Weapon("StaffFireball", "Staff of embers", ItemType.TwoHandedWeapon, SkillType.ElementalMagic, new DamageTypes { m_fire = 60f });
            Weapon("StaffSkeleton", "Dead raiser", ItemType.TwoHandedWeapon, SkillType.BloodMagic, new DamageTypes { m_spirit = 30f });
            Item("ShieldWood", "Wood shield", ItemType.Shield, 1);
            Armor("ArmorLeatherChest", "Leather tunic", ItemType.Chest, 4f, 0f);
            Armor("ArmorLeatherLegs", "Leather pants", ItemType.Legs, 4f, 0f);
            Armor("ArmorIronChest", "Iron scale mail", ItemType.Chest, 23f, -0.05f);
            Armor("ArmorIronLegs", "Iron greaves", ItemType.Legs, 23f, -0.05f);
            ObjectDB.instance.m_StatusEffects.Add(new StatusEffect { name = "GP_Eikthyr" });
        }

        private static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(_root, false);
            ZNetScene.instance.m_prefabs.Add(prefab);
            return prefab;
        }

        /// <summary>
        /// The placeholder look is a mesh that carries only bounds, one default material and a box
        /// collider of the same bounds, where the game's prefabs have real models.
        /// </summary>
        private static void Solid(GameObject go, Bounds bounds)
        {
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = bounds };
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };
            BoxCollider collider = go.AddComponent<BoxCollider>();
            collider.center = bounds.center;
            collider.size = bounds.size;
        }

        private static void Piece(string name, Bounds bounds)
        {
            GameObject prefab = Prefab(name);
            prefab.AddComponent<ZNetView>();
            Solid(prefab, bounds);
            prefab.AddComponent<Piece>().m_icon = Icon();
            prefab.AddComponent<WearNTear>().m_materialType = WearNTear.MaterialType.Stone;
        }

        /// <summary>
        /// Only name, type, stack size and one icon are set, plus skill, damages or armor by the
        /// callers below; every other item field keeps its default, unlike the game's items.
        /// </summary>
        private static ItemDrop.ItemData Item(string name, string displayName, ItemType type, int stack)
        {
            GameObject prefab = Prefab(name);
            Solid(prefab, new Bounds(Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f)));
            ItemDrop drop = prefab.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = prefab;
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_name = displayName;
            shared.m_itemType = type;
            shared.m_maxStackSize = stack;
            shared.m_icons = new[] { Icon() };
            ObjectDB.instance.m_items.Add(prefab);
            return drop.m_itemData;
        }

        private static void Weapon(string name, string displayName, ItemType type, SkillType skill, DamageTypes damage)
        {
            ItemDrop.ItemData item = Item(name, displayName, type, 1);
            item.m_shared.m_skillType = skill;
            item.m_shared.m_damages = damage;
        }

        private static void Armor(string name, string displayName, ItemType type, float armor, float movement)
        {
            ItemDrop.ItemData item = Item(name, displayName, type, 1);
            item.m_shared.m_armor = armor;
            item.m_shared.m_movementModifier = movement;
        }

        /// <summary>A small grey square, as every placeholder's icon.</summary>
        private static Sprite Icon()
        {
            var texture = new Texture2D(8, 8);
            texture.SetPixels(Enumerable.Repeat(new Color(0.6f, 0.6f, 0.6f), 64).ToArray());
            return Sprite.Create(texture, new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        }
    }
}
