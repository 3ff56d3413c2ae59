/*
 * Holds the widgets of the panel shown when a stored run exists. Init finds them under
 * Background/UN-Panel/Panel, writes a short placeholder description and wires the two buttons.
 * CheckSaveData later calls SetInProgressDescription and may show the mod warning, so Init must
 * run first.
 */
using TMPro;
using UltraNightmare;
using UltraNightmare.UI_Elements;
using UnityEngine;
using UnityEngine.UI;

namespace UltraNightmare.UIComponents
{
    public class UltraNightmareInProgressPanel
    {
        public static GameObject continueRunButton;
        public static GameObject startNewRunButton;
        public static TMP_Text runDescription;
        public static TMP_Text modNonWhitelistWarning;

        /// <summary>
        /// Replaces the text with mission, coloured difficulty and save type, one per line. It then
        /// adds a radiance line only for tiers above 0 and a P-rank line only when required, so
        /// tier 3 with P-ranks gives five lines.
        /// </summary>
        public static void SetInProgressDescription(int levelId, int difficulty, SaveTypeEnum saveType,
            int radianceTier, bool requirePRanks)
        {
            runDescription.text = GetMissionName.GetMission(levelId) + "\n"
                                                                     + CommonFunctions.getColoredDifficultyName(difficulty) + "\n"
                                                                     + RunManager.getSaveTypeString(saveType) + "\n";
            if (radianceTier > 0)
            {
                runDescription.text += "RADIANCE TIER " + radianceTier + "\n";
            }

            if (requirePRanks)
            {
                runDescription.text += "<color=yellow>P</color>-RANKS REQUIRED" + "\n";
            }
        }
        public static void Init(ref GameObject inProgressPanel)
        {
            GameObject panel = CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(CommonFunctions.GetGameObjectChild(inProgressPanel, "Background"), "UN-Panel"), "Panel");

            runDescription = CommonFunctions.GetGameObjectChild(panel, "RunInfo").GetComponent<TextMeshProUGUI>();
            // Placeholder built from RunManager.level and difficulty at Init time;
            // SetInProgressDescription overwrites it.
            runDescription.text = (
                GetMissionName.GetMission(RunManager.level) + "\n"
                + ((GameDifficulty)RunManager.difficulty).GetDifficultyName().ToUpper() + "\n"
            );
            modNonWhitelistWarning = CommonFunctions.GetGameObjectChild(panel, "ModNonWhitelistWarning").GetComponent<TextMeshProUGUI>();

            continueRunButton = CommonFunctions.GetGameObjectChild(panel, "ContinueRun");
            startNewRunButton = CommonFunctions.GetGameObjectChild(panel, "NewRun");
            // Continuing depends on the state CheckSaveData filled. Starting a new run only swaps
            // panels and leaves the stored run in place until StartRun wipes the run slot.
            continueRunButton.GetComponent<Button>().onClick.AddListener(
                () => { RunManager.ContinueRun(); });

            startNewRunButton.GetComponent<Button>().onClick.AddListener(
                () => { MainMenu.InProgressPanel.SetActive(false); MainMenu.MainPanel.SetActive(true); });
        }
    }
}
