/*
 * Detects once, in the static constructor, whether the plugin with PluginGuid is loaded, so
 * IsLoaded is fixed for every later call. ApplyCanvas and FitToScreen act only when it is: they
 * lift a UI root above other canvases or size it to the screen at a resolution-relative scale.
 * FitToScreen chains ScreenScale, ScaleInParent and CenterOnScreen.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.UI;

namespace ElteVik.Compatibility
{
    internal static class BetterUiCompatibility
    {
        internal const string PluginGuid = "com.mikesmithdev.valheim.betterui";
        internal static readonly bool IsLoaded;
        static BetterUiCompatibility()
        {
            // PluginInfos is read by reflection. If the property is absent or is not an
            // IDictionary, infos is null and IsLoaded stays false.
            var infos = typeof(Chainloader).GetProperty("PluginInfos", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as IDictionary;
            IsLoaded = infos != null && infos.Contains(PluginGuid);
        }
        /// <summary>
        /// Measures the screen against a 1920x1080 reference and uses the tighter axis: 3840x1080
        /// gives min(2, 1) = 1. The .01 floor keeps FitToScreen from dividing by zero.
        /// </summary>
        internal static float ScreenScale => Mathf.Max(.01F, Mathf.Min(Screen.width / 1920F, Screen.height / 1080F));
        internal static void ApplyCanvas(GameObject root, bool interactive) { if (!IsLoaded) return; var canvas = root.GetComponent<Canvas>() ?? root.AddComponent<Canvas>(); canvas.overrideSorting = true; canvas.sortingOrder = 99; if (interactive && root.GetComponent<GraphicRaycaster>() == null) root.AddComponent<GraphicRaycaster>(); }
        internal static Vector3 ScaleInParent(Transform parent, float scale) { var p = parent.lossyScale; return new Vector3(scale / Mathf.Max(.0001F, Mathf.Abs(p.x)), scale / Mathf.Max(.0001F, Mathf.Abs(p.y)), 1); }

        internal static void CenterOnScreen(RectTransform rect)
        {
            if (!(rect.parent is RectTransform parent)) return;
            var canvas = parent.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for the conversion; other render modes use the
            // canvas camera.
            var camera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            var center = new Vector2(Screen.width * .5F, Screen.height * .5F);
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, center, camera, out var local)) rect.localPosition = new Vector3(local.x, local.y, rect.localPosition.z);
        }

        internal static void FitToScreen(RectTransform rect)
        {
            if (!IsLoaded || rect.parent == null) return;
            var scale = ScreenScale;
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.one * .5F;
            // The parent is scaled down; use physical-pixel units there.
            rect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rect.localScale = ScaleInParent(rect.parent, scale);
            CenterOnScreen(rect);
        }
    }
}
