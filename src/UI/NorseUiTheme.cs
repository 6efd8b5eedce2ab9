using UnityEngine;
using UnityEngine.UI;

namespace ElteVik.UI
{
    /// <summary>
    /// Dark wood and bronze look of the altar window. The frame sprite is generated once and shared;
    /// every themed button gets its click sound bound once.
    /// </summary>
    internal static class NorseUiTheme
    {
        private static readonly Color Fill = new Color(0.09f, 0.07f, 0.05f, 0.94f);
        private static readonly Color Border = new Color(0.55f, 0.38f, 0.18f, 1f);
        private static readonly Color ButtonTint = new Color(0.75f, 0.62f, 0.45f, 1f);
        private static Sprite _frame;

        public static void ApplyBackground(Image image)
        {
            if (image == null) return;
            image.sprite = Frame();
            image.color = Color.white;
        }

        public static void ApplyButton(Button button)
        {
            if (button == null) return;
            Image face = button.GetComponent<Image>();
            if (face != null)
            {
                face.sprite = Frame();
                face.color = ButtonTint;
            }
            AltarButtonSound sound = button.GetComponent<AltarButtonSound>() ?? button.gameObject.AddComponent<AltarButtonSound>();
            sound.Bind(button);
        }

        /// <summary>
        /// Destroys the generated frame; the next themed image builds it again.
        /// </summary>
        public static void Shutdown()
        {
            if (_frame != null)
            {
                Object.Destroy(_frame.texture);
                Object.Destroy(_frame);
            }
            _frame = null;
        }

        /// <summary>
        /// A 16x16 panel with a two-pixel bronze border.
        /// </summary>
        private static Sprite Frame()
        {
            if (_frame != null) return _frame;
            var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            var pixels = new Color[16 * 16];
            for (int i = 0; i < pixels.Length; i++)
            {
                int x = i % 16, y = i / 16;
                pixels[i] = x < 2 || y < 2 || x > 13 || y > 13 ? Border : Fill;
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return _frame = Sprite.Create(texture, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f));
        }
    }
}
