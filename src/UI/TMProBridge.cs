using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElteVik.UI
{
    /// <summary>
    /// Sets text and colour on a label that may be UnityEngine.UI.Text or TextMeshPro, which this
    /// plug-in does not reference. The first label on the object or below it is used; a null
    /// object is ignored.
    /// </summary>
    internal static class TMProBridge
    {
        public static void SetText(GameObject target, string text)
        {
            Component label = Label(target);
            if (label is Text uiText) uiText.text = text;
            else label?.GetType().GetProperty("text")?.SetValue(label, text);
        }

        public static void SetColor(GameObject target, Color color)
        {
            Component label = Label(target);
            if (label is Text uiText) uiText.color = color;
            else label?.GetType().GetProperty("color")?.SetValue(label, color);
        }

        private static Component Label(GameObject target)
        {
            if (target == null) return null;
            foreach (Component component in target.GetComponentsInChildren<Component>(true))
                if (component is Text || IsTextMeshPro(component.GetType())) return component;
            return null;
        }

        private static bool IsTextMeshPro(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.Name == "TMP_Text") return true;
            return false;
        }
    }
}
