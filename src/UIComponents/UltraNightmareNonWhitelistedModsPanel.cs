/*
 * Wires the flagged-mods panel. Init finds the mod list text, which CheckModWhitelist fills with
 * one name per line, and makes Ok hide the panel again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UltraNightmare.UIComponents
{
    public class UltraNightmareNonWhitelistedModsPanel
    {

        public static GameObject CloseButton;
        public static TextMeshProUGUI NonWhitelistedMods;

        public static void Init(ref GameObject NonWhitelistedPanel)
        {
            GameObject panel = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(NonWhitelistedPanel, "Panel"), "Panel");

            NonWhitelistedMods = CommonFunctions.GetGameObjectChild(panel, "ModList").GetComponent<TextMeshProUGUI>();

            CloseButton = CommonFunctions.GetGameObjectChild(panel, "Ok");

            // Closing only hides the panel; the run stays flagged.
            CloseButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                MainMenu.NonWhitelistedModsPanel.SetActive(false);
            });
        }
    }
}
