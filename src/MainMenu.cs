/*
 * Sets up the mod's main-menu entry each time the menu scene loads. It instantiates the three
 * panels from the asset bundle and refreshes save and radiance state from RunManager. It then
 * clones the game's Continue button into an ULTRA-NIGHTMARE button that opens either the
 * in-progress panel or the new-run panel. Finally it passes the other loaded plugins' names to the
 * whitelist check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UltraNightmare.UIComponents;
using BepInEx;
using BepInEx.Bootstrap;


namespace UltraNightmare
{
    public static class MainMenu
    {
        public static GameObject MainPanel;
        public static GameObject InProgressPanel;
        public static GameObject NonWhitelistedModsPanel;

        public static async void PrepareMainMenu()
        {
            // Panels are cached in static fields and built only when null. Unity's overloaded null
            // check also treats a destroyed panel as null, so a panel lost with its canvas is
            // rebuilt on the next menu load.
            if(InProgressPanel == null)
            {
                InProgressPanel = GameObject.Instantiate(AssetLoader.UNInProgressPanel, CommonFunctions.GetInactiveRootObject("Canvas").transform);
                UltraNightmareInProgressPanel.Init(ref InProgressPanel);
            }
            RunManager.CheckSaveData();
            await RunManager.CheckMaxRadiance();
            if (MainPanel == null)
            {
                MainPanel = GameObject.Instantiate(AssetLoader.UNMainPanel, CommonFunctions.GetInactiveRootObject("Canvas").transform);
                UltraNightmareMainPanel.Init(ref MainPanel);
            }
            if(NonWhitelistedModsPanel == null)
            {
                NonWhitelistedModsPanel = GameObject.Instantiate(AssetLoader.UNNonWhitelistedModsPanel, CommonFunctions.GetInactiveRootObject("Canvas").transform);
                UltraNightmareNonWhitelistedModsPanel.Init(ref NonWhitelistedModsPanel);
            }
            GameObject continueButton = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetInactiveRootObject("Canvas"), "Main Menu (1)"), "LeftSide"), "Continue");
            GameObject ultraNightmareButton = GameObject.Instantiate(continueButton, continueButton.transform.parent);
            // The clone sits 80 units above Continue. Its listeners are replaced, so the choice of
            // panel is made at click time from hasRunInProgress.
            ultraNightmareButton.transform.localPosition += new Vector3(0, 80f, 0);
            ultraNightmareButton.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
            ultraNightmareButton.GetComponent<Button>().onClick.AddListener(delegate {
                if (RunManager.hasRunInProgress)
                {
                    InProgressPanel.SetActive(true);
                }
                else
                {
                    MainPanel.SetActive(true);
                }
            });
            CommonFunctions.GetGameObjectChild(ultraNightmareButton, "Text").GetComponent<TextMeshProUGUI>().text = "ULTRA-NIGHTMARE";
            ultraNightmareButton.SetActive(true);
            Logging.Message("Validating current modlist...");
            Dictionary<string, string> pluginNames = new Dictionary<string, string>();
            foreach(KeyValuePair<string, PluginInfo> kvp in Chainloader.PluginInfos)
            {
                if (kvp.Key != Main.pluginId)
                {
                    // The name is the first space-separated word of PluginInfo.ToString(), keyed
                    // by plugin GUID; this mod's own id is excluded.
                    string pluginName = kvp.Value.ToString().Split(' ')[0];
                    pluginNames.Add(kvp.Key, pluginName);
                }
            }
            await RunManager.CheckModWhitelist(pluginNames);
        }
    }
}
