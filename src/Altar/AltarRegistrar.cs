/*
 * Builds and registers a buildable altar piece assembled from clones of vanilla prefabs, once
 * Jotunn reports that vanilla prefabs are available. Register subscribes to that event and to the
 * build-cost setting. TryRegister then checks that all five source prefabs exist and builds an
 * empty prefab root step by step: foundation tiles, a measured foundation top that everything else
 * is snapped to, then the stair, the altar visuals, colliders and marker points, and the wear
 * settings. A Jotunn PieceConfig is built and the piece is added to the Hammer. Changes to the
 * cost setting are later reapplied to the registered prefab, and a Harmony prefix rewrites the
 * altar's resource items before it drops them.
 */
using ElteVik.Assets;
using ElteVik.Config;
using ElteVik.Requirements;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

namespace ElteVik.Altar
{
    /// <summary>
    /// Registers the Obvinia Class Altar from vanilla pieces: a stone foundation, an entrance stair,
    /// the Meadows runestone, Eikthyr's offering bowl and two decorative braziers.
    /// </summary>
    public static class AltarRegistrar
    {
        private const string AltarPrefabName = "ObviniaClassAltar";
        private const string HammerCategory = "Obvinia Class System";
        private const string EikthyrLocationName = "Eikthyrnir";
        private const string RunestonePrefabName = "Runestone_Meadows";
        private const string BrazierPrefabName = "piece_brazierfloor01";
        private const string FoundationPrefabName = "stone_floor_2x2";
        private const string StairPrefabName = "stone_stair";
        /// <summary>
        /// Gap kept between a snapped visual's lowest point and the foundation surface, in
        /// root-local units.
        /// </summary>
        private const float SurfaceEpsilon = 0.02f;
        /// <summary>
        /// Extra height added on top of SurfaceEpsilon when the braziers are snapped; at 0 they get
        /// only the epsilon gap.
        /// </summary>
        private const float BrazierLiftOffset = 0.00f;

        /// <summary>
        /// Set only when Jotunn accepts the piece. It blocks further builds, and
        /// OnBuildRequirementsChanged does nothing until it is set.
        /// </summary>
        private static bool _registered;
        /// <summary>
        /// True while Register's event handlers are attached, so repeated Register calls do not
        /// subscribe twice.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// Set by the vanilla-prefabs event. TryRegister exits early without it, because GetPrefab
        /// lookups of vanilla pieces may not resolve before then.
        /// </summary>
        private static bool _vanillaPrefabsReady;
        /// <summary>
        /// Kept so that build-cost changes can be applied to the same prefab after registration.
        /// </summary>
        private static CustomPiece _customPiece;

        /// <summary>
        /// Matched against each component's exact runtime type name using ordinal comparison, so a
        /// subclass with a different name is not removed. Used by CloneVisual to strip gameplay
        /// behaviour from the decorative clones.
        /// </summary>
        private static readonly HashSet<string> VisualGameplayComponents = new HashSet<string>(StringComparer.Ordinal)
        {
            "BossStone", "RuneStone", "OfferingBowl", "ItemStand", "GuidePoint", "Fireplace", "DamageArea", "EffectArea",
            "Aoe", "SmokeSpawner", "CookingStation", "Smelter", "Piece", "WearNTear", "ZNetView",
            "TerrainModifier", "SnapToGround", "Location"
        };

        /// <summary>
        /// Only the building-piece components are removed from the foundation tiles and the stair.
        /// Their colliders and meshes stay, so the root's own Piece, WearNTear and ZNetView are the
        /// only ones in the assembly.
        /// </summary>
        private static readonly HashSet<string> FoundationGameplayComponents = new HashSet<string>(StringComparer.Ordinal)
        {
            "Piece", "WearNTear", "ZNetView"
        };

        /// <summary>
        /// Runs before every Piece.DropResources call, but acts only on pieces whose GameObject
        /// name, without "(Clone)", equals the altar prefab name.
        /// </summary>
        [HarmonyPatch(typeof(Piece), "DropResources")]
        private static class AltarResourcePrefabPatch
        {
            [HarmonyPrefix]
            private static void Prefix(Piece __instance)
            {
                ObjectDB db = ObjectDB.instance;
                Piece.Requirement[] requirements = __instance != null ? __instance.m_resources : null;
                // Returns early when ObjectDB is not loaded, the piece is not the altar, or it has
                // no requirement array. Because of the name check, other pieces' requirements are
                // never touched.
                if (db == null || __instance == null || __instance.gameObject.name.Replace("(Clone)", "").Trim() != AltarPrefabName || requirements == null)
                    return;

                for (int i = 0; i < requirements.Length; i++)
                {
                    ItemDrop item = requirements[i].m_resItem;
                    if (item == null)
                        continue;

                    // Prefers the item's drop prefab name and falls back to its own GameObject
                    // name. "(Clone)" is removed so that an instantiated item such as
                    // "Stone(Clone)" looks up as "Stone".
                    string requiredName = (item.m_itemData.m_dropPrefab ?? item.gameObject).name.Replace("(Clone)", "").Trim();
                    GameObject canonical = db.GetItemPrefab(requiredName);
                    ItemDrop canonicalDrop = canonical != null ? canonical.GetComponent<ItemDrop>() : null;
                    // The requirement entry is replaced in place, only when ObjectDB has a prefab
                    // of that name with an ItemDrop that differs from the current one. The drop
                    // that follows then uses the ObjectDB item.
                    if (canonicalDrop != null && item != canonicalDrop)
                        requirements[i].m_resItem = canonicalDrop;
                }
            }
        }

        public static void Register()
        {
            // A second call is ignored while subscribed or after a successful registration. After
            // Shutdown, a call re-subscribes only if registration never succeeded.
            if (_registered || _subscribed)
                return;

            _subscribed = true;
            PrefabManager.OnVanillaPrefabsAvailable += OnVanillaPrefabsAvailable;
            // This handler stays attached after registration so that later edits to the cost
            // setting reach the live prefab.
            ClassConfig.AltarBuildRequirements.SettingChanged += OnBuildRequirementsChanged;
        }

        public static void Shutdown()
        {
            // Shutdown clears the readiness flag but not _registered, so an existing registration
            // is neither undone nor rebuilt by a later Register.
            PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
            ClassConfig.AltarBuildRequirements.SettingChanged -= OnBuildRequirementsChanged;
            _subscribed = false;
            _vanillaPrefabsReady = false;
        }

        private static void OnVanillaPrefabsAvailable()
        {
            _vanillaPrefabsReady = true;
            TryRegister();
        }

        private static void TryRegister()
        {
            // Both guards are needed: the event can fire again after success, and without
            // readiness the vanilla prefabs cannot be looked up.
            if (_registered || !_vanillaPrefabsReady)
                return;

            GameObject runestoneSource = PrefabManager.Instance.GetPrefab(RunestonePrefabName);
            GameObject brazierSource = PrefabManager.Instance.GetPrefab(BrazierPrefabName);
            GameObject foundationSource = PrefabManager.Instance.GetPrefab(FoundationPrefabName);
            GameObject stairSource = PrefabManager.Instance.GetPrefab(StairPrefabName);
            GameObject offeringSource = GetEikthyrOfferingSource();

            bool missing = false;
            // The non-short-circuit |= makes every source get checked and logged, so a single run
            // reports all missing prefabs rather than only the first.
            missing |= LogMissing(runestoneSource, RunestonePrefabName);
            missing |= LogMissing(brazierSource, BrazierPrefabName);
            missing |= LogMissing(foundationSource, FoundationPrefabName);
            missing |= LogMissing(stairSource, StairPrefabName);
            missing |= LogMissing(offeringSource, "Eikthyrnir OfferingBowl");
            if (missing)
            {
                ElteVikPlugin.Log.LogError("Obvinia Class Altar registration was cancelled because required vanilla visuals are unavailable.");
                return;
            }

            try
            {
                // Order matters below. The foundation must exist before its top is measured, every
                // later visual is snapped to that measured height, and the collider pass in
                // BuildInteractionAndVfxPoints must run after all clones exist so it sees their
                // colliders.
                GameObject root = PrefabManager.Instance.CreateEmptyPrefab(AltarPrefabName, true);
                RemoveEmptyPrefabVisuals(root);

                EnsureRootComponents(root);
                GameObject foundation = BuildFoundation(root, foundationSource);
                float foundationTop = GetFoundationTopLocalY(root.transform, foundation);
                BuildEntranceStair(root, stairSource, foundationTop);
                BuildAltarAssembly(root, runestoneSource, offeringSource, brazierSource, foundationTop);
                BuildInteractionAndVfxPoints(root, foundationTop);
                // Requires the Piece added by EnsureRootComponents. It also reads Piece and
                // WearNTear from the foundation source, so a source missing either throws and ends
                // up in the catch below.
                ConfigureBuildingBehavior(root, foundationSource);

                // The icon is rendered from the finished root, so this must come after every
                // visual has been placed.
                PieceConfig config = CreatePieceConfig(root, foundationSource, brazierSource);
                _customPiece = new CustomPiece(root, fixReference: false, config);
                ElteVikPlugin.Log.LogInfo($"Registering Obvinia Class Altar in PieceTable='{config.PieceTable}', Category='{config.Category}'.");
                _registered = PieceManager.Instance.AddPiece(_customPiece);
                if (_registered)
                {
                    ElteVikPlugin.Log.LogInfo("Obvinia Class Altar " + ElteVikPlugin.ModVersion + " registered: 3x3 stone foundation + centered stone entrance stair + Runestone_Meadows + Eikthyr OfferingBowl + 2 decorative braziers.");
                    // Only the vanilla-prefabs event is detached after success. If Jotunn rejects
                    // the piece, the subscription stays, and a later firing of the event runs
                    // TryRegister again.
                    PrefabManager.OnVanillaPrefabsAvailable -= OnVanillaPrefabsAvailable;
                    _subscribed = false;
                }
                else
                {
                    ElteVikPlugin.Log.LogError("Jotunn rejected Obvinia Class Altar registration.");
                }
            }
            catch (Exception ex)
            {
                _registered = false;
                ElteVikPlugin.Log.LogError($"Failed to build/register Obvinia Class Altar: {ex}");
            }
        }

        /// <summary>
        /// Returns true when the prefab is missing, so the result can be OR-ed into a running flag.
        /// </summary>
        private static bool LogMissing(GameObject prefab, string name)
        {
            if (prefab != null)
                return false;

            ElteVikPlugin.Log.LogError($"Required vanilla prefab '{name}' was not found.");
            return true;
        }

        private static GameObject GetEikthyrOfferingSource()
        {
            try
            {
                GameObject location = PrefabManager.Instance.GetPrefab(EikthyrLocationName);
                // The location prefab is searched including inactive children, and the first
                // OfferingBowl found is used.
                OfferingBowl bowl = location?.GetComponentInChildren<OfferingBowl>(true);
                if (bowl == null)
                    return null;

                Transform source = bowl.transform;
                // When the bowl's own subtree has no renderers, its parent is used instead so the
                // clone carries visible meshes. The parent is never the location root itself, to
                // avoid cloning the whole location.
                if (source.GetComponentsInChildren<Renderer>(true).Length == 0 && source.parent != null && source.parent != location.transform)
                    source = source.parent;

                return source.gameObject;
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogError($"Could not resolve Eikthyr OfferingBowl: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Lays out nine tiles named StoneFloor_01 to StoneFloor_09, row by row from the back (Z =
        /// −3) to the front (Z = 1) and from left to right. The tile centres are 2 units apart.
        /// With 2-unit tiles the plate spans X −3 to 3 and Z −4 to 2, which matches the limits used
        /// in FitRunestoneToPlatform.
        /// </summary>
        private static GameObject BuildFoundation(GameObject root, GameObject foundationSource)
        {
            GameObject foundation = CreateChild(root.transform, "Foundation");

            float[] xPositions = { -2.0f, 0.0f, 2.0f };
            float[] zPositions = { -3.0f, -1.0f, 1.0f };

            int index = 1;
            foreach (float z in zPositions)
            {
                foreach (float x in xPositions)
                {
                    GameObject piece = UnityEngine.Object.Instantiate(foundationSource, foundation.transform, false);
                    piece.name = $"StoneFloor_{index:00}";
                    piece.transform.localPosition = new Vector3(x, 0.0f, z);
                    piece.transform.localRotation = Quaternion.identity;
                    StripComponentsByName(piece, FoundationGameplayComponents);
                    // The floor's own colliders are kept intact.
                    index++;
                }
            }

            return foundation;
        }

        /// <summary>
        /// Z = −4.75 places the stair just in front of the plate's front row of tiles, whose
        /// centres are at Z = −3. Its height is then set only by SnapVisualTopToSurface.
        /// </summary>
        private static void BuildEntranceStair(GameObject root, GameObject stairSource, float foundationTop)
        {
            GameObject entrance = CreateChild(root.transform, "Entrance");

            // Front edge, centered on X = 0 and rotated 180° to face the entrance.
            // The final Y is calculated from the stair's measured top so it rests flush on the foundation.
            GameObject stair = UnityEngine.Object.Instantiate(stairSource, entrance.transform, false);
            stair.name = "EntranceStair";
            stair.transform.localPosition = new Vector3(
                0.00f,
                0.00f,
                -4.75f
            );
            stair.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            stair.transform.localScale = Vector3.one;
            StripComponentsByName(stair, FoundationGameplayComponents);
            SnapVisualTopToSurface(stair, root.transform, foundationTop);

            ElteVikPlugin.Log.LogInfo("Added centered stone entrance stair to the front edge of Obvinia Class Altar.");
        }

        /// <summary>
        /// Finds the visual's highest point in root space: first from mesh bounds, then from
        /// enabled colliders, then from solid renderers. Each later source is tried only if the
        /// earlier ones found nothing. Example: a measured top of 0.35 with a surface of 0.18 gives
        /// a delta of −0.17, which lowers the stair by 0.17.
        /// </summary>
        private static void SnapVisualTopToSurface(GameObject visual, Transform root, float surfaceLocalY)
        {
            // When no mesh is found, top keeps TryGetMeshHeightRange's float.MinValue sentinel, so
            // the Mathf.Max fallbacks below start from the lowest possible value.
            bool found = TryGetMeshHeightRange(visual, root, out _, out float top);
            if (!found)
            foreach (Collider collider in visual.GetComponentsInChildren<Collider>(true))
            {
                if (collider == null || !collider.enabled)
                    continue;

                // Only the max-Y of the collider's world bounds is used.
                float localTop = root.InverseTransformPoint(new Vector3(
                    collider.bounds.center.x,
                    collider.bounds.max.y,
                    collider.bounds.center.z)).y;
                top = Mathf.Max(top, localTop);
                found = true;
            }

            if (!found)
            foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
            {
                if (!IsSolidVisualRenderer(renderer))
                    continue;

                float localTop = root.InverseTransformPoint(new Vector3(
                    renderer.bounds.center.x,
                    renderer.bounds.max.y,
                    renderer.bounds.center.z)).y;
                top = Mathf.Max(top, localTop);
                found = true;
            }

            if (!found)
            {
                ElteVikPlugin.Log.LogWarning($"Could not measure top of '{visual.name}'. Leaving stair Y position unchanged.");
                return;
            }

            float delta = surfaceLocalY - top;
            // The move is made in world space along root.up. It shifts the root-local Y by exactly
            // delta only while the root is unscaled.
            visual.transform.position += root.up * delta;
            ElteVikPlugin.Log.LogDebug(
                $"Aligned '{visual.name}' to foundation: stairTop={top:F3}, foundationTop={surfaceLocalY:F3}, deltaY={delta:F3}.");
        }

        /// <summary>
        /// Every part is cloned through CloneVisual, placed in the root's local space, and then
        /// snapped by its measured bottom, so the Y of 0 given here is only a starting value.
        /// </summary>
        private static void BuildAltarAssembly(GameObject root, GameObject runestoneSource, GameObject offeringSource, GameObject brazierSource, float foundationTop)
        {
            GameObject assembly = CreateChild(root.transform, "AltarAssembly");

            // 1) Runestone_Meadows, fitted so it stays on the platform.
            GameObject stone = CloneVisual(runestoneSource, assembly.transform, "Runestone");
            stone.transform.localPosition = new Vector3(0.00f, 0.00f, 0.75f);
            stone.transform.localRotation = Quaternion.identity;
            // The 1.15 scale is an upper bound: FitRunestoneToPlatform can only shrink the stone
            // from here and then moves it inside the plate. Snapping comes after fitting because
            // scaling changes the bottom height.
            stone.transform.localScale = Vector3.one * 1.15f;
            FitRunestoneToPlatform(stone, root.transform);
            SnapVisualBottomToSurface(stone, root.transform, foundationTop, 0f);
            // Added after the fit and the snap, so the runestone's transform is final when Capture
            // is called.
            stone.AddComponent<AltarVisualAnchor>().Capture();

            // 2) Eikthyr OfferingBowl, placed directly in front of the runestone.
            GameObject offeringBowl = CloneVisual(offeringSource, assembly.transform, "EikthyrOfferingAltar");
            // Z = −0.95 matches the centre of the interaction collider and the AwakeningCenter
            // point created in BuildInteractionAndVfxPoints.
            offeringBowl.transform.localPosition = new Vector3(0.00f, 0.00f, -0.95f);
            offeringBowl.transform.localRotation = Quaternion.identity;
            offeringBowl.transform.localScale = Vector3.one;
            SnapVisualBottomToSurface(offeringBowl, root.transform, foundationTop, 0f);

            // 3) Two decorative braziers flanking the offering.
            // No gameplay fire component is kept.
            GameObject brazierLeft = CloneVisual(brazierSource, assembly.transform, "Brazier_Left");
            // X = ±2.05, Z = −1.15 are repeated for the FireBowl_Left_Point and
            // FireBowl_Right_Point markers, so moving a brazier means updating its marker too.
            brazierLeft.transform.localPosition = new Vector3(-2.05f, 0f, -1.15f);
            brazierLeft.transform.localRotation = Quaternion.identity;
            brazierLeft.transform.localScale = Vector3.one * 0.82f;
            SnapVisualBottomToSurface(brazierLeft, root.transform, foundationTop, BrazierLiftOffset);
            // Called after CloneVisual has removed the brazier's behaviours, so the particles and
            // lights are left only as visuals that are switched on here.
            PrepareDecorativeFire(brazierLeft);

            GameObject brazierRight = CloneVisual(brazierSource, assembly.transform, "Brazier_Right");
            brazierRight.transform.localPosition = new Vector3(2.05f, 0f, -1.15f);
            brazierRight.transform.localRotation = Quaternion.identity;
            brazierRight.transform.localScale = Vector3.one * 0.82f;
            SnapVisualBottomToSurface(brazierRight, root.transform, foundationTop, BrazierLiftOffset);
            PrepareDecorativeFire(brazierRight);
        }

        /// <summary>
        /// Uses the same mesh, then collider, then renderer order as SnapVisualTopToSurface, but
        /// over all nine tiles at once. If nothing can be measured it returns 0.18 rather than
        /// failing.
        /// </summary>
        private static float GetFoundationTopLocalY(Transform root, GameObject foundation)
        {
            bool found = TryGetMeshHeightRange(foundation, root, out _, out float top);
            if (!found)
            foreach (Collider collider in foundation.GetComponentsInChildren<Collider>(true))
            {
                if (collider == null || !collider.enabled)
                    continue;

                float localTop = root.InverseTransformPoint(new Vector3(
                    collider.bounds.center.x,
                    collider.bounds.max.y,
                    collider.bounds.center.z)).y;
                top = Mathf.Max(top, localTop);
                found = true;
            }

            if (!found)
            foreach (Renderer renderer in foundation.GetComponentsInChildren<Renderer>(true))
            {
                if (!IsSolidVisualRenderer(renderer))
                    continue;

                float localTop = root.InverseTransformPoint(new Vector3(
                    renderer.bounds.center.x,
                    renderer.bounds.max.y,
                    renderer.bounds.center.z)).y;
                top = Mathf.Max(top, localTop);
                found = true;
            }

            if (!found)
            {
                ElteVikPlugin.Log.LogWarning("Could not measure stone foundation top; falling back to Y=0.18.");
                return 0.18f;
            }

            ElteVikPlugin.Log.LogInfo($"Measured Obvinia Class Altar foundation top at local Y={top:F3}.");
            return top;
        }

        /// <summary>
        /// Colliders are not consulted here, unlike the top measurement. Example: surface 0.18,
        /// bottom −0.05 and no lift give delta = 0.18 + 0.02 − (−0.05) = 0.25.
        /// </summary>
        private static void SnapVisualBottomToSurface(GameObject visual, Transform root, float surfaceLocalY, float extraLift = 0f)
        {
            // Mesh bounds are preferred; renderer bounds are only a fallback.
            bool found = TryGetMeshHeightRange(visual, root, out float bottom, out _);

            if (!found)
            foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
            {
                if (!IsSolidVisualRenderer(renderer))
                    continue;

                float localBottom = root.InverseTransformPoint(new Vector3(
                    renderer.bounds.center.x,
                    renderer.bounds.min.y,
                    renderer.bounds.center.z)).y;
                bottom = Mathf.Min(bottom, localBottom);
                found = true;
            }

            if (!found)
            {
                ElteVikPlugin.Log.LogWarning($"Could not measure visual bottom for '{visual.name}'. Placing its root on the foundation.");
                // Without bounds, the visual's pivot is treated as its bottom and moved to the
                // surface plus the epsilon and lift.
                float rootLocalY = root.InverseTransformPoint(visual.transform.position).y;
                visual.transform.position += root.up * ((surfaceLocalY + SurfaceEpsilon + extraLift) - rootLocalY);
                return;
            }

            float delta = (surfaceLocalY + SurfaceEpsilon + extraLift) - bottom;
            visual.transform.position += root.up * delta;
            ElteVikPlugin.Log.LogDebug(
                $"Snapped '{visual.name}' onto foundation: bottom={bottom:F3}, surface={surfaceLocalY:F3}, extraLift={extraLift:F3}, deltaY={delta:F3}.");
        }

        /// <summary>
        /// Transforms all 8 corners of each mesh's local bounds into root space and keeps the
        /// lowest and highest Y. This stays tight even when a child is rotated. The bits of c
        /// choose min or max per axis: c = 5 (binary 101) gives max X, min Y, max Z. Returns false
        /// when there is no usable mesh, leaving the sentinels MaxValue and MinValue in place.
        /// </summary>
        private static bool TryGetMeshHeightRange(GameObject visual, Transform root, out float bottom, out float top)
        {
            bottom = float.MaxValue;
            top = float.MinValue;
            bool found = false;

            foreach (MeshFilter filter in visual.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                Renderer renderer = filter.GetComponent<Renderer>();
                // Meshes that sit on particle, trail or line renderers, or that have no renderer
                // at all, are skipped. A disabled renderer is not checked, so its mesh still
                // counts.
                if (mesh == null || renderer == null || renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer)
                    continue;

                Bounds b = mesh.bounds;
                for (int c = 0; c < 8; c++)
                {
                    Vector3 localCorner = new Vector3(
                        (c & 1) == 0 ? b.min.x : b.max.x,
                        (c & 2) == 0 ? b.min.y : b.max.y,
                        (c & 4) == 0 ? b.min.z : b.max.z);
                    float p = root.InverseTransformPoint(filter.transform.TransformPoint(localCorner)).y;
                    bottom = Mathf.Min(bottom, p);
                    top = Mathf.Max(top, p);
                }
                found = true;
            }

            foreach (SkinnedMeshRenderer skinned in visual.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Skinned meshes have no MeshFilter, so they are measured separately through the
                // renderer's localBounds, in the renderer's own transform space.
                Bounds b = skinned.localBounds;
                for (int c = 0; c < 8; c++)
                {
                    Vector3 localCorner = new Vector3(
                        (c & 1) == 0 ? b.min.x : b.max.x,
                        (c & 2) == 0 ? b.min.y : b.max.y,
                        (c & 4) == 0 ? b.min.z : b.max.z);
                    float p = root.InverseTransformPoint(skinned.transform.TransformPoint(localCorner)).y;
                    bottom = Mathf.Min(bottom, p);
                    top = Mathf.Max(top, p);
                }
                found = true;
            }

            return found;
        }

        private static bool IsSolidVisualRenderer(Renderer renderer)
        {
            return renderer != null &&
                   renderer.enabled &&
                   !(renderer is ParticleSystemRenderer) &&
                   !(renderer is TrailRenderer) &&
                   !(renderer is LineRenderer);
        }

        /// <summary>
        /// The clone keeps the source's local transform under the new parent because Instantiate is
        /// called with false. Named gameplay components go first, then every remaining
        /// MonoBehaviour, all joints and rigidbodies, and trigger colliders. Solid colliders
        /// remain.
        /// </summary>
        private static GameObject CloneVisual(GameObject source, Transform parent, string name)
        {
            GameObject clone = UnityEngine.Object.Instantiate(source, parent, false);
            clone.name = name;

            StripComponentsByName(clone, VisualGameplayComponents);
            // DestroyImmediate is used because the measurements and collider passes that follow in
            // the same call would still see components removed with a deferred Destroy.
            foreach (MonoBehaviour behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
                UnityEngine.Object.DestroyImmediate(behaviour);
            foreach (Joint joint in clone.GetComponentsInChildren<Joint>(true))
                UnityEngine.Object.DestroyImmediate(joint);
            foreach (Rigidbody body in clone.GetComponentsInChildren<Rigidbody>(true))
                UnityEngine.Object.DestroyImmediate(body);
            foreach (Collider collider in clone.GetComponentsInChildren<Collider>(true))
            {
                if (collider.isTrigger)
                    UnityEngine.Object.DestroyImmediate(collider);
            }
            return clone;
        }

        /// <summary>
        /// Scales the runestone down if needed and moves it sideways and backward so its mesh
        /// bounds fit inside the area allowed on the plate.
        /// </summary>
        private static void FitRunestoneToPlatform(GameObject visual, Transform root)
        {
            Bounds MeasureMeshBounds()
            {
                bool found = false;
                Bounds result = default;
                void Include(Transform owner, Bounds local)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        Vector3 localCorner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                        Vector3 p = root.InverseTransformPoint(owner.TransformPoint(localCorner));
                        // The first corner starts the box as a zero-size Bounds, and the rest are
                        // encapsulated. With no meshes, the default Bounds at the origin with zero
                        // size is returned.
                        if (!found) { result = new Bounds(p, Vector3.zero); found = true; } else { result.Encapsulate(p); }
                    }
                }
                foreach (MeshFilter f in visual.GetComponentsInChildren<MeshFilter>(true))
                    if (f.sharedMesh != null) Include(f.transform, f.sharedMesh.bounds);
                foreach (SkinnedMeshRenderer s in visual.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                    Include(s.transform, s.localBounds);
                return result;
            }
            Bounds bounds = MeasureMeshBounds();
            // Stay inside the foundation plate.
            float fit = Mathf.Min(1f, 5.9f / Mathf.Max(0.01f, bounds.size.x), 3.9f / Mathf.Max(0.01f, bounds.size.z));
            visual.transform.localScale *= fit;
            // Measured again because scaling happens around the pivot, which moves the bounds as
            // well as shrinking them.
            bounds = MeasureMeshBounds();
            // X is clamped so the box stays within ±2.95, and Z is set so the box's back face sits
            // at 1.95. Y is left for the later snap.
            Vector3 adjust = new Vector3(
                Mathf.Clamp(bounds.center.x, -2.95f + bounds.extents.x, 2.95f - bounds.extents.x) - bounds.center.x,
                0,
                1.95f - bounds.max.z);
            visual.transform.position += root.TransformVector(adjust);
        }

        private static void StripComponentsByName(GameObject root, HashSet<string> names)
        {
            // Includes inactive children. Removal is by exact type name, so the same set applies
            // to any depth of the hierarchy.
            foreach (Component component in root.GetComponentsInChildren<Component>(true))
            {
                if (component != null && names.Contains(component.GetType().Name))
                    UnityEngine.Object.DestroyImmediate(component);
            }
        }

        private static void RemoveChildColliders(GameObject root)
        {
            foreach (Collider collider in root.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(collider);
        }

        /// <summary>
        /// Walks the brazier's whole hierarchy, including inactive objects, so particle systems and
        /// lights that were inactive in the source prefab also become visible.
        /// </summary>
        private static void PrepareDecorativeFire(GameObject root)
        {
            foreach (ParticleSystem particles in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                ActivateVisualChain(particles.transform, root.transform);
                var main = particles.main;
                // Particles are set to play on awake, so they start whenever an instance of the
                // prefab is activated.
                main.playOnAwake = true;
            }

            foreach (Light light in root.GetComponentsInChildren<Light>(true))
            {
                ActivateVisualChain(light.transform, root.transform);
                light.enabled = true;
            }
        }

        /// <summary>
        /// Activates the starting object and each ancestor up to and including stopAt, so no
        /// inactive parent hides the effect. If stopAt is not an ancestor, the loop runs up to the
        /// topmost parent.
        /// </summary>
        private static void ActivateVisualChain(Transform child, Transform stopAt)
        {
            for (Transform t = child; t != null; t = t.parent)
            {
                t.gameObject.SetActive(true);
                if (t == stopAt)
                    return;
            }
        }

        private static void BuildInteractionAndVfxPoints(GameObject root, float foundationTop)
        {
            // The box spans X −1.35 to 1.35, Y 0 to 2 and Z −1.85 to −0.05 in root space, which
            // encloses the offering bowl at Z = −0.95.
            BoxCollider interaction = root.AddComponent<BoxCollider>();
            interaction.center = new Vector3(0f, 1f, -0.95f);
            interaction.size = new Vector3(2.7f, 2f, 1.8f);
            interaction.isTrigger = false;

            GameObject interactionPoint = CreateChild(CreateChild(root.transform, "Interaction").transform, "InteractionPoint");
            interactionPoint.transform.localPosition = new Vector3(0f, 1.2f, -1.75f);

            // Runs after every visual is built, so it covers the tile, stair and clone colliders
            // as well as the box added above. All of them become solid.
            foreach (Collider collider in root.GetComponentsInChildren<Collider>(true))
            {
                collider.isTrigger = false;
                // The root is skipped. The GetComponent check adds at most one
                // AltarInteractionSurface per GameObject, even if that object has several
                // colliders.
                if (collider.gameObject != root && collider.GetComponent<AltarInteractionSurface>() == null)
                    collider.gameObject.AddComponent<AltarInteractionSurface>();
            }

            GameObject vfx = CreateChild(root.transform, "VFXPoints");
            CreatePoint(vfx.transform, "AwakeningCenter", new Vector3(0f, 1.35f, -0.95f));
            // Placed at the measured foundation height at Z = −3, above the plate's front row of
            // tiles and behind the stair.
            CreatePoint(vfx.transform, "PlayerEffectOrigin", new Vector3(0f, foundationTop, -3.0f));
            CreatePoint(vfx.transform, "FireBowl_Left_Point", new Vector3(-2.05f, 1f, -1.15f));
            CreatePoint(vfx.transform, "FireBowl_Right_Point", new Vector3(2.05f, 1f, -1.15f));
        }

        private static GameObject CreateChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        private static Transform CreatePoint(Transform parent, string name, Vector3 localPosition)
        {
            GameObject go = CreateChild(parent, name);
            go.transform.localPosition = localPosition;
            return go.transform;
        }

        private static void RemoveEmptyPrefabVisuals(GameObject root)
        {
            // Only components on the root itself are removed (GetComponents, not
            // GetComponentsInChildren), so the child assemblies built later are not affected.
            foreach (Renderer renderer in root.GetComponents<Renderer>())
                UnityEngine.Object.DestroyImmediate(renderer);
            foreach (MeshFilter filter in root.GetComponents<MeshFilter>())
                UnityEngine.Object.DestroyImmediate(filter);
            foreach (Collider collider in root.GetComponents<Collider>())
                UnityEngine.Object.DestroyImmediate(collider);
        }

        private static void EnsureRootComponents(GameObject root)
        {
            // Each component is added only when it is missing, so calling this twice does not
            // duplicate components.
            if (root.GetComponent<ZNetView>() == null)
                root.AddComponent<ZNetView>();
            if (root.GetComponent<Piece>() == null)
                root.AddComponent<Piece>();
            if (root.GetComponent<ObviniaClassAltar>() == null)
                root.AddComponent<ObviniaClassAltar>();
        }

        private static void ConfigureBuildingBehavior(GameObject root, GameObject foundationSource)
        {
            Piece piece = root.GetComponent<Piece>();
            Piece source = foundationSource.GetComponent<Piece>();
            WearNTear sourceWear = foundationSource.GetComponent<WearNTear>();
            WearNTear wear = root.GetComponent<WearNTear>() ?? root.AddComponent<WearNTear>();

            piece.m_placeEffect = source.m_placeEffect;
            piece.m_canBeRemoved = true;

            // The values of a single foundation tile are copied, including its health, even though
            // the altar uses nine tiles.
            wear.m_health = sourceWear.m_health;
            wear.m_materialType = sourceWear.m_materialType;
            wear.m_damages = sourceWear.m_damages;
            wear.m_destroyedEffect = sourceWear.m_destroyedEffect;
            wear.m_hitEffect = sourceWear.m_hitEffect;
            wear.m_switchEffect = sourceWear.m_switchEffect;
            // Roof and support wear are turned off, and the piece does not support other pieces.
            // The altar therefore keeps its health without a roof or a structural connection.
            wear.m_noRoofWear = true;
            wear.m_noSupportWear = true;
            wear.m_supports = false;
            wear.m_autoCreateFragments = false;
        }

        /// <summary>
        /// Also used at runtime with only the prefab. The two source icons are then skipped, and
        /// the lookup of stone_floor_2x2 by name remains as the last fallback.
        /// </summary>
        private static PieceConfig CreatePieceConfig(GameObject prefab, GameObject foundationSource = null, GameObject brazierSource = null)
        {
            PieceConfig config = new PieceConfig
            {
                Name = "Obvinia Class Altar",
                Description = "A class shrine built on a stone foundation with a front stone stair, ancient runestone, Eikthyr's offering bowl, and two ceremonial braziers.",
                PieceTable = PieceTables.Hammer,
                Category = HammerCategory,
                Usage = Array.Empty<string>(),
                AllowedInDungeons = false,
                CraftingStation = string.Empty
            };

            // Prefer a rendered preview of the prefab, then optional custom art,
            // then the source pieces' icons and finally stone_floor_2x2.
            Sprite icon = null;
            try
            {
                // The isometric render angle is rotated around Y by the configured yaw offset. The
                // offset is read every time the config is built, so a runtime refresh picks up its
                // current value too.
                icon = RenderManager.Instance.Render(prefab, RenderManager.IsometricRotation * Quaternion.Euler(0f, ClassConfig.AltarIconYawOffset.Value, 0f));
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning($"Could not render Altar Hammer icon: {ex.Message}");
            }
            // Each fallback is tried only while no icon has been found yet, in the order given in
            // the comment above.
            if (icon == null) icon = VisualAssetService.GetOptionalSprite("icon_altar");
            if (icon == null) icon = foundationSource?.GetComponent<Piece>()?.m_icon;
            if (icon == null) icon = brazierSource?.GetComponent<Piece>()?.m_icon;
            if (icon == null) icon = PrefabManager.Instance.GetPrefab(FoundationPrefabName)?.GetComponent<Piece>()?.m_icon;

            if (icon == null)
            {
                // No icon is assigned in this case, and registration still goes ahead.
                ElteVikPlugin.Log.LogError("Could not resolve any Hammer icon for Obvinia Class Altar. Jotunn would reject the CustomPiece as invalid.");
            }
            else
            {
                config.Icon = icon;
            }

            // Configurable Hammer cost.
            foreach (ResourceRequirement requirement in RequirementParser.Parse(ClassConfig.AltarBuildRequirements.Value))
                config.AddRequirement(requirement.PrefabName, requirement.Amount, true);

            return config;
        }

        private static void OnBuildRequirementsChanged(object sender, EventArgs e)
        {
            // Does nothing before a successful registration or if the piece's prefab no longer
            // exists.
            if (!_registered || _customPiece?.PiecePrefab == null)
                return;

            try
            {
                // A full config is rebuilt and applied, so the name, description, icon and
                // category are reapplied along with the new requirements.
                PieceConfig config = CreatePieceConfig(_customPiece.PiecePrefab);
                config.Apply(_customPiece.PiecePrefab);
                ElteVikPlugin.Log.LogInfo("Updated Altar build requirements from config: " + ClassConfig.AltarBuildRequirements.Value);
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning("Could not refresh Altar build requirements at runtime: " + ex.Message);
            }
        }
    }
}
