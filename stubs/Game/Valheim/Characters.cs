// Stand-in for Valheim's characters: Character, Humanoid and Player with health, damage and death,
// the inventory and equipment, status-effect modifiers, hits and skills. One machine, no physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static readonly List<Character> s_characters = new List<Character>();
    public string m_name = string.Empty;
    public float m_health = 100f;
    public bool m_boss, m_tamed;
    public HitData m_lastHit;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public SEMan m_seman;
    [NonSerialized] public bool m_dead;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this, m_nview);
        s_characters.Add(this);
    }
    protected virtual void OnDestroy() => s_characters.Remove(this);

    public float GetHealth() => m_health;
    public bool IsTamed() => m_tamed;
    public bool IsBoss() => m_boss;
    public bool IsDead() => m_dead;
    public bool IsOwner() => m_nview != null && m_nview.IsOwner();
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public SEMan GetSEMan() => m_seman;
    public virtual bool InAttack() => false;

    public void Message(MessageHud.MessageType type, string msg) => MessageHud.instance?.ShowMessage(type, msg);

    /// <summary>Where a hit reaches this character; only its owner applies it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // A hit on a character this machine does not own is dropped here; the game sends it to the
        // owner by RPC instead.
        if (IsOwner() && !m_dead) ApplyDamage(hit, true, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        m_lastHit = hit;
        // The hit's whole total comes off health. Unlike the game, no armor, blocking or damage
        // modifiers reduce it here: 55 slash against 100 health leaves 45.
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f && !m_dead) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath()
    {
        // Death here only sets the flag and destroys the object; the game's death effects and loot
        // do not happen.
        m_dead = true;
        Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    [NonSerialized] public Inventory m_inventory = new Inventory();
    [NonSerialized] public bool m_inAttack;

    public Inventory GetInventory() => m_inventory;
    public override bool InAttack() => m_inAttack;

    public ItemDrop.ItemData GetCurrentWeapon() => m_inventory.GetAllItems().FirstOrDefault(i => i.m_equipped && i.IsWeapon());

    /// <summary>Equips the item, taking off whatever held the same slot.</summary>
    public bool EquipItem(ItemDrop.ItemData item)
    {
        foreach (ItemDrop.ItemData other in m_inventory.GetAllItems())
            if (other.m_equipped && (other.IsWeapon() && item.IsWeapon() || other.m_shared.m_itemType == item.m_shared.m_itemType))
                other.m_equipped = false;
        item.m_equipped = true;
        return true;
    }
    public void UnequipItem(ItemDrop.ItemData item) => item.m_equipped = false;

    public void StartEmote(string emote, bool oneshot = true) => m_emote = emote;
    [NonSerialized] public string m_emote = string.Empty;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public long m_playerID;
    public string m_playerName = string.Empty;
    public string m_guardianPower = string.Empty;
    public float m_baseHP = 25f, m_baseStamina = 50f, m_maxCarryWeight = 300f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public string GetGuardianPowerName() => m_guardianPower;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBodyArmor() => m_inventory.GetAllItems().Where(i => i.m_equipped && i.IsArmor()).Sum(i => i.m_shared.m_armor);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        // Only the base values, with eitr 0; the game adds the eaten foods to them.
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => _items;

    /// <summary>Stacks onto an item of the same name, else takes a new slot.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        // No slot, weight or stack-size limit is checked and the add never fails; the game caps a
        // stack at m_maxStackSize and returns false when the inventory is full.
        ItemDrop.ItemData stack = _items.FirstOrDefault(i => i.m_shared.m_name == item.m_shared.m_name && i.m_shared.m_maxStackSize > 1);
        if (stack != null) stack.m_stack += item.m_stack;
        else _items.Add(item);
        return true;
    }

    public int CountItems(string name) => _items.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in _items.Where(i => i.m_shared.m_name == name).ToArray())
        {
            if (amount <= 0) return;
            int taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0) _items.Remove(item);
        }
    }
}

public class SEMan
{
    public Character m_character;
    public SEMan(Character character, ZNetView nview) { m_character = character; }

    /// <summary>
    /// These four leave their argument as passed; the game's versions multiply in each active
    /// status effect.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyHealthRegen(ref float regenMultiplier) { }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyStaminaRegen(ref float staminaMultiplier) { }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ModifyEitrRegen(ref float eitrMultiplier) { }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyStatusEffectSpeedMods(ref float speed) { }
}

public class HitData
{
    public struct DamageModifiers { public float m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit; }

    public DamageTypes m_damage;
    public Skills.SkillType m_skill;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void SetAttacker(Character attacker) => m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;
    public Character GetAttacker() => m_attacker == ZDOID.None ? null : Character.s_characters.FirstOrDefault(c => c != null && c.GetZDOID() == m_attacker);
}

public struct DamageTypes
{
    public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

    public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;

    public void Modify(float multiplier)
    {
        m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
        m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
    }
}

public class Skills
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14
    }
}

/// <summary>Drives the attack animation speed, as the game's does each fixed frame.</summary>
public class CharacterAnimEvent : MonoBehaviour
{
    public Animator m_animator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        m_animator.speed = 1f;
    }
}
