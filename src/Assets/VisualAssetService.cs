/*
 * Loads an optional AssetBundle once from the plugin folder and serves assets from it by name,
 * falling back from an exact name to a case-insensitive match on file name. Class icons are
 * resolved through the bundle, then PNG files in a Portraits folder, then the same two sources for
 * the class's root class. Results, including misses, are cached per class and per file name.
 * Shutdown destroys the portrait textures and sprites, unloads the bundle and clears every cache
 * so Initialize can run again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElteVik.Models;
using UnityEngine;

namespace ElteVik.Assets
{
    /// <summary>
    /// Internal-only service for an optional AssetBundle named obviniaclasssystem_assets.
    /// Place the bundle next to ElteVik.dll in the plugin folder.
    /// </summary>
    public static class VisualAssetService
    {
        public const string BundleFileName = "obviniaclasssystem_assets";
        public const string AltarCanvasPrefabName = "HECS_ClassAltarCanvas";
        public const string AwakeningVfxPrefabName = "HECS_AwakeningVFX";

        private static AssetBundle _bundle;
        /// <summary>
        /// Set on the first Initialize call so later calls skip the disk work and only report
        /// whether the bundle loaded; Shutdown clears it.
        /// </summary>
        private static bool _attempted;
        /// <summary>
        /// Holds null entries too, so a class with no icon is not searched again until Shutdown.
        /// </summary>
        private static readonly Dictionary<ClassId, Sprite> IconCache = new Dictionary<ClassId, Sprite>();

        public static bool IsLoaded => _bundle != null;
        public static AssetBundle Bundle => _bundle;

        public static bool Initialize(string pluginDirectory)
        {
            // A repeat call also leaves the stored plugin directory unchanged.
            if (_attempted)
                return _bundle != null;
            _attempted = true;
            // Stored before the bundle check so that PNG portraits still load when the bundle file
            // is absent.
            _pluginDirectory = pluginDirectory;

            string bundlePath = Path.Combine(pluginDirectory, BundleFileName);
            if (!File.Exists(bundlePath))
            {
                ElteVikPlugin.Log.LogWarning(
                    "Optional AssetBundle 'obviniaclasssystem_assets' was not found next to ElteVik.dll. " +
                    "The vanilla-composed Altar, generated UI and packaged portrait PNGs will still work; custom canvas/VFX are unavailable.");
                return false;
            }

            try
            {
                _bundle = AssetBundle.LoadFromFile(bundlePath);
                if (_bundle == null)
                {
                    ElteVikPlugin.Log.LogWarning(
                        $"AssetBundle.LoadFromFile returned null for optional bundle '{bundlePath}'. Falling back to generated visuals.");
                    return false;
                }

                ElteVikPlugin.Log.LogInfo($"Loaded optional AssetBundle: {bundlePath}");
                return true;
            }
            catch (Exception ex)
            {
                _bundle = null;
                ElteVikPlugin.Log.LogWarning(
                    $"Could not load optional AssetBundle '{bundlePath}'. Falling back to generated visuals. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when no bundle is loaded, the name is blank, no asset matches or loading
        /// throws; failures are logged rather than raised.
        /// </summary>
        public static T Load<T>(string assetName) where T : UnityEngine.Object
        {
            if (_bundle == null || string.IsNullOrWhiteSpace(assetName))
                return null;

            try
            {
                T direct = _bundle.LoadAsset<T>(assetName);
                if (direct != null)
                    return direct;

                // Bundle asset names are full lower-case paths with extensions, so this fallback
                // compares only the file name, ignoring case: a requested icon_x matches a stored
                // assets/icons/icon_x.png.
                foreach (string name in _bundle.GetAllAssetNames())
                {
                    if (!string.Equals(Path.GetFileNameWithoutExtension(name), assetName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    T byPath = _bundle.LoadAsset<T>(name);
                    if (byPath != null)
                        return byPath;
                }

                return null;
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning(
                    $"Could not load optional asset '{assetName}' from 'obviniaclasssystem_assets': {ex.Message}");
                return null;
            }
        }

        public static Sprite GetOptionalSprite(string assetName)
        {
            return Load<Sprite>(assetName);
        }

        // Packaged-PNG sprites loaded without an AssetBundle, keyed by "icon_<class>".
        private static readonly Dictionary<string, Sprite> LooseSprites = new Dictionary<string, Sprite>();
        private static string _pluginDirectory = string.Empty;

        /// <summary>
        /// Resolves the portrait/icon for a class. Order: an icon_&lt;class&gt; asset in the optional
        /// AssetBundle, then a PNG dropped into the plugin's Portraits folder, then the same lookup for
        /// the root class. Returns null when nothing exists, so callers keep their own
        /// generated-icon fallback.
        /// </summary>
        public static Sprite GetClassIcon(ClassId classId)
        {
            if (classId == ClassId.None)
                return null;

            if (IconCache.TryGetValue(classId, out Sprite cached))
                return cached;

            // The enum name is lower-cased and prefixed, so a class value named Example looks up
            // icon_example in the bundle and Portraits/icon_example.png on disk.
            string assetName = "icon_" + classId.ToString().ToLowerInvariant();
            Sprite icon = Load<Sprite>(assetName) ?? LoadPortrait(assetName);
            if (icon == null)
            {
                // Only consulted when neither source has a class-specific icon; the root's sprite
                // is then cached under the child class id.
                BaseClass root = GetRootClass(classId);
                if (root != BaseClass.None)
                {
                    string rootAsset = "icon_" + root.ToString().ToLowerInvariant();
                    icon = Load<Sprite>(rootAsset) ?? LoadPortrait(rootAsset);
                }
            }

            IconCache[classId] = icon;
            return icon;
        }

        private static BaseClass GetRootClass(ClassId classId)
        {
            // Yields BaseClass.None when the registry has no entry for the id, which skips the
            // root fallback.
            return ElteVik.Core.ClassRegistry.GetClass(classId)?.RootClass ?? BaseClass.None;
        }

        /// <summary>
        /// Decodes a PNG from the Portraits folder through Unity's reflected ImageConversion call
        /// so this plugin needs no extra module reference. Null when the file is absent or the
        /// module is missing.
        /// </summary>
        private static Sprite LoadPortrait(string name)
        {
            // Null results are cached as well, so a missing or undecodable PNG is tried once per
            // name.
            if (LooseSprites.TryGetValue(name, out Sprite cached))
                return cached;

            Sprite sprite = null;
            Texture2D texture = null;
            string path = Path.Combine(_pluginDirectory, "Portraits", name + ".png");
            try
            {
                if (File.Exists(path))
                {
                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's
                    // dimensions.
                    texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // Resolved by name at run time; if the module or method is absent the chain
                    // yields null, which the check below turns into a logged failure.
                    Type imageConversion =
                        Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                    object decoded = imageConversion
                        ?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) })
                        ?.Invoke(null, new object[] { texture, File.ReadAllBytes(path), true });
                    // Only a boxed true counts as success; false or null both throw into the catch
                    // below.
                    if (!(decoded is bool ok && ok))
                        throw new InvalidDataException("PNG decoder failed.");
                    texture.wrapMode = TextureWrapMode.Clamp;
                    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning($"Could not load class portrait '{path}': {ex.Message}");
            }

            // A texture that failed to decode is destroyed so it does not linger without a sprite.
            if (sprite == null && texture != null)
                UnityEngine.Object.Destroy(texture);
            LooseSprites[name] = sprite;
            return sprite;
        }

        public static void Shutdown()
        {
            IconCache.Clear();
            // Each loose sprite owns a texture created in LoadPortrait, so both are destroyed;
            // bundle sprites held by IconCache are left to the bundle.
            foreach (KeyValuePair<string, Sprite> loose in LooseSprites)
                if (loose.Value != null)
                {
                    UnityEngine.Object.Destroy(loose.Value.texture);
                    UnityEngine.Object.Destroy(loose.Value);
                }
            LooseSprites.Clear();
            _pluginDirectory = string.Empty;

            if (_bundle != null)
            {
                // Unload(false) frees the bundle's data but leaves already loaded assets alive.
                _bundle.Unload(false);
                _bundle = null;
            }

            _attempted = false;
        }
    }
}
