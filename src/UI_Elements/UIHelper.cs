/*
 * Builds a standalone TextMeshPro text object with the game font; it appears only after the caller
 * parents it under a canvas.
 */
using TMPro;
using UltraNightmare;
using UnityEngine;
using UnityEngine.UI;

namespace UltraNightmare.UI_Elements
{
    public static class UIHelper
    {
        public static GameObject CreateText(string textString = "Text", int fontSize = 32, string idName = "Text") {
            GameObject textExample = new GameObject();
            textExample.name = idName;

            // RectTransform is added first so the object is laid out as UI, starting at 200 by 50.
            textExample.AddComponent<RectTransform>();
            textExample.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 50f);
            textExample.AddComponent<CanvasRenderer>();

            textExample.AddComponent<TextMeshProUGUI>();
            textExample.GetComponent<TextMeshProUGUI>().text = textString;
            textExample.GetComponent<TextMeshProUGUI>().font = AssetLoader.GameFont;
            textExample.GetComponent<TextMeshProUGUI>().fontSize = fontSize;
            textExample.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Center;
            textExample.GetComponent<TextMeshProUGUI>().color = Color.white;
            // Wrapping is off, so long strings stay on a single line.
            textExample.GetComponent<TextMeshProUGUI>().enableWordWrapping = false;
            return textExample;
        }
    }
}
