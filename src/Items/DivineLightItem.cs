/*
 * Registers the red-tinted "Light of the God" item, cloned from the vanilla Wisp, once vanilla
 * prefabs are available. It gives each non-player creature death handled by its owning client one
 * chance to drop the item. Initialize and Shutdown attach and detach the registration handler, and
 * the _registered flag guards against registering twice. ItemVisualTint recolors the prefab's
 * materials, lights and particles and builds a tinted copy of the Wisp icon.
 */
using HarmonyLib;
using ElteVik.Config;
using ElteVik.Core;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ElteVik.Items
{
    public static class DivineLightItem
    {
        public const string PrefabName = "HECS_LightOfTheGod";
        public const string DisplayName = "Light of the God";
        /// <summary>
        /// Set only when ItemManager accepts the item, so a failed AddItem is retried on the next
        /// OnVanillaPrefabsAvailable.
        /// </summary>
        private static bool _registered;

        /// <summary>
        /// Remembers creatures whose death has already rolled, so a repeated OnDeath for the same
        /// creature does not roll twice; the weak keys let destroyed characters be collected.
        /// </summary>
        private static readonly ConditionalWeakTable<Character, object> RolledDeaths =
            new ConditionalWeakTable<Character, object>();

        public static void Initialize()
        {
            PrefabManager.OnVanillaPrefabsAvailable += Register;
        }

        public static void Shutdown()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= Register;
        }

        private static void Register()
        {
            if (_registered)
                return;
            try
            {
                var item = new CustomItem(PrefabName, "Wisp", new ItemConfig
                {
                    Name = DisplayName,
                    Description = "A rare crimson divine light. Bring it with coins to the Obvinia Class Altar to reset your class.",
                    StackSize = 100
                });
                var prefab = item.ItemPrefab;
                ItemVisualTint.Apply(prefab, new Color(1f, 0.06f, 0.04f));
                var drop = prefab.GetComponent<ItemDrop>();
                // A fresh stack of 1, with the drop prefab pointing to this prefab so dropped
                // copies re-create this item rather than a Wisp.
                drop.m_itemData.m_stack = 1;
                drop.m_itemData.m_dropPrefab = prefab;
                try
                {
                    // Starts from the untinted Wisp icon so the item keeps a usable icon if
                    // tinting throws or returns null.
                    var originalIcon = PrefabManager.Instance.GetPrefab("Wisp").GetComponent<ItemDrop>().m_itemData.GetIcon();
                    drop.m_itemData.m_shared.m_icons = new[] { originalIcon };
                    var tintedIcon = ItemVisualTint.Icon(originalIcon, new Color(1f, 0.1f, 0.08f));
                    if (tintedIcon != null)
                        drop.m_itemData.m_shared.m_icons = new[] { tintedIcon };
                }
                catch (Exception exception)
                {
                    // Only the icon step is abandoned here; registration continues.
                    ElteVikPlugin.Log.LogWarning("Could not recolor Wisp inventory icon; preserving the original Wisp icon: " + exception.Message);
                }
                _registered = ItemManager.Instance.AddItem(item);
                if (!_registered)
                    ElteVikPlugin.Log.LogError("Could not register Light of the God.");
            }
            catch (Exception exception)
            {
                ElteVikPlugin.Log.LogError($"Light of the God registration failed: {exception}");
            }
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        private static class CreatureDeathPatch
        {
            [HarmonyPrefix]
            private static void Prefix(Character __instance)
            {
                // Exceptions are logged and swallowed so the creature's death itself still
                // proceeds.
                try { TryDrop(__instance); }
                catch (Exception exception) { ElteVikPlugin.Log.LogWarning("Divine light drop failed: " + exception.Message); }
            }

            private static void TryDrop(Character character)
            {
                // Only the client that owns the creature rolls, and each creature rolls at most
                // once.
                if (character is Player || !character.IsOwner() || RolledDeaths.TryGetValue(character, out _))
                    return;
                // Recorded before the roll, so a failed roll also counts and cannot be retried.
                RolledDeaths.Add(character, new object());
                if (!ResetCostPolicy.ShouldDrop(ClassConfig.DivineLightDropChancePercent.Value, UnityEngine.Random.value))
                    return;
                var prefab = ObjectDB.instance?.GetItemPrefab(PrefabName);
                if (prefab == null)
                    return;
                // Drops one clone of the prefab's item data, half a unit above the creature's
                // position.
                ItemDrop.DropItem(prefab.GetComponent<ItemDrop>().m_itemData.Clone(), 1,
                    character.transform.position + Vector3.up * 0.5f, Quaternion.identity);
            }
        }
    }

    internal static class ItemVisualTint
    {
        public static void Apply(GameObject prefab, Color color)
        {
            foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                var materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null)
                        continue;
                    // Tints a new copy of each material rather than the shared original.
                    var material = new Material(materials[i]);
                    // Sets only the color properties that the material's shader actually has.
                    foreach (string property in new[] { "_Color", "_TintColor", "_EmissionColor", "_BaseColor" })
                        if (material.HasProperty(property))
                            material.SetColor(property, color);
                    materials[i] = material;
                }
                // The sharedMaterials getter returns a copy of the array, so the edited array must
                // be assigned back.
                renderer.sharedMaterials = materials;
            }
            foreach (var light in prefab.GetComponentsInChildren<Light>(true))
                light.color = color;
            foreach (var particles in prefab.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particles.main;
                main.startColor = color;
                var colorOverLifetime = particles.colorOverLifetime;
                if (colorOverLifetime.enabled)
                {
                    var existing = colorOverLifetime.color.gradient;
                    var gradient = new Gradient();
                    // Replaces the lifetime gradient with a solid tint but keeps the existing
                    // alpha keys; without a gradient it fades from opaque to transparent.
                    gradient.SetKeys(
                        new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                        existing != null
                            ? existing.alphaKeys
                            : new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                    colorOverLifetime.color = gradient;
                }
            }
        }

        public static Sprite Icon(Sprite source, Color tint)
        {
            var rect = source.textureRect;
            var previous = RenderTexture.active;
            // Blitting the whole texture into a temporary render texture lets the pixels be read
            // back even if the source texture is not readable.
            var temporary = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0);
            try
            {
                Graphics.Blit(source.texture, temporary);
                RenderTexture.active = temporary;
                var texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                // Copies the sprite's own region (textureRect, which matters for atlased sprites)
                // from the active render texture into the new texture.
                texture.ReadPixels(rect, 0, 0);
                var pixels = texture.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Uses each pixel's brightest channel as brightness and scales the tint by it,
                    // keeping alpha; e.g. (0.2, 0.8, 0.5) with tint (1, 0.1, 0.08) gives (0.8,
                    // 0.08, 0.064).
                    float brightness = Mathf.Max(pixels[i].r, pixels[i].g, pixels[i].b);
                    pixels[i] = new Color(brightness * tint.r, brightness * tint.g, brightness * tint.b, pixels[i].a);
                }
                texture.SetPixels(pixels);
                texture.Apply();
                return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
            }
            finally
            {
                // Restores the previously active render texture and releases the temporary one
                // even if reading fails.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temporary);
            }
        }
    }
}
