/*
 * Drives the class altar modal: choosing a starting class, reviewing and performing awakenings,
 * resetting a class, and viewing class effects. The panel is built lazily once the Jotunn custom
 * GUI exists. EnsurePanel first tries a prefab whose controls are bound by name and falls back to
 * a generated panel. Open sets the player, scales the panel, fades it in, redraws it and blocks
 * game input; Close fades it out and unblocks input. On the generated panel every redraw destroys
 * the tracked widgets and rebuilds them from a handful of static view flags. Update closes the
 * panel on Escape and polls the inventory. AltarButtonSound replaces button click sounds, and
 * AltarGuiScale keeps the panel scaled.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;
using ElteVik.Assets;
using ElteVik.Config;
using ElteVik.Core;
using ElteVik.Items;
using ElteVik.Compatibility;
using ElteVik.Models;
using ElteVik.Requirements;
using System.Linq;
using System.Reflection;

namespace ElteVik.UI
{
    /// <summary>
    /// All state is static, so only one altar panel and one viewing player exist at a time; every
    /// view change goes through Refresh.
    /// </summary>
    public static class ClassAltarUI
    {
        /// <summary>
        /// Root of the altar panel, parented under GUIManager.CustomGUIFront; null until
        /// EnsurePanel succeeds, and reset when the custom GUI is recreated.
        /// </summary>
        private static GameObject _panel;
        /// <summary>
        /// Set only between Open and Close; IsOpen needs it, so clearing it stops Update and every
        /// refresh even while the fade-out is still running.
        /// </summary>
        private static Player _player;
        /// <summary>
        /// True only while the bound prefab panel is in use; BuildFallbackPanel sets it back to
        /// false.
        /// </summary>
        private static bool _polished;
        /// <summary>
        /// First click on Change Class sets this and shows the reset screen; the second click, with
        /// it set, performs the reset.
        /// </summary>
        private static bool _respecConfirmationPending;
        /// <summary>
        /// Frame on which Update closed the panel because of Escape; -1 can never equal
        /// Time.frameCount, so nothing is suppressed before the first close.
        /// </summary>
        private static int _escapeConsumedFrame = -1;
        /// <summary>
        /// Base class waiting for confirmation on the choose screen; null means the player is still
        /// browsing pages.
        /// </summary>
        private static BaseClass? _pendingBaseClass;
        /// <summary>
        /// Every widget the generated panel creates per redraw; RefreshFallback destroys them all
        /// before drawing again, so views never stack.
        /// </summary>
        private static readonly List<GameObject> DynamicObjects = new List<GameObject>();
        /// <summary>
        /// Browse order for the starting-class pages; _baseClassPageIndex indexes this array and
        /// wraps at both ends.
        /// </summary>
        private static readonly BaseClass[] BaseClassPages =
        {
            BaseClass.Warrior, BaseClass.Mage, BaseClass.Hunter, BaseClass.Rogue, BaseClass.Paladin
        };
        private static int _baseClassPageIndex;

        private static GameObject _currentClassText, _currentLevelText, _targetClassText, _requirementsText, _statusText;
        private static Image _classIcon;
        private static Button _awakenButton, _changeClassButton;
        private static GameObject _baseClassNameText, _baseClassDescriptionText, _baseClassPathsText, _classPageText;
        private static Image _baseClassPreviewImage;
        private static Button _previousClassButton, _nextClassButton, _chooseClassButton;
        /// <summary>
        /// Three fixed branch slots on the prefab panel; a base class with more than three paths
        /// shows only its first three.
        /// </summary>
        private static readonly Button[] BranchButtons = new Button[3];
        private static readonly GameObject[] BranchLabels = new GameObject[3];
        private static bool _showAwakening;
        /// <summary>
        /// When set, the generated panel shows the effects view for this class instead of any other
        /// view, until Back clears it.
        /// </summary>
        private static ClassId? _effectsClass;
        private static int _awakeningPage;
        /// <summary>
        /// Key made of player, base class, next stage and selected path; when it changes, the
        /// awakening browser returns to path page 0.
        /// </summary>
        private static string _awakeningContext = string.Empty;
        /// <summary>
        /// Unscaled time of the next inventory poll, and the last snapshot string used to detect
        /// changes to levels, trial progress or materials.
        /// </summary>
        private static float _nextMaterialCheck;
        private static string _materialSnapshot = string.Empty;

        /// <summary>
        /// The panel can still be active during its fade-out, but Close clears _player first, so
        /// IsOpen is already false then.
        /// </summary>
        public static bool IsOpen => _panel != null && _panel.activeSelf && _player != null;
        /// <summary>
        /// True for the whole frame on which Escape closed the altar, or earlier on that frame if
        /// Escape is pressed while it is open, so other menu code can ignore the same key press.
        /// </summary>
        public static bool ShouldSuppressVanillaMenuThisFrame =>
            _escapeConsumedFrame == Time.frameCount ||
            (IsOpen && Input.GetKeyDown(KeyCode.Escape));

        /// <summary>
        /// Only subscribes; the panel itself is built when GUIManager raises OnCustomGUIAvailable
        /// or when Open calls EnsurePanel.
        /// </summary>
        public static void Initialize()
        {
            GUIManager.OnCustomGUIAvailable += OnCustomGUIAvailable;
            ClassEvents.ClassChanged += OnClassDataChanged;
            ClassEvents.AwakeningAvailable += OnAwakeningAvailable;
            ClassEvents.AwakeningCompleted += OnAwakeningCompleted;
        }

        /// <summary>
        /// Unsubscribes first, so no event redraws a panel that is being destroyed, and closes
        /// without a fade so input blocking is released before the panel goes.
        /// </summary>
        public static void Shutdown()
        {
            GUIManager.OnCustomGUIAvailable -= OnCustomGUIAvailable;
            ClassEvents.ClassChanged -= OnClassDataChanged;
            ClassEvents.AwakeningAvailable -= OnAwakeningAvailable;
            ClassEvents.AwakeningCompleted -= OnAwakeningCompleted;
            CloseImmediate();
            if (_panel != null) UnityEngine.Object.Destroy(_panel);
            _panel = null;
            NorseUiTheme.Shutdown();
        }
        /// <summary>
        /// Runs only while open; the inventory poll comes before the Escape check, so a redraw and
        /// a close can both happen on one frame.
        /// </summary>
        public static void Update()
        {
            if (!IsOpen) return;
            CheckMaterialChanges();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // EscapeMenu still receives this same key press and
                // will close immediately afterwards if we do not consume it.
                _escapeConsumedFrame = Time.frameCount;
                Close();
            }
        }

        /// <summary>
        /// Clears any pending base class choice, so every opening starts on browse rather than on a
        /// stale confirmation.
        /// </summary>
        public static void Open(Player player)
        {
            _pendingBaseClass = null;
            _player = player;
            EnsurePanel();
            // If the custom GUI is not ready yet, no panel exists and Open returns; _player stays
            // set, but IsOpen remains false because _panel is null.
            if (_panel == null) return;
            // Scale every time the modal opens so aspect-ratio and BetterUI
            // layout changes cannot leave the panel partially off-screen.
            AltarGuiScale scaler = _panel.GetComponent<AltarGuiScale>();
            if (scaler == null) scaler = _panel.AddComponent<AltarGuiScale>();
            BetterUiCompatibility.ApplyCanvas(_panel, true);
            scaler.Apply();
            _respecConfirmationPending = false;
            _showAwakening = false;
            _effectsClass = null;
            // The page index is reset only for players without a base class; other players keep
            // whatever page they last left.
            if (ClassManager.Current?.BaseClass == BaseClass.None)
                _baseClassPageIndex = 0;
            // The fade starts before Refresh; if Refresh replaces the panel it starts a fade on
            // the new panel as well.
            GetOrAddFade(_panel).Show(0.18f);
            Refresh();
            GUIManager.BlockInput(true);
        }
        /// <summary>
        /// Keeps the panel active so it can fade out, but clears _player at once, so events and
        /// polling stop right away; input is unblocked immediately rather than after the fade.
        /// </summary>
        public static void Close()
        {
            if (_panel != null) BetterUiCompatibility.ApplyCanvas(_panel, true);
            _pendingBaseClass = null;
            if (_panel != null && _panel.activeSelf)
                GetOrAddFade(_panel).Hide(0.14f);
            _player = null;
            _respecConfirmationPending = false;
            GUIManager.BlockInput(false);
        }
        /// <summary>
        /// Used after a completed awakening; it skips the fade and hides the panel at once.
        /// </summary>
        internal static void CloseAfterSuccess() => CloseImmediate();

        /// <summary>
        /// Hides the panel with no fade; the finally block releases GUIManager input blocking even
        /// if SetActive throws, so the player is never left with input locked.
        /// </summary>
        private static void CloseImmediate()
        {
            _pendingBaseClass = null;
            _player = null;
            _respecConfirmationPending = false;
            try
            {
                if (_panel != null) _panel.SetActive(false);
            }
            finally
            {
                GUIManager.BlockInput(false);
            }
        }

        /// <summary>
        /// Any class change leaves the awakening and effects views, so a redraw never shows a view
        /// built for the old class.
        /// </summary>
        private static void OnClassDataChanged(PlayerClassData data)
        {
            _showAwakening = false;
            _effectsClass = null;
            if (IsOpen) Refresh();
        }

        private static void OnAwakeningAvailable(PlayerClassData data, ClassStage stage)
        {
            if (IsOpen) Refresh();
        }

        /// <summary>
        /// A completed awakening closes the altar outright instead of redrawing it.
        /// </summary>
        private static void OnAwakeningCompleted(PlayerClassData data, ClassStage stage)
        {
            if (IsOpen) CloseAfterSuccess();
        }

        /// <summary>
        /// The custom GUI was rebuilt, so the old panel and every widget and prefab control
        /// reference are dropped before a new panel is built under the new GUI root.
        /// </summary>
        private static void OnCustomGUIAvailable()
        {
            _panel = null;
            _polished = false;
            ClearPolishedReferences();
            DynamicObjects.Clear();
            EnsurePanel();
        }

        /// <summary>
        /// Does nothing when a panel already exists or the Jotunn GUI is not ready; otherwise it
        /// tries the prefab panel first and falls back to the generated one.
        /// </summary>
        private static void EnsurePanel()
        {
            if (_panel != null || GUIManager.Instance == null || GUIManager.CustomGUIFront == null) return;

            GameObject polished = VisualAssetService.Load<GameObject>(VisualAssetService.AltarCanvasPrefabName);
            if (polished != null)
            {
                _panel = UnityEngine.Object.Instantiate(polished, GUIManager.CustomGUIFront.transform, false);
                _panel.name = "HECS_ClassAltarPanel";
                // The prefab starts inactive, so the first Open controls when it becomes visible.
                BetterUiCompatibility.ApplyCanvas(_panel, true);
                _panel.SetActive(false);
                _polished = BindPolishedUi(_panel);
                if (_polished)
                {
                    Image frame = FindComponent<Image>(_panel.transform, "NorseFrame");
                    if (frame != null)
                        NorseUiTheme.ApplyBackground(frame);
                    ElteVikPlugin.Log.LogInfo("Using polished AssetBundle Altar UI.");
                    return;
                }
                // A prefab missing any required control is destroyed rather than used half-bound,
                // and the generated panel takes its place.
                ElteVikPlugin.Log.LogWarning("HECS_ClassAltarCanvas was loaded but required named controls were missing. Falling back to generated UI.");
                UnityEngine.Object.Destroy(_panel);
                _panel = null;
            }

            BuildFallbackPanel();
        }

        /// <summary>
        /// Looks up each control by object name anywhere under root and stores it in the static
        /// fields; the branch buttons and labels are optional and left out of the required check.
        /// </summary>
        private static bool BindPolishedUi(GameObject root)
        {
            Button close = FindComponent<Button>(root.transform, "CloseButton");
            _awakenButton = FindComponent<Button>(root.transform, "AwakenButton");
            _changeClassButton = FindComponent<Button>(root.transform, "ChangeClassButton");
            _currentClassText = FindGameObject(root.transform, "CurrentClassText");
            _currentLevelText = FindGameObject(root.transform, "CurrentLevelText");
            _targetClassText = FindGameObject(root.transform, "TargetClassText");
            _requirementsText = FindGameObject(root.transform, "RequirementsText");
            _statusText = FindGameObject(root.transform, "StatusText");
            _classIcon = FindComponent<Image>(root.transform, "ClassIcon");
            _baseClassNameText = FindGameObject(root.transform, "BaseClassNameText");
            _baseClassDescriptionText = FindGameObject(root.transform, "BaseClassDescriptionText");
            _baseClassPathsText = FindGameObject(root.transform, "BaseClassPathsText");
            _classPageText = FindGameObject(root.transform, "ClassPageText");
            _baseClassPreviewImage = FindComponent<Image>(root.transform, "ClassPreviewImage");
            _previousClassButton = FindComponent<Button>(root.transform, "PreviousClassButton");
            _nextClassButton = FindComponent<Button>(root.transform, "NextClassButton");
            _chooseClassButton = FindComponent<Button>(root.transform, "ChooseClassButton");
            for (int i = 0; i < BranchButtons.Length; i++)
            {
                BranchButtons[i] = FindComponent<Button>(root.transform, "BranchButton" + (i + 1));
                BranchLabels[i] = FindGameObject(root.transform, "BranchLabel" + (i + 1));
            }

            // Returns false before any listener is attached, so a rejected prefab is never wired
            // to handlers.
            if (close == null || _awakenButton == null || _changeClassButton == null || _currentClassText == null ||
                _currentLevelText == null || _targetClassText == null || _requirementsText == null ||
                _statusText == null || _classIcon == null || _baseClassNameText == null ||
                _baseClassDescriptionText == null || _baseClassPathsText == null || _classPageText == null ||
                _baseClassPreviewImage == null || _previousClassButton == null || _nextClassButton == null ||
                _chooseClassButton == null)
                return false;

            // Themes every button, inactive ones included. RemoveAllListeners clears only
            // listeners added from code, so handlers saved in the prefab stay on each button.
            foreach (Button button in root.GetComponentsInChildren<Button>(true)) NorseUiTheme.ApplyButton(button);
            close.onClick.RemoveAllListeners();
            close.onClick.AddListener(Close);
            _awakenButton.onClick.RemoveAllListeners();
            _awakenButton.onClick.AddListener(OnAwakenClicked);
            _changeClassButton.onClick.RemoveAllListeners();
            _changeClassButton.onClick.AddListener(OnChangeClassClicked);
            _previousClassButton.onClick.RemoveAllListeners();
            _previousClassButton.onClick.AddListener(ShowPreviousBaseClassPage);
            _nextClassButton.onClick.RemoveAllListeners();
            _nextClassButton.onClick.AddListener(ShowNextBaseClassPage);
            _chooseClassButton.onClick.RemoveAllListeners();
            _chooseClassButton.onClick.AddListener(ChooseCurrentBaseClassPage);

            // Older split menus are no longer part of the main flow.
            SetOptionalNamedObject(root.transform, "WarriorButton", false);
            SetOptionalNamedObject(root.transform, "MageButton", false);
            SetOptionalNamedObject(root.transform, "HunterButton", false);
            SetOptionalNamedObject(root.transform, "RogueButton", false);
            SetOptionalNamedObject(root.transform, "PaladinButton", false);
            return true;
        }

        /// <summary>
        /// Builds a fixed 950 by 775 panel centered on its parent, with only a close button; all
        /// other content is added on each redraw and tracked in DynamicObjects.
        /// </summary>
        private static void BuildFallbackPanel()
        {
            _polished = false;
            _panel = new GameObject("HECS_ClassAltarPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            _panel.transform.SetParent(GUIManager.CustomGUIFront.transform, false);
            BetterUiCompatibility.ApplyCanvas(_panel, true);
            RectTransform rt = _panel.GetComponent<RectTransform>();
            rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(950f, 775f);
            NorseUiTheme.ApplyBackground(_panel.GetComponent<Image>());
            _panel.SetActive(false);

            GameObject close = GUIManager.Instance.CreateButton("X", _panel.transform, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-30f, -30f), 45f, 45f);
            close.GetComponent<Button>().onClick.AddListener(Close);
            NorseUiTheme.ApplyButton(close.GetComponent<Button>());
        }

        /// <summary>
        /// Needs both a panel and a player. A prefab panel is destroyed and replaced with the
        /// generated panel, which is scaled and faded in again.
        /// </summary>
        private static void Refresh()
        {
            if (_panel == null || _player == null) return;
            if (_polished)
            {
                UnityEngine.Object.Destroy(_panel);
                _panel = null;
                BuildFallbackPanel();
                AltarGuiScale scaler = _panel.GetComponent<AltarGuiScale>() ?? _panel.AddComponent<AltarGuiScale>();
                scaler.Apply();
                // Rebuilding the fallback must not skip the normal modal fade.
                GetOrAddFade(_panel).Show(0.18f);
            }
            // BuildFallbackPanel has reset _polished to false, so after the swap the generated
            // renderer draws the contents.
            if (_polished)
            {
                RefreshPolished();
                return;
            }
            RefreshFallback();
        }

        /// <summary>
        /// Fills the bound prefab controls from ClassManager.Current and the current level; without
        /// class data only the status line is set.
        /// </summary>
        private static void RefreshPolished()
        {
            PlayerClassData data = ClassManager.Current;
            if (data == null)
            {
                TMProBridge.SetText(_statusText, "Class data is not loaded.");
                return;
            }

            int level = WackyEpicMmoApi.GetLevel();
            TMProBridge.SetText(_currentClassText, data.CurrentClass != ClassId.None ? data.CurrentClass.ToString() : "No Class");
            TMProBridge.SetColor(_currentClassText, ClassColor(data.CurrentClass));
            TMProBridge.SetColor(_targetClassText, ClassColor(data.CurrentClass));
            TMProBridge.SetText(_currentLevelText, "Level: " + level);
            TMProBridge.SetText(_statusText, string.Empty);
            SetClassIcon(data.CurrentClass);

            // None selects the first-awakening chooser, while any base class shows the main Altar.
            SetNamedGroup("BaseClassSelection", data.BaseClass == BaseClass.None);
            SetNamedGroup("AwakeningPanel", data.BaseClass != BaseClass.None);
            if (_changeClassButton != null)
            {
                _changeClassButton.gameObject.SetActive(data.BaseClass != BaseClass.None);
                _changeClassButton.interactable = data.BaseClass != BaseClass.None;
                TMProBridge.SetText(FindGameObject(_changeClassButton.transform, "Text") ?? _changeClassButton.gameObject,
                    _respecConfirmationPending ? "Confirm Reset Class" : "Change Class");
            }

            if (data.BaseClass == BaseClass.None)
            {
                TMProBridge.SetText(_targetClassText, "Choose a starting class");
                TMProBridge.SetText(_requirementsText,
                    "Browse each class, review its role and promotion paths, then confirm your choice.");
                _awakenButton.interactable = false;
                SetBranches(Array.Empty<ClassProgressionPath>(), false);
                RefreshBaseClassPagePolished();
                return;
            }

            // A null result means no awakening is open at this level, and the text then shows
            // either the finished state or the level still needed.
            ClassStage? next = ClassProgressionService.GetAvailableAwakening(data, level);
            if (!next.HasValue)
            {
                SetBranches(Array.Empty<ClassProgressionPath>(), false);
                _awakenButton.interactable = false;
                if (data.CurrentStage == ClassStage.MythicPromotion)
                {
                    TMProBridge.SetText(_targetClassText, "Mythic Awakening Complete");
                    TMProBridge.SetText(_requirementsText, "No further awakening is available.");
                    return;
                }

                // The next stage is the enum value after CurrentStage; for example, at level 12
                // with a required level of 20 the line reads "Required Level: 12/20".
                ClassStage requirementStage = data.CurrentStage + 1;
                int requiredLevel = ClassConfig.GetRequiredLevel(requirementStage);
                TMProBridge.SetText(_targetClassText, requirementStage.ToString());
                TMProBridge.SetText(_requirementsText, "Required Level: " + level + "/" + requiredLevel);
                return;
            }

            // Lists the level check, then one line per required item with the count the player
            // holds, such as "SomeItem: 2/5".
            AwakeningCheckResult check = AwakeningRequirementService.Check(_player, next.Value, data.SelectedPathId);
            List<string> lines = new List<string> { "Level: " + check.CurrentLevel + "/" + check.RequiredLevel };
            foreach (ResourceRequirement req in check.Requirements)
            {
                int have = AwakeningRequirementService.GetPlayerItemCount(_player, req.PrefabName);
                lines.Add(req.PrefabName + ": " + have + "/" + req.Amount);
            }
            TMProBridge.SetText(_requirementsText, string.Join("\n", lines));

            // The first promotion is taken through the branch buttons, each bound to a path id, so
            // the main awaken button stays disabled.
            if (next.Value == ClassStage.FirstPromotion)
            {
                IReadOnlyList<ClassProgressionPath> paths = ClassRegistry.GetPaths(data.BaseClass);
                TMProBridge.SetText(_targetClassText, "Choose First Promotion");
                SetBranches(paths, check.CanAwaken);
                _awakenButton.interactable = false;
            }
            else
            {
                SetBranches(Array.Empty<ClassProgressionPath>(), false);
                // Later stages follow the path chosen at the first promotion; if that path or its
                // class is missing, the target is None and awakening stays disabled.
                ClassId target = ClassRegistry.GetPath(data.SelectedPathId)?.GetClassForStage(next.Value) ?? ClassId.None;
                TMProBridge.SetText(_targetClassText, target != ClassId.None ? target.ToString() : next.Value.ToString());
                _awakenButton.interactable = check.CanAwaken && target != ClassId.None;
                TMProBridge.SetText(FindGameObject(_awakenButton.transform, "Text") ?? _awakenButton.gameObject, "Awaken to " + target);
            }
        }

        /// <summary>
        /// Works in two steps: the first click only arms the confirmation and redraws; the next
        /// click with the flag set tries the reset.
        /// </summary>
        private static void OnChangeClassClicked()
        {
            if (_player == null || ClassManager.Current == null) return;
            if (!_respecConfirmationPending)
            {
                _respecConfirmationPending = true;
                TMProBridge.SetText(_statusText, "Changing class will reset all HECS class progression. Click Confirm Reset Class to continue.");
                if (_changeClassButton != null)
                    TMProBridge.SetText(FindGameObject(_changeClassButton.transform, "Text") ?? _changeClassButton.gameObject, "Confirm Reset Class");
                Refresh();
                return;
            }

            // On failure the player gets a center message and the panel redraws; on success
            // nothing here redraws or clears the flag.
            if (!ClassRespecService.ResetToUnassigned(_player))
            {
                _player.Message(MessageHud.MessageType.Center, "Class reset requires Light of the God and coins. Check the required amounts.");
                Refresh();
            }
        }

        /// <summary>
        /// Handles only the second and mythic stages and passes no path id; first promotions go
        /// through the branch buttons, which pass their own path id.
        /// </summary>
        private static void OnAwakenClicked()
        {
            if (_player == null || ClassManager.Current == null) return;
            int level = WackyEpicMmoApi.GetLevel();
            ClassStage? next = ClassProgressionService.GetAvailableAwakening(ClassManager.Current, level);
            if (next.HasValue && next.Value != ClassStage.FirstPromotion)
                ClassAwakeningService.TryAwaken(_player, next.Value, null);
        }

        /// <summary>
        /// Listeners are cleared on every slot on each call, so repeated redraws never stack click
        /// handlers; slots beyond paths.Count, or without a button, are hidden.
        /// </summary>
        private static void SetBranches(IReadOnlyList<ClassProgressionPath> paths, bool canAwaken)
        {
            for (int i = 0; i < BranchButtons.Length; i++)
            {
                Button button = BranchButtons[i];
                GameObject label = BranchLabels[i];
                bool visible = i < paths.Count && button != null;
                if (button != null)
                {
                    button.gameObject.SetActive(visible);
                    button.onClick.RemoveAllListeners();
                }
                if (label != null) label.SetActive(visible);
                if (!visible) continue;

                ClassProgressionPath path = paths[i];
                button.interactable = canAwaken;
                TMProBridge.SetText(label ?? button.gameObject, path.FirstPromotionClass.ToString());
                // Copied into a local so each button's lambda keeps its own path id rather than
                // whichever path the loop saw last.
                string pathId = path.Id;
                button.onClick.AddListener(() =>
                {
                    if (_player != null)
                        ClassAwakeningService.TryAwaken(_player, ClassStage.FirstPromotion, pathId);
                });
            }
        }

        private static void SetClassIcon(ClassId id)
        {
            if (_classIcon == null) return;
            Sprite sprite = VisualAssetService.GetClassIcon(id);
            _classIcon.sprite = sprite;
            _classIcon.enabled = sprite != null;
            _classIcon.preserveAspect = true;
        }

        /// <summary>
        /// Searches the current panel by name; a missing group is ignored.
        /// </summary>
        private static void SetNamedGroup(string name, bool active)
        {
            GameObject group = FindGameObject(_panel.transform, name);
            if (group != null) group.SetActive(active);
        }

        /// <summary>
        /// Destroys the last redraw's widgets, draws the title, then picks exactly one view, in
        /// this order: effects, base class confirmation or browse, awakening browser, current
        /// class.
        /// </summary>
        private static void RefreshFallback()
        {
            if (_panel == null || _player == null) return;

            foreach (GameObject go in DynamicObjects)
            {
                if (go == null) continue;
                // Destroy takes effect only at the end of the frame, so the widget is hidden first
                // to keep old and new widgets from showing together.
                go.SetActive(false);
                UnityEngine.Object.Destroy(go);
            }
            DynamicObjects.Clear();

            AddText("OBVINIA CLASS ALTAR", new Vector2(0f, 310f), 30, GUIManager.Instance.ValheimOrange, 800f, 50f);
            PlayerClassData data = ClassManager.Current;
            if (data == null)
            {
                AddText("Class data is not loaded.", new Vector2(0f, 100f), 22, Color.white, 600f, 40f);
                return;
            }

            if (_effectsClass.HasValue)
            {
                RenderClassEffects(_effectsClass.Value);
                return;
            }

            if (data.BaseClass == BaseClass.None)
            {
                if (_pendingBaseClass.HasValue) RenderBaseClassConfirmation(_pendingBaseClass.Value);
                else RenderFallbackBaseClassSelection();
                return;
            }
            if (_showAwakening) RenderFallbackAwakening(data);
            else RenderCurrentClass(data);
        }

        /// <summary>
        /// Draws the starting-class page for the current index: preview, equipment hints, name,
        /// description and path summary, with previous, choose and next buttons.
        /// </summary>
        private static void RenderFallbackBaseClassSelection()
        {
            BaseClass selected = GetCurrentBaseClassPage();
            ClassId id = ClassRegistry.GetBaseClassId(selected);
            ClassDefinition definition = ClassRegistry.GetClass(id);
            AddText("CHOOSE YOUR STARTING CLASS", new Vector2(0f, 205f), 24, Color.white, 650f, 42f);
            AddFallbackClassPreviewImage(id, new Vector2(-225f, 70f), 200f, 200f);
            RenderEquipmentGuidance(id);
            AddButton("Class Effects", new Vector2(0f, -175f), 220f, 36f)
                .GetComponent<Button>().onClick.AddListener(() => ShowClassEffects(id));
            AddText(definition?.DisplayName ?? selected.ToString(), new Vector2(110f, 120f), 28, GUIManager.Instance.ValheimOrange, 410f, 42f);
            AddText(definition?.Description ?? string.Empty, new Vector2(110f, 65f), 17, Color.white, 410f, 90f);
            AddText(BuildPathSummary(selected), new Vector2(110f, -45f), 16, Color.white, 410f, 125f);
            AddButton("< Previous", new Vector2(-225f, -225f), 190f, 48f)
                .GetComponent<Button>().onClick.AddListener(ShowPreviousBaseClassPage);
            AddButton("Choose " + selected, new Vector2(0f, -225f), 220f, 52f)
                .GetComponent<Button>().onClick.AddListener(ChooseCurrentBaseClassPage);
            AddButton("Next >", new Vector2(225f, -225f), 190f, 48f)
                .GetComponent<Button>().onClick.AddListener(ShowNextBaseClassPage);
        }

        private static void RenderFallbackAwakening(PlayerClassData data)
        {
            RenderAwakeningBrowser(data);
        }

        /// <summary>
        /// Repairs an out-of-range index to 0 before use, so the array lookup cannot throw.
        /// </summary>
        private static BaseClass GetCurrentBaseClassPage()
        {
            if (_baseClassPageIndex < 0 || _baseClassPageIndex >= BaseClassPages.Length)
                _baseClassPageIndex = 0;
            return BaseClassPages[_baseClassPageIndex];
        }

        private static void ShowPreviousBaseClassPage()
        {
            // Wraps backwards: from index 0 with five pages, (0 - 1 + 5) % 5 = 4, the last page.
            _baseClassPageIndex = (_baseClassPageIndex - 1 + BaseClassPages.Length) % BaseClassPages.Length;
            Refresh();
        }

        private static void ShowNextBaseClassPage()
        {
            // Wraps forwards: from index 4, (4 + 1) % 5 = 0, the first page.
            _baseClassPageIndex = (_baseClassPageIndex + 1) % BaseClassPages.Length;
            Refresh();
        }

        /// <summary>
        /// Choosing only records the class; nothing is applied until Confirm on the next screen.
        /// </summary>
        private static void ChooseCurrentBaseClassPage()
        {
            _pendingBaseClass = GetCurrentBaseClassPage();
            Refresh();
        }

        private static void RenderBaseClassConfirmation(BaseClass selected)
        {
            ClassId id = ClassRegistry.GetBaseClassId(selected);
            AddFallbackClassPreviewImage(id, new Vector2(-225f, 70f), 200f, 200f);
            RenderEquipmentGuidance(id);
            AddText("Choose " + selected + "?", new Vector2(110f, 155f), 28, GUIManager.Instance.ValheimOrange, 410f, 50f);
            AddText("Choose carefully. Changing class later requires rare materials.\n\nConfirm this class or Cancel to keep browsing.",
                new Vector2(110f, 70f), 19, Color.white, 410f, 115f);
            AddButton("Confirm " + selected, new Vector2(110f, -210f), 250f, 52f)
                .GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Applies the class only if this class is still pending, the viewer is the
                    // local player and no base class is set yet. Only a failed selection clears
                    // the choice and redraws here.
                    if (_pendingBaseClass == selected && _player == Player.m_localPlayer &&
                        ClassManager.Current?.BaseClass == BaseClass.None &&
                        !ClassProgressionService.SelectBaseClassAtAltar(selected))
                    {
                        _pendingBaseClass = null;
                        Refresh();
                    }
                });
            AddButton("Cancel", new Vector2(-225f, -210f), 190f, 48f)
                .GetComponent<Button>().onClick.AddListener(() =>
                {
                    _pendingBaseClass = null;
                    Refresh();
                });
        }

        /// <summary>
        /// Returns one line per path, such as "• A → B → C" for its first, second and mythic
        /// classes, or a fixed message when the base class has no paths.
        /// </summary>
        private static string BuildPathSummary(BaseClass baseClass)
        {
            IReadOnlyList<ClassProgressionPath> paths = ClassRegistry.GetPaths(baseClass);
            if (paths.Count == 0) return "No promotion paths are configured.";

            List<string> lines = new List<string> { "Promotion Paths:" };
            foreach (ClassProgressionPath path in paths)
                lines.Add("• " + path.FirstPromotionClass + " → " + path.SecondPromotionClass + " → " + path.MythicPromotionClass);
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Fills the prefab chooser for the current page; the page counter text is cleared and
        /// hidden, and the preview image is disabled when there is no icon.
        /// </summary>
        private static void RefreshBaseClassPagePolished()
        {
            BaseClass selected = GetCurrentBaseClassPage();
            ClassId id = ClassRegistry.GetBaseClassId(selected);
            ClassDefinition definition = ClassRegistry.GetClass(id);
            TMProBridge.SetText(_baseClassNameText, definition?.DisplayName ?? selected.ToString());
            TMProBridge.SetText(_baseClassDescriptionText, (definition?.Description ?? string.Empty) + "\n\n" +
                SuggestedEquipmentText(id));
            TMProBridge.SetText(_baseClassPathsText, BuildPathSummary(selected));
            TMProBridge.SetText(_classPageText, string.Empty);
            _classPageText?.SetActive(false);
            TMProBridge.SetText(FindGameObject(_chooseClassButton.transform, "Text") ??
                _chooseClassButton.gameObject, "Choose " + selected);

            Sprite preview = VisualAssetService.GetClassIcon(id);
            _baseClassPreviewImage.sprite = preview;
            _baseClassPreviewImage.enabled = preview != null;
            _baseClassPreviewImage.preserveAspect = true;
        }

        /// <summary>
        /// Shows a gray text placeholder when there is no icon. The image does not take raycasts,
        /// so it never blocks buttons placed over it.
        /// </summary>
        private static void AddFallbackClassPreviewImage(ClassId classId, Vector2 position, float width, float height)
        {
            Sprite sprite = VisualAssetService.GetClassIcon(classId);
            if (sprite == null || _panel == null)
            {
                AddText("Class image unavailable", position, 15, Color.gray, width, 35f);
                return;
            }

            GameObject go = new GameObject("HECS_BaseClassPreview", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(_panel.transform, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = position;
            rt.sizeDelta = new Vector2(width, height);
            Image image = go.GetComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            DynamicObjects.Add(go);
        }

        private static void SetOptionalNamedObject(Transform root, string name, bool active)
        {
            GameObject obj = FindGameObject(root, name);
            if (obj != null) obj.SetActive(active);
        }

        /// <summary>
        /// Creates a centered Jotunn button on the current panel, themes it and tracks it so the
        /// next redraw removes it.
        /// </summary>
        private static GameObject AddButton(string text, Vector2 position, float width, float height)
        {
            GameObject go = GUIManager.Instance.CreateButton(text, _panel.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), position, width, height);
            NorseUiTheme.ApplyButton(go.GetComponent<Button>());
            DynamicObjects.Add(go);
            return go;
        }

        /// <summary>
        /// Creates a centered text on the current panel and tracks it for removal on the next
        /// redraw.
        /// </summary>
        private static GameObject AddText(string text, Vector2 position, int fontSize, Color color, float width, float height)
        {
            GameObject go = GUIManager.Instance.CreateText(text, _panel.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), position,
                GUIManager.Instance.AveriaSerifBold, fontSize, color, true, Color.black, width, height, false);
            DynamicObjects.Add(go);
            return go;
        }

        /// <summary>
        /// Reuses the fade controller already on the panel, so repeated opens do not add more
        /// components.
        /// </summary>
        private static UiFadeController GetOrAddFade(GameObject target)
            => target.GetComponent<UiFadeController>() ?? target.AddComponent<UiFadeController>();

        private static T FindComponent<T>(Transform root, string name) where T : Component
        {
            GameObject go = FindGameObject(root, name);
            return go != null ? go.GetComponent<T>() : null;
        }

        /// <summary>
        /// Depth-first search that checks the node itself before its children and returns the first
        /// match; it walks transforms, so inactive objects are found too.
        /// </summary>
        private static GameObject FindGameObject(Transform root, string name)
        {
            if (root.name == name) return root.gameObject;
            for (int i = 0; i < root.childCount; i++)
            {
                GameObject found = FindGameObject(root.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Clears every prefab control reference, so code running after the GUI was rebuilt sees
        /// nulls rather than references to the old panel's controls.
        /// </summary>
        private static void ClearPolishedReferences()
        {
            _currentClassText = null;
            _currentLevelText = null;
            _targetClassText = null;
            _requirementsText = null;
            _statusText = null;
            _classIcon = null;
            _awakenButton = null;
            _changeClassButton = null;
            _baseClassNameText = null;
            _baseClassDescriptionText = null;
            _baseClassPathsText = null;
            _classPageText = null;
            _baseClassPreviewImage = null;
            _previousClassButton = null;
            _nextClassButton = null;
            _chooseClassButton = null;
            for (int i = 0; i < BranchButtons.Length; i++)
            {
                BranchButtons[i] = null;
                BranchLabels[i] = null;
            }
        }

        /// <summary>
        /// Uses the registry's hex color for the class, or white if the string does not parse.
        /// </summary>
        private static Color ClassColor(ClassId id)
        {
            return ColorUtility.TryParseHtmlString(ClassRegistry.GetColorHex(id), out Color color) ? color : Color.white;
        }

        /// <summary>
        /// At the base stage every path of the base class can be browsed. After that only the
        /// selected path counts, and only if it belongs to the player's base class; otherwise the
        /// list is empty.
        /// </summary>
        private static IReadOnlyList<ClassProgressionPath> GetAwakeningPaths(PlayerClassData data)
        {
            if (data.CurrentStage == ClassStage.Base)
                return ClassRegistry.GetPaths(data.BaseClass);

            ClassProgressionPath path = ClassRegistry.GetPath(data.SelectedPathId);
            return path != null && path.RootClass == data.BaseClass ? new[] { path } : Array.Empty<ClassProgressionPath>();
        }

        /// <summary>
        /// Shows the next awakening one path per page, with target class, level and trial status,
        /// materials, and buttons to page, awaken, or go back.
        /// </summary>
        private static void RenderAwakeningBrowser(PlayerClassData data)
        {
            AddText("Current Class: " + data.CurrentClass + "\nLevel: " + WackyEpicMmoApi.GetLevel(),
                new Vector2(-225f, 205f), 16, Color.white, 235f, 55f);
            AddButton("Back to Current Class", new Vector2(0f, -270f), 260f, 42f)
                .GetComponent<Button>().onClick.AddListener(() => { _showAwakening = false; Refresh(); });

            if (data.CurrentStage == ClassStage.MythicPromotion)
            {
                AddFallbackClassPreviewImage(data.CurrentClass, new Vector2(-225f, 70f), 200f, 200f);
                RenderEquipmentGuidance(data.CurrentClass);
                AddText(data.CurrentClass.ToString(), new Vector2(110f, 135f), 28, ClassColor(data.CurrentClass), 410f, 45f);
                AddText("Mythic awakening complete.\nNo further awakening is available.",
                    new Vector2(110f, 45f), 20, Color.white, 410f, 100f);
                return;
            }

            ClassStage stage = data.CurrentStage + 1;
            IReadOnlyList<ClassProgressionPath> paths = GetAwakeningPaths(data);
            // For example, "7:Warrior:FirstPromotion:" differs from the stored key after a class
            // change, so the page goes back to the first path.
            string context = data.PlayerId + ":" + data.BaseClass + ":" + stage + ":" + data.SelectedPathId;
            if (_awakeningContext != context)
            {
                _awakeningContext = context;
                _awakeningPage = 0;
            }
            if (paths.Count == 0)
            {
                AddText("No valid promotion path is available.", Vector2.zero, 20, Color.white, 650f, 50f);
                return;
            }
            // Clamped because the number of paths can shrink between redraws while the page number
            // is kept.
            _awakeningPage = Mathf.Clamp(_awakeningPage, 0, paths.Count - 1);
            ClassProgressionPath path = paths[_awakeningPage];
            ClassId target = path.GetClassForStage(stage);
            AwakeningCheckResult check = AwakeningRequirementService.Check(_player, stage, path.Id);

            AddFallbackClassPreviewImage(target, new Vector2(-225f, 70f), 200f, 200f);
            RenderEquipmentGuidance(target);
            AddButton("Class Effects", new Vector2(0f, -160f), 240f, 36f)
                .GetComponent<Button>().onClick.AddListener(() => ShowClassEffects(target));
            AddText(target.ToString(), new Vector2(110f, 155f), 28, ClassColor(target), 410f, 45f);
            string stageName = stage == ClassStage.FirstPromotion ? "First Promotion" :
                stage == ClassStage.SecondPromotion ? "Second Promotion" : "Mythic Promotion";
            AddText(stageName + "\n" + path.FirstPromotionClass + " → " + path.SecondPromotionClass +
                " → " + path.MythicPromotionClass, new Vector2(110f, 95f), 17, ClassColor(target), 410f, 70f);
            AddText("Required Level: " + check.CurrentLevel + " / " + check.RequiredLevel, new Vector2(110f, 40f), 18,
                check.LevelMet ? new Color(0.6f, 0.9f, 0.65f) : new Color(1f, 0.5f, 0.4f), 410f, 30f);
            AddText(ClassProgressionTasks.TrialText(data, stage),
                new Vector2(110f, 8f), 14, check.TrialMet ? Color.white : new Color(1f,0.5f,0.4f), 410f, 28f);
            RenderMaterialIcons(check.Requirements);

            Button previousPath = AddButton("< Previous", new Vector2(-225f, -210f), 190f, 48f).GetComponent<Button>();
            previousPath.interactable = paths.Count > 1;
            // Each paging lambda uses the path count from this redraw, matching the page list that
            // is on screen.
            previousPath.onClick.AddListener(() => ChangeAwakeningPage(-1, paths.Count));

            Button awakenButton = AddButton("Awaken to " + target, new Vector2(0f, -210f), 240f, 52f).GetComponent<Button>();
            awakenButton.interactable = check.CanAwaken && target != ClassId.None;
            awakenButton.onClick.AddListener(() =>
            {
                // Only a failed awakening redraws here; a success is handled by the completion
                // event, which closes the altar.
                if (_player != null && !ClassAwakeningService.TryAwaken(_player, stage, path.Id)) Refresh();
            });

            Button nextPath = AddButton("Next >", new Vector2(225f, -210f), 190f, 48f).GetComponent<Button>();
            nextPath.interactable = paths.Count > 1;
            nextPath.onClick.AddListener(() => ChangeAwakeningPage(1, paths.Count));

            // Stores the baseline after drawing, so the next poll redraws only when something the
            // page shows has changed.
            _materialSnapshot = BuildMaterialSnapshot();
        }

        /// <summary>
        /// Wraps in both directions: page 0, delta -1 and count 3 give (0 - 1 + 3) % 3 = 2.
        /// </summary>
        private static void ChangeAwakeningPage(int delta, int count)
        {
            _awakeningPage = (_awakeningPage + delta + count) % count;
            Refresh();
        }

        /// <summary>
        /// Draws the hint under the preview image, with its text centered at the top of its box.
        /// </summary>
        private static void RenderEquipmentGuidance(ClassId id)
        {
            GameObject guidance = AddText(SuggestedEquipmentText(id), new Vector2(-225f, -90f), 16, Color.white, 200f, 115f);
            foreach (Text text in guidance.GetComponentsInChildren<Text>(true)) text.alignment = TextAnchor.UpperCenter;
        }

        /// <summary>
        /// Returns an empty string when the class has no equipment profile, so the hint area is
        /// left blank.
        /// </summary>
        private static string SuggestedEquipmentText(ClassId id)
        {
            ClassEquipmentProfile profile = ClassEquipmentSuitability.GetProfile(id);
            if (profile == null) return string.Empty;
            return "Suggested Weapon:\n" + profile.Weapons +
                "\nSuggested Armor:\n" + (profile.HeavyArmor ? "Heavy chest + legs" : "Light chest + legs / robes");
        }

        /// <summary>
        /// Leaving the class page for effects also disarms any pending reset, so returning from
        /// effects shows the normal class view.
        /// </summary>
        private static void ShowClassEffects(ClassId id)
        {
            _respecConfirmationPending = false;
            _effectsClass = id;
            Refresh();
        }

        /// <summary>
        /// When a reset is armed, the confirmation view takes the place of the whole class page.
        /// </summary>
        private static void RenderCurrentClass(PlayerClassData data)
        {
            if (_respecConfirmationPending)
            {
                RenderResetConfirmation(data);
                return;
            }

            ClassDefinition definition = ClassRegistry.GetClass(data.CurrentClass);
            AddText(_respecConfirmationPending ? "Reset class progression? Your level is kept. Click Confirm Reset." :
                "CURRENT CLASS  |  Level " + WackyEpicMmoApi.GetLevel(), new Vector2(0f, 235f), 18, Color.white, 800f, 40f);
            AddFallbackClassPreviewImage(data.CurrentClass, new Vector2(-225f, 70f), 200f, 200f);
            RenderEquipmentGuidance(data.CurrentClass);
            AddText(definition?.DisplayName ?? data.CurrentClass.ToString(), new Vector2(110f, 165f), 28, ClassColor(data.CurrentClass), 410f, 45f);
            AddText("Stage: " + StageLabel(data.CurrentStage) + "\n" +
                ClassProgressionTasks.MasteryText(data), new Vector2(110f, 112f), 16, Color.white, 410f, 55f);
            string description = definition?.Description ?? string.Empty;
            // Classes without their own description use the base class's description instead.
            if (string.IsNullOrEmpty(description))
                description = ClassRegistry.GetClass(ClassRegistry.GetBaseClassId(data.BaseClass))?.Description ?? string.Empty;
            ClassProgressionPath path = ClassRegistry.GetPath(data.SelectedPathId);
            AddText(description, new Vector2(110f, 40f), 18, Color.white, 410f, 95f);
            string branch = data.CurrentStage == ClassStage.MythicPromotion ? "Mythic awakening complete." :
                "Next awakening: level " + ClassConfig.GetRequiredLevel(data.CurrentStage + 1) + ".\n" +
                "Select Awaken to review the next class and materials.";
            if (path != null) branch += "\n" + path.FirstPromotionClass + " → " + path.SecondPromotionClass + " → " + path.MythicPromotionClass;
            AddText(branch, new Vector2(110f, -85f), 17, Color.white, 410f, 105f);

            AddButton(_respecConfirmationPending ? "Confirm Reset Class" : "Change Class", new Vector2(-225f, -270f), 210f, 48f)
                .GetComponent<Button>().onClick.AddListener(OnChangeClassClicked);
            AddButton("Class Effects", new Vector2(0f, -270f), 200f, 48f)
                .GetComponent<Button>().onClick.AddListener(() => ShowClassEffects(data.CurrentClass));
            Button awaken = AddButton("Awaken", new Vector2(225f, -270f), 210f, 48f).GetComponent<Button>();
            // Awaken is disabled once the mythic stage is reached; otherwise it opens the
            // awakening browser rather than awakening at once.
            awaken.interactable = data.CurrentStage != ClassStage.MythicPromotion;
            awaken.onClick.AddListener(() => { _respecConfirmationPending = false; _showAwakening = true; Refresh(); });
        }

        /// <summary>
        /// The reset costs come from ClassRespecService for the current stage, and Confirm is
        /// enabled only when the player holds all of them.
        /// </summary>
        private static void RenderResetConfirmation(PlayerClassData data)
        {
            IReadOnlyList<ResourceRequirement> requirements = ClassRespecService.GetRequirements(data.CurrentStage);

            // Keep all confirmation content in the constrained two-column layout.
            AddText("RESET CLASS", new Vector2(0f, 235f), 26, GUIManager.Instance.ValheimOrange, 800f, 40f);
            AddFallbackClassPreviewImage(data.CurrentClass, new Vector2(-225f, 65f), 200f, 200f);
            AddText(data.CurrentClass.ToString(), new Vector2(-225f, -85f), 22, Color.white, 260f, 45f);
            AddText(StageLabel(data.CurrentStage) + " reset\nYour class, branch and awakenings will be cleared.\n" +
                "Your level and attributes are kept.",
                new Vector2(110f, 125f), 18, Color.white, 410f, 115f);
            AddText("Items consumed on confirmation:", new Vector2(110f, 40f), 18, Color.white, 410f, 35f);
            RenderMaterialIcons(requirements);
            bool ready = AwakeningRequirementService.HasAllRequirements(_player, requirements);
            GameObject status = AddText(ready ? "Ready to reset. Spent awakening materials are not refunded." :
                "Bring all required materials to reset your class.", new Vector2(0f, -175f), 17,
                ready ? Color.white : new Color(1f, 0.5f, 0.4f), 780f, 55f);
            foreach (Text statusText in status.GetComponentsInChildren<Text>(true)) statusText.alignment = TextAnchor.MiddleCenter;

            Button confirm = AddButton("Confirm Reset Class", new Vector2(-160f, -270f), 270f, 48f).GetComponent<Button>();
            confirm.interactable = ready;
            // Confirm calls OnChangeClassClicked while the reset is still armed, so the click
            // performs the reset rather than arming it again.
            confirm.onClick.AddListener(OnChangeClassClicked);
            AddButton("Cancel", new Vector2(160f, -270f), 210f, 48f).GetComponent<Button>()
                .onClick.AddListener(() => { _respecConfirmationPending = false; Refresh(); });
            // Baseline for polling while this screen is shown; BuildMaterialSnapshot uses the
            // reset costs while the reset is armed.
            _materialSnapshot = BuildMaterialSnapshot();
        }

        /// <summary>
        /// Builds a scrollable viewport for the effect text. Its height is first estimated from the
        /// line count, then corrected to the wrapped text's preferred height.
        /// </summary>
        private static void RenderClassEffects(ClassId id)
        {
            AddText("CLASS EFFECTS: " + id, new Vector2(0f, 235f), 26, GUIManager.Instance.ValheimOrange, 800f, 45f);
            string details = ClassEquipmentSuitability.Describe(id);
            BaseClass root = ClassRegistry.GetClass(id)?.RootClass ?? BaseClass.None;
            details += "\n\nAttribute passive:\n" + ClassEffectsDescription.AttributePassive(root, id);
            GameObject viewport = MaterialImage("AbilityDetails", _panel.transform, new Vector2(0f, -5f),
                new Vector2(790f, 405f), null, true);
            viewport.GetComponent<Image>().color = new Color(0.025f, 0.03f, 0.035f, 0.65f);
            viewport.AddComponent<RectMask2D>();
            ScrollRect detailScroll = viewport.AddComponent<ScrollRect>();
            detailScroll.horizontal = false;
            detailScroll.movementType = ScrollRect.MovementType.Clamped;
            detailScroll.scrollSensitivity = 80f;
            detailScroll.inertia = false;
            detailScroll.viewport = viewport.GetComponent<RectTransform>();
            GameObject content = new GameObject("EquipmentDetails", typeof(RectTransform));
            content.transform.SetParent(viewport.transform, false);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = Vector2.one;
            contentRect.pivot = new Vector2(0.5f, 1f);
            int lineCount = 0;
            // Each line counts as one row per 70 characters, at least one; ten short lines give 10
            // * 24 + 25 = 265 pixels, raised to the 405-pixel minimum.
            foreach (string line in details.Split('\n')) lineCount += Mathf.Max(1, Mathf.CeilToInt(line.Length / 70f));
            float contentHeight = Mathf.Max(405f, lineCount * 24f + 25f);
            contentRect.sizeDelta = new Vector2(0f, contentHeight);
            contentRect.anchoredPosition = Vector2.zero;
            detailScroll.content = contentRect;
            GameObject text = MaterialText(ClassEffectFormatting.HighlightNumbers(details), content.transform,
                new Vector2(0f, -contentHeight / 2f), 18, Color.white, 760f, contentHeight - 12f);
            foreach (Text label in content.GetComponentsInChildren<Text>(true))
            {
                label.alignment = TextAnchor.UpperLeft;
                label.supportRichText = true;
                label.horizontalOverflow = HorizontalWrapMode.Wrap;
                // Replaces the estimate with the measured wrapped height plus padding, still at
                // least 405, so the scroll range matches the text.
                contentHeight = Mathf.Max(405f, label.preferredHeight + 20f);
            }
            // Match content height to actual wrapped lines so the player never scrolls empty space.
            contentRect.sizeDelta = new Vector2(0f, contentHeight);
            RectTransform textRect = text.GetComponent<RectTransform>();
            textRect.sizeDelta = new Vector2(760f, contentHeight - 12f);
            textRect.anchoredPosition = new Vector2(0f, -contentHeight / 2f);
            // Only the viewport is tracked; its content and text are its children and are
            // destroyed along with it.
            DynamicObjects.Add(viewport);
            AddButton("Back", new Vector2(0f, -280f), 220f, 48f).GetComponent<Button>()
                .onClick.AddListener(() => { _effectsClass = null; Refresh(); });
        }

        /// <summary>
        /// Any stage not listed, including Base, is shown as "Base".
        /// </summary>
        private static string StageLabel(ClassStage stage)
        {
            switch (stage)
            {
                case ClassStage.FirstPromotion: return "First Promotion";
                case ClassStage.SecondPromotion: return "Second Promotion";
                case ClassStage.MythicPromotion: return "Mythic Promotion";
                default: return "Base";
            }
        }

        /// <summary>
        /// Creates an image centered on the parent, or anchored to its top edge when top is set, as
        /// the material rows in scroll content are.
        /// </summary>
        private static GameObject MaterialImage(string name, Transform parent, Vector2 position,
            Vector2 size, Sprite sprite, bool raycast, bool top = false)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, top ? 1f : 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = position;
            rt.sizeDelta = size;
            Image image = go.GetComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = sprite != null;
            image.raycastTarget = raycast;
            return go;
        }

        private static GameObject MaterialText(string text, Transform parent, Vector2 position,
            int size, Color color, float width, float height)
        {
            GameObject go = GUIManager.Instance.CreateText(text, parent, new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), position,
                GUIManager.Instance.AveriaSerifBold, size, color, true, Color.black, width, height, false);
            // Raycasts are turned off on the text, so scroll input reaches the viewport image that
            // carries the ScrollRect.
            foreach (Graphic graphic in go.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            return go;
        }

        /// <summary>
        /// Draws the required materials as 44-pixel rows in a 125-pixel scroll viewport; content is
        /// at least 145 pixels, so four items make 176 pixels and scroll.
        /// </summary>
        private static void RenderMaterialIcons(IReadOnlyList<ResourceRequirement> requirements)
        {
            GameObject viewport = MaterialImage("AwakeningMaterials", _panel.transform,
                new Vector2(110f, -70f), new Vector2(410f, 125f), null, true);
            viewport.GetComponent<Image>().color = new Color(0.025f, 0.03f, 0.035f, 0.65f);
            viewport.AddComponent<RectMask2D>();
            ScrollRect scroll = viewport.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 100f;
            scroll.inertia = false;
            scroll.viewport = viewport.GetComponent<RectTransform>();
            GameObject content = new GameObject("MaterialRows", typeof(RectTransform));
            content.transform.SetParent(viewport.transform, false);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            contentRect.anchorMin = new Vector2(0f, 1f);
            contentRect.anchorMax = Vector2.one;
            contentRect.pivot = new Vector2(0.5f, 1f);
            contentRect.sizeDelta = new Vector2(0f, Mathf.Max(145f, requirements.Count * 44f));
            contentRect.anchoredPosition = Vector2.zero;
            scroll.content = contentRect;
            DynamicObjects.Add(viewport);
            if (requirements.Count == 0)
            {
                MaterialText("No materials required.", content.transform, new Vector2(0f,-25f), 17, Color.white, 390f, 40f);
                return;
            }
            for (int i = 0; i < requirements.Count; i++)
            {
                ResourceRequirement requirement = requirements[i];
                // Rows are laid out from the top: row 0 at -24, row 1 at -68, row 2 at -112.
                float y = -24f - i * 44f;
                Sprite sprite = AwakeningRequirementService.GetItemIcon(requirement.PrefabName);
                MaterialImage("Material_" + requirement.PrefabName, content.transform, new Vector2(-175f, y),
                    new Vector2(32f, 32f), sprite, false, true).GetComponent<Image>().enabled = sprite != null;
                // A gray "?" takes the icon's place when the item has no sprite.
                if (sprite == null) MaterialText("?", content.transform, new Vector2(-175f, y),
                    20, Color.gray, 32f, 32f);
                int have = AwakeningRequirementService.GetPlayerItemCount(_player, requirement.PrefabName);
                // The divine light item uses its own display name; other prefabs are named by
                // AwakeningStonePolicy.
                string displayName = requirement.PrefabName == DivineLightItem.PrefabName ? DivineLightItem.DisplayName :
                    AwakeningStonePolicy.ItemName(requirement.PrefabName);
                // The count turns green once the player holds at least the required amount and red
                // while short.
                MaterialText(displayName + "   " + have + " / " + requirement.Amount, content.transform,
                    new Vector2(20f, y), 17, have >= requirement.Amount ? new Color(0.6f, 0.9f, 0.65f) : new Color(1f, 0.5f, 0.4f), 330f, 38f);
            }
        }

        /// <summary>
        /// Uses the same clamped page as the awakening browser, so the snapshot tracks the path
        /// that is on screen.
        /// </summary>
        private static string SnapshotPathId(PlayerClassData data)
        {
            IReadOnlyList<ClassProgressionPath> paths = GetAwakeningPaths(data);
            return paths.Count > 0 ? paths[Mathf.Clamp(_awakeningPage, 0, paths.Count - 1)].Id : null;
        }

        // Requirement values live in config and the player inventory changes without
        // another HECS UI event, so compare this lightweight snapshot periodically.
        private static string BuildMaterialSnapshot()
        {
            PlayerClassData data = ClassManager.Current;
            if (_player == null || data == null || data.BaseClass == BaseClass.None ||
                (!_respecConfirmationPending && data.CurrentStage == ClassStage.MythicPromotion)) return string.Empty;
            ClassStage next = data.CurrentStage + 1;
            List<string> values = new List<string>
            {
                WackyEpicMmoApi.GetLevel().ToString(),
                data.TrialKills.ToString(),
                ClassProgressionTasks.Experience(data).ToString()
            };
            IReadOnlyList<ResourceRequirement> materials = _respecConfirmationPending ?
                ClassRespecService.GetRequirements(data.CurrentStage) :
                AwakeningRequirementService.GetRequirements(next, SnapshotPathId(data));
            foreach (ResourceRequirement material in materials)
                values.Add(material.PrefabName + ":" + material.Amount + ":" + AwakeningRequirementService.GetPlayerItemCount(_player, material.PrefabName));
            return string.Join("|", values);
        }

        /// <summary>
        /// Uses unscaled time, so polling goes on while game time is paused, and builds a snapshot
        /// at most every half second; it redraws only when the string changes.
        /// </summary>
        private static void CheckMaterialChanges()
        {
            if (Time.unscaledTime < _nextMaterialCheck) return;
            _nextMaterialCheck = Time.unscaledTime + 0.5f;
            string snapshot = BuildMaterialSnapshot();
            if (snapshot == _materialSnapshot) return;
            _materialSnapshot = snapshot;
            Refresh();
        }
    }
    /// <summary>
    /// Replaces a button's ButtonSfx click sounds with a single call to one sound component's
    /// OnClick method; Bind runs its work only once per component.
    /// </summary>
    internal sealed class AltarButtonSound : MonoBehaviour
    {
        private MonoBehaviour _source;
        private MethodInfo _click;
        private bool _bound;

        public void Bind(Button button)
        {
            if (_bound)
                return;
            _bound = true;
            // Click listeners saved on the button that point at a ButtonSfx component are switched
            // off rather than removed.
            for (int i = 0; i < button.onClick.GetPersistentEventCount(); i++)
            {
                var target = button.onClick.GetPersistentTarget(i);
                if (target?.GetType().Name == "ButtonSfx")
                    button.onClick.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
            }
            foreach (var sound in button.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (sound.GetType().Name != "ButtonSfx")
                    continue;
                var method = sound.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                    continue;
                var listener = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), sound, method);
                // The delegate is created again from the same target and method, so it compares
                // equal to a matching listener added from code and removes it.
                button.onClick.RemoveListener(listener);
                sound.enabled = false;
                // Only the first sound component found is kept to play clicks; all found ones are
                // disabled.
                if (_source == null)
                {
                    _source = sound;
                    _click = method;
                }
            }
            if (_source != null)
                button.onClick.AddListener(Play);
        }

        /// <summary>
        /// Frame of the last played click, so the sound plays at most once per frame even if the
        /// listener fires twice.
        /// </summary>
        private int _lastFrame = -1;
        private void Play()
        {
            if (_lastFrame == Time.frameCount || _source == null)
                return;
            _lastFrame = Time.frameCount;
            try { _click?.Invoke(_source, null); }
            catch (Exception ex) { ElteVikPlugin.Log.LogWarning("Altar click sound failed: " + ex.Message); }
        }
    }
    /// <summary>
    /// Keeps the panel at its design scale times the game's GUI scale, checked on enable, on each
    /// Apply call, and at most every quarter second from Update.
    /// </summary>
    public sealed class AltarGuiScale : MonoBehaviour
    {
        private Vector3 _designScale;
        private bool _initialized;
        private float _nextCheck;
        private static MethodInfo _getFloat;
        private static bool _resolved;

        /// <summary>
        /// The PlatformPrefs.GetFloat lookup by reflection runs once; _resolved is set first, so a
        /// failed search is not repeated and PlayerPrefs is used from then on.
        /// </summary>
        private static float ReadGuiScale()
        {
            if (!_resolved)
            {
                _resolved = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type;
                    try { type = assembly.GetTypes().FirstOrDefault(t => t.Name == "PlatformPrefs"); }
                    catch (ReflectionTypeLoadException ex) { type = ex.Types.FirstOrDefault(t => t?.Name == "PlatformPrefs"); }
                    if (type == null)
                        continue;
                    _getFloat = type.GetMethod("GetFloat",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                        null, new[] { typeof(string), typeof(float) }, null);
                    if (_getFloat != null)
                        break;
                }
                if (_getFloat == null)
                    ElteVikPlugin.Log.LogWarning("PlatformPrefs.GetFloat was not found; using legacy GUI Scale preference.");
            }
            return _getFloat != null
                ? Convert.ToSingle(_getFloat.Invoke(null, new object[] { "GuiScale", 1f }))
                : PlayerPrefs.GetFloat("GuiScale", 1f);
        }

        private void OnEnable() { Apply(); }
        public void Apply()
        {
            // The scale the panel has on the first Apply becomes the design scale, so later
            // scaling never builds on a scale already applied.
            if (!_initialized)
            {
                _designScale = transform.localScale;
                _initialized = true;
            }
            float guiScale = ReadGuiScale();
            // A GUI scale that is NaN, infinite, zero or negative is treated as 1.
            if (float.IsNaN(guiScale) || float.IsInfinity(guiScale) || guiScale <= 0f)
                guiScale = 1f;
            Vector3 target = _designScale * guiScale;
            // With BetterUiCompatibility loaded, the scale also includes its screen factor
            // relative to the parent, and the panel is centered on screen.
            if (BetterUiCompatibility.IsLoaded && transform.parent != null)
            {
                target = Vector3.Scale(_designScale,
                    BetterUiCompatibility.ScaleInParent(transform.parent, guiScale * BetterUiCompatibility.ScreenScale));
                BetterUiCompatibility.CenterOnScreen((RectTransform)transform);
            }
            // Assigned only when it differs, so the periodic check makes no change when the scale
            // is unchanged.
            if (transform.localScale != target)
                transform.localScale = target;
            _nextCheck = Time.unscaledTime + 0.25f;
        }

        private void Update()
        {
            if (Time.unscaledTime >= _nextCheck)
                Apply();
        }
    }
}
