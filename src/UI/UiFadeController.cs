using UnityEngine;

namespace ElteVik.UI
{
    /// <summary>
    /// Fades a panel in or out through a CanvasGroup in unscaled time, so it also runs while the
    /// game is paused. Hide deactivates the panel once the fade ends.
    /// </summary>
    internal sealed class UiFadeController : MonoBehaviour
    {
        private CanvasGroup _group;
        private float _from, _to, _elapsed, _duration;
        private bool _fading, _hideWhenDone;

        private CanvasGroup Group => _group != null ? _group : _group = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();

        public void Show(float seconds)
        {
            float from = gameObject.activeSelf && !_hideWhenDone ? Group.alpha : 0f;
            gameObject.SetActive(true);
            Fade(from, 1f, seconds, false);
        }

        public void Hide(float seconds) => Fade(Group.alpha, 0f, seconds, true);

        private void Fade(float from, float to, float seconds, bool hide)
        {
            _from = from;
            _to = to;
            _duration = Mathf.Max(0f, seconds);
            _elapsed = 0f;
            _hideWhenDone = hide;
            _fading = true;
            Group.alpha = from;
            // A fading-out panel takes no more clicks.
            Group.interactable = Group.blocksRaycasts = !hide;
            if (_duration <= 0f) Finish();
        }

        private void Update()
        {
            if (!_fading) return;
            _elapsed += Time.unscaledDeltaTime;
            Group.alpha = _from + (_to - _from) * Mathf.Clamp01(_elapsed / _duration);
            if (_elapsed >= _duration) Finish();
        }

        private void Finish()
        {
            _fading = false;
            Group.alpha = _to;
            if (_hideWhenDone) gameObject.SetActive(false);
        }
    }
}
