# The plugin's asset bundle, in the engine stand-in's plain text format: the objects the panels and
# Main look up. The font is a blank placeholder.
= VCR_OSD_MONO_EXTENDED_TMP : TMP_FontAsset
= UN-MainPanel
!UN-MainPanel
UN-MainPanel/Background
UN-MainPanel/Background/UN-Panel
UN-MainPanel/Background/UN-Panel/Panel
UN-MainPanel/Background/UN-Panel/Panel/Title : TextMeshProUGUI ; text=ULTRA-NIGHTMARE
UN-MainPanel/Background/UN-Panel/Panel/Difficulty : TextMeshProUGUI ; text=DIFFICULTY
UN-MainPanel/Background/UN-Panel/Panel/Difficulty/Value : TMP_Dropdown ; options=EASIEST,EASY,NORMAL,HARD,HARDER,HARDEST ; value=2
UN-MainPanel/Background/UN-Panel/Panel/SaveType : TextMeshProUGUI ; text=SAVE TYPE
UN-MainPanel/Background/UN-Panel/Panel/SaveType/Value : TMP_Dropdown ; options=NO SAVING,PER ACT,PER LAYER ; value=2
UN-MainPanel/Background/UN-Panel/Panel/RequirePRank : TextMeshProUGUI ; text=REQUIRE P-RANK
UN-MainPanel/Background/UN-Panel/Panel/RequirePRank/Value : Toggle
UN-MainPanel/Background/UN-Panel/Panel/Radiance : TextMeshProUGUI ; text=RADIANCE TIER
UN-MainPanel/Background/UN-Panel/Panel/Radiance/Value : Slider ; maxValue=10
UN-MainPanel/Background/UN-Panel/Panel/Radiance/Value/Text : TextMeshProUGUI ; text=0
UN-MainPanel/Background/UN-Panel/Panel/Tooltip : TextMeshProUGUI
UN-MainPanel/Background/UN-Panel/Panel/FlaggedMods : TextMeshProUGUI ; text=NON-WHITELISTED MODS DETECTED: RUNS WILL BE HIDDEN BY DEFAULT
UN-MainPanel/Background/UN-Panel/Panel/BeginRun : Button
UN-MainPanel/Background/UN-Panel/Panel/BeginRun/Text : TextMeshProUGUI ; text=BEGIN RUN
!UN-MainPanel/Background/UN-Panel/Panel/FlaggedModsButton : Button
UN-MainPanel/Background/UN-Panel/Panel/FlaggedModsButton/Text : TextMeshProUGUI ; text=FLAGGED MODS
UN-MainPanel/Background/UN-Panel/Panel/HallOfFameButton : Button
UN-MainPanel/Background/UN-Panel/Panel/HallOfFameButton/Text : TextMeshProUGUI ; text=HALL OF FAME
= UN-InProgressPanel
!UN-InProgressPanel
UN-InProgressPanel/Background
UN-InProgressPanel/Background/UN-Panel
UN-InProgressPanel/Background/UN-Panel/Panel
UN-InProgressPanel/Background/UN-Panel/Panel/Title : TextMeshProUGUI ; text=RUN IN PROGRESS
UN-InProgressPanel/Background/UN-Panel/Panel/RunInfo : TextMeshProUGUI
!UN-InProgressPanel/Background/UN-Panel/Panel/ModNonWhitelistWarning : TextMeshProUGUI ; text=THIS RUN USED NON-WHITELISTED MODS
UN-InProgressPanel/Background/UN-Panel/Panel/ContinueRun : Button
UN-InProgressPanel/Background/UN-Panel/Panel/ContinueRun/Text : TextMeshProUGUI ; text=CONTINUE RUN
UN-InProgressPanel/Background/UN-Panel/Panel/NewRun : Button
UN-InProgressPanel/Background/UN-Panel/Panel/NewRun/Text : TextMeshProUGUI ; text=START NEW RUN
= UN-UnallowedModsPanel
!UN-UnallowedModsPanel
UN-UnallowedModsPanel/Panel
UN-UnallowedModsPanel/Panel/Panel
UN-UnallowedModsPanel/Panel/Panel/Title : TextMeshProUGUI ; text=FLAGGED MODS
UN-UnallowedModsPanel/Panel/Panel/ModList : TextMeshProUGUI
UN-UnallowedModsPanel/Panel/Panel/Ok : Button
UN-UnallowedModsPanel/Panel/Panel/Ok/Text : TextMeshProUGUI ; text=OK
= DeathMarker
DeathMarker
DeathMarker/Data : TextMeshPro
