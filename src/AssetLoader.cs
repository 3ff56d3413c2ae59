/*
 * Loads the mod's font, its three menu panel prefabs and the death marker prefab from one asset
 * bundle into static fields that other code instantiates from. LoadAssets must run before any
 * field is read, and Main.Awake calls it first.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UltraNightmare
{
    public static class AssetLoader
    {
        public static TMP_FontAsset GameFont;
        public static AssetBundle Assets;
        public static GameObject UNMainPanel;
        public static GameObject UNInProgressPanel;
        public static GameObject UNNonWhitelistedModsPanel;
        public static GameObject DeathMarker;
        public static void LoadAssets()
        {
            // The bundle is read from the directory holding the plugin assembly, which ModFolder
            // resolves on each call.
            Assets = AssetBundle.LoadFromFile(Path.Combine(Main.ModFolder, "un.resource"));
            GameFont = Assets.LoadAsset<TMP_FontAsset>("VCR_OSD_MONO_EXTENDED_TMP");
            UNMainPanel = Assets.LoadAsset<GameObject>("UN-MainPanel");
            UNInProgressPanel = Assets.LoadAsset<GameObject>("UN-InProgressPanel");
            DeathMarker = Assets.LoadAsset<GameObject>("DeathMarker");
            UNNonWhitelistedModsPanel = Assets.LoadAsset<GameObject>("UN-UnallowedModsPanel");
        }
    }
}
