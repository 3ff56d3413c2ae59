/*
 * Sets up the run options panel. Init looks up each control under Background/UN-Panel/Panel and
 * wires it so each change writes straight into a RunManager static field. Apart from
 * unlockedMaxRadiance, no run setting is read back, so a control's starting value reaches
 * RunManager only when it changes. Each control's parent gets a Descriptor with tooltip text. The
 * shared tooltip and the mod warning start hidden.
 */
using TMPro;
using UltraNightmare;
using UltraNightmare.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UltraNightmare.UIComponents
{
    public static class UltraNightmareMainPanel
    {
        public static GameObject closeButton;
        public static GameObject startRunButton;
        public static GameObject flaggedModsButton;
        public static GameObject hallOfFameButton;
        public static GameObject saveType;
        public static GameObject requirePRank;

        public static TMP_Dropdown Difficulty;
        public static TMP_Dropdown SaveType;
        public static Toggle RequirePRank;
        public static Slider RadianceLevel;
        public static TextMeshProUGUI Descriptor;
        public static TextMeshProUGUI NonWhitelistedModsWarning;

        public static void Init(ref GameObject mainPanel)
        {

            GameObject panel = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(mainPanel, "Background"), "UN-Panel"), "Panel");

            startRunButton = CommonFunctions.GetGameObjectChild(panel, "BeginRun");
            // Starting wipes the run slot through PrepareSaveData, which discards any stored run.
            startRunButton.GetComponent<Button>().onClick.AddListener(() => { RunManager.StartRun(); });

            flaggedModsButton = CommonFunctions.GetGameObjectChild(panel, "FlaggedModsButton");
            flaggedModsButton.GetComponent<Button>().onClick.AddListener(() => { MainMenu.NonWhitelistedModsPanel.SetActive(true); });

            hallOfFameButton = CommonFunctions.GetGameObjectChild(panel, "HallOfFameButton");
            // Opens the leaderboard page in the system browser, built from the same base address
            // as the API calls.
            hallOfFameButton.GetComponent<Button>().onClick.AddListener(() => { Application.OpenURL(RunManager.baseDomain + RunManager.ultranightmareBackend + RunManager.hallOfFame); });

            Difficulty = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(panel, "Difficulty"), "Value").GetComponent<TMP_Dropdown>();
            Difficulty.transform.parent.gameObject.AddComponent<Descriptor>();
            Difficulty.transform.parent.gameObject.GetComponent<Descriptor>().descriptorText = "Game difficulty.";
            // The option index is cast directly, so dropdown order must match the difficulty
            // numbers stored in prefs and sent to the server.
            Difficulty.onValueChanged.AddListener((x) => { RunManager.difficulty = (short)Difficulty.value; });

            SaveType = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(panel, "SaveType"), "Value").GetComponent<TMP_Dropdown>();
            SaveType.transform.parent.gameObject.AddComponent<Descriptor>();
            SaveType.transform.parent.gameObject.GetComponent<Descriptor>().descriptorText = "Type of save.";
            // The same applies to save type: option index n becomes SaveTypeEnum value n.
            SaveType.onValueChanged.AddListener((x) => { RunManager.saveType = (SaveTypeEnum)SaveType.value; });

            RequirePRank = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(panel, "RequirePRank"), "Value").GetComponent<Toggle>();
            RequirePRank.transform.parent.gameObject.AddComponent<Descriptor>();
            RequirePRank.transform.parent.gameObject.GetComponent<Descriptor>().descriptorText = "Levels must be P-Ranked to progress.\nCompleting a level, but failing to obtain P-Rank will restart the current level.";
            RequirePRank.onValueChanged.AddListener((x) => { RunManager.requirePRank = RequirePRank.isOn; });

            RadianceLevel = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(panel, "Radiance"), "Value").GetComponent<Slider>();
            // With no unlocked radiance the whole row is hidden; CheckMaxRadiance must finish
            // before Init for this to reflect the server.
            if (RunManager.unlockedMaxRadiance <= 0)
            {
                RadianceLevel.transform.parent.gameObject.SetActive(false);
            }
            // Clamped so the slider keeps at least one step: 0 gives 1, 5 stays 5 and anything
            // above 10 gives 10.
            RadianceLevel.maxValue = Mathf.Clamp(RunManager.unlockedMaxRadiance, 1, 10);
            // Each change rewrites the label and stores the value cast to int; the label is looked
            // up again on every change.
            RadianceLevel.onValueChanged.AddListener((x) => { CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(panel, "Radiance"), "Value"), "Text").GetComponent<TextMeshProUGUI>().text = RadianceLevel.value.ToString(); RunManager.enemyRadianceLevel = (int)RadianceLevel.value; });

            Descriptor = CommonFunctions.GetGameObjectChild(panel, "Tooltip").GetComponent<TextMeshProUGUI>();
            Descriptor.gameObject.SetActive(false);

            // Hidden here; CheckModWhitelist shows it together with flaggedModsButton when a mod
            // is flagged.
            NonWhitelistedModsWarning = CommonFunctions.GetGameObjectChild(panel, "FlaggedMods").GetComponent<TextMeshProUGUI>();
            NonWhitelistedModsWarning.gameObject.SetActive(false);
        }
    }
}
