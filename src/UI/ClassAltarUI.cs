using ElteVik.Compatibility;
using ElteVik.Core;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ElteVik.UI
{
    /// <summary>
    /// Makes an altar button play its click sound through one listener, at most once per frame.
    /// </summary>
    internal sealed class AltarButtonSound : MonoBehaviour
    {
        private MonoBehaviour _source;
        private MethodInfo _click;
        private bool _bound;

        public void Bind(Button button)
        {
            // Binding twice would add a second Play listener.
            if (_bound)
                return;
            _bound = true;
            // Persistent listeners set in the inspector can't be removed at runtime, so those
            // aimed at a ButtonSfx are switched off.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                var target = button.onClick.GetPersistentTarget(i);
                if (target?.GetType().Name == "ButtonSfx")
                    button.onClick.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
            }
            foreach (var sound in button.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (sound.GetType().Name != "ButtonSfx")
                    continue;
                var method = sound.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                    continue;
                var listener = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), sound, method);
                // Removes a runtime listener bound to the same OnClick; the first ButtonSfx found
                // becomes the only sound source.
                button.onClick.RemoveListener(listener);
                // Disabling the component keeps it from reacting to the click itself.
                sound.enabled = false;
                if (_source == null)
                {
                    _source = sound;
                    _click = method;
                }
            }
            if (_source != null)
                button.onClick.AddListener(Play);
        }

        private int _lastFrame = -1;
        private void Play()
        {
            // Guards against a second call in the same frame, so the sound plays once per click.
            if (_lastFrame == Time.frameCount || _source == null)
                return;
            _lastFrame = Time.frameCount;
            try { _click?.Invoke(_source, null); }
            catch (Exception ex) { ElteVikPlugin.Log.LogWarning("Altar click sound failed: " + ex.Message); }
        }
    }
    /// <summary>
    /// Scales the altar panel by the game's GUI scale, starting from the scale it had when first
    /// enabled.
    /// </summary>
    public sealed class AltarGuiScale : MonoBehaviour
    {
        private Vector3 _designScale;
        private bool _initialized;
        private float _nextCheck;
        private static MethodInfo _getFloat;
        private static bool _resolved;

        private static float ReadGuiScale()
        {
            // The lookup runs once; if PlatformPrefs.GetFloat isn't found, later calls fall back
            // to PlayerPrefs without searching again.
            if (!_resolved)
            {
                _resolved = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type;
                    try { type = assembly.GetTypes().FirstOrDefault(t => t.Name == "PlatformPrefs"); }
                    catch (ReflectionTypeLoadException ex) { type = ex.Types.FirstOrDefault(t => t?.Name == "PlatformPrefs"); }
                    if (type == null)
                        continue;
                    _getFloat = type.GetMethod("GetFloat",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                        null, new[] { typeof(string), typeof(float) }, null);
                    if (_getFloat != null)
                        break;
                }
                if (_getFloat == null)
                    ElteVikPlugin.Log.LogWarning("PlatformPrefs.GetFloat was not found; using legacy GUI Scale preference.");
            }
            return _getFloat != null
                ? Convert.ToSingle(_getFloat.Invoke(null, new object[] { "GuiScale", 1f }))
                : PlayerPrefs.GetFloat("GuiScale", 1f);
        }

        private void OnEnable() { Apply(); }
        public void Apply()
        {
            if (!_initialized)
            {
                // The first scale seen is kept as the base, so repeated calls never multiply an
                // already scaled value.
                _designScale = transform.localScale;
                _initialized = true;
            }
            float guiScale = ReadGuiScale();
            // A zero, negative or non-finite preference would hide or corrupt the panel, so it is
            // treated as 1.
            if (float.IsNaN(guiScale) || float.IsInfinity(guiScale) || guiScale <= 0f)
                guiScale = 1f;
            Vector3 target = _designScale * guiScale;
            if (BetterUiCompatibility.IsLoaded && transform.parent != null)
            {
                // With the soft-dependent UI mod loaded, the scale comes from the parent's space
                // and the panel is re-centered on screen.
                target = Vector3.Scale(_designScale,
                    BetterUiCompatibility.ScaleInParent(transform.parent, guiScale * BetterUiCompatibility.ScreenScale));
                BetterUiCompatibility.CenterOnScreen((RectTransform)transform);
            }
            if (transform.localScale != target)
                transform.localScale = target;
            // Rechecked every quarter second in unscaled time, so it keeps updating while the game
            // is paused.
            _nextCheck = Time.unscaledTime + 0.25f;
        }

        private void Update()
        {
            if (Time.unscaledTime >= _nextCheck)
                Apply();
        }
    }
}
