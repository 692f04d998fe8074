/*
 * Shows a world-space text panel fixed to the main camera that lists every toggled module from
 * Menu.categories, each line in a shifting rainbow color. A companion class saves that set of
 * modules to a text file and restores it later. HUD keeps one persistent instance: the first
 * EnableHUD call creates it and Awake builds the panel, later calls rebuild the panel, and
 * DisableHUD tears the panel down and deactivates the object. Restoring matches modules by title
 * and runs each module's action or disableAction, so module behavior follows its toggled flag.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Pelrotro.Libraries;
using Pelrotro.Management;

namespace Pelrotro.Components
{
    public class HUD : MonoBehaviour
    {
        private GameObject hudParent;
        private GameObject hudCanvasObj;
        private Text modsText;
        private Camera mainCamera;
        /// <summary>
        /// Stops CreateHUD from building twice and keeps Update from writing to UI that has been
        /// destroyed.
        /// </summary>
        private bool hasInitialized = false;

        private static HUD instance;

        /// <summary>
        /// On the first call AddComponent runs Awake at once, which registers the instance and
        /// builds the panel. On later calls the panel is rebuilt and the object reactivated,
        /// because DisableHUD deactivated it.
        /// </summary>
        public static void EnableHUD()
        {
            if (instance == null)
            {
                var go = new GameObject("EnabledModsHUD");
                instance = go.AddComponent<HUD>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            else
            {
                instance.CreateHUD();
                instance.gameObject.SetActive(true);
                instance.enabled = true;
            }
        }

        public static void DisableHUD()
        {
            if (instance != null)
            {
                instance.DestroyHUD();
            }
        }

        /// <summary>
        /// A second HUD component destroys its own object, so only one panel ever exists.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            CreateHUD();
        }

        private void CreateHUD()
        {
            if (hasInitialized)
                return;

            mainCamera = Camera.main;
            // If there is no main camera yet, hasInitialized stays false, so a later EnableHUD
            // call can try again.
            if (mainCamera == null)
            {
                Debug.LogError("Main camera not found. EnabledModsHUD initialization aborted.");
                return;
            }

            hudParent = new GameObject("EnabledModsHUD_Parent");
            // Passing false keeps local coordinates, so the panel sits 0.3 right, 0.2 down and 0.7
            // ahead of the camera and moves with the view.
            hudParent.transform.SetParent(mainCamera.transform, false);
            hudParent.transform.localPosition = new Vector3(0.3f, -0.2f, 0.7f);
            hudParent.transform.localEulerAngles = Vector3.zero;

            hudCanvasObj = new GameObject("EnabledModsHUD_Canvas");
            hudCanvasObj.transform.SetParent(hudParent.transform, false);
            Canvas canvas = hudCanvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = mainCamera;
            CanvasScaler scaler = hudCanvasObj.AddComponent<CanvasScaler>();
            scaler.dynamicPixelsPerUnit = 100f;
            hudCanvasObj.AddComponent<GraphicRaycaster>();

            // At 0.005 scale the 400 by 300 text rect becomes a 2 by 1.5 unit area in the camera's
            // space.
            hudCanvasObj.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

            GameObject textObj = new GameObject("EnabledModsText");
            textObj.transform.SetParent(hudCanvasObj.transform, false);
            modsText = textObj.AddComponent<Text>();
            modsText.font = NotificationLib.verdanaBold;
            modsText.fontSize = 16;
            modsText.alignment = TextAnchor.UpperRight;
            modsText.color = Color.white;

            RectTransform rt = modsText.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(400, 300);

            // Anchoring and pivoting at the top right pins the text's upper-right corner to the
            // canvas center, so with right alignment the lines extend left and down.
            rt.anchorMin = new Vector2(1, 1);
            rt.anchorMax = new Vector2(1, 1);
            rt.pivot = new Vector2(1, 1);
            rt.anchoredPosition = Vector2.zero;

            hasInitialized = true;
        }

        private void DestroyHUD()
        {
            // Cleared first so Update stops writing to the text that is about to be destroyed.
            hasInitialized = false;

            if (hudParent != null)
                UnityEngine.Object.Destroy(hudParent);
            if (hudCanvasObj != null)
                UnityEngine.Object.Destroy(hudCanvasObj);
            if (modsText != null)
                UnityEngine.Object.Destroy(modsText);

            hudParent = null;
            hudCanvasObj = null;
            modsText = null;

            // Deactivating the object also stops Update. EnableHUD turns it back on.
            this.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!hasInitialized)
                return;

            UpdateEnabledModules();
        }

        private Color RainbowColor(float t)
        {
            // Repeat wraps the hue into the range 0 to 1, e.g. t = 1.3 gives hue 0.3 at full
            // saturation and brightness.
            float wrapped = Mathf.Repeat(t, 1f);
            return Color.HSVToRGB(wrapped, 1f, 1f);
        }

        private void UpdateEnabledModules()
        {
            string[] enabledModules = Menu.categories
                .SelectMany(cat => cat.buttons)
                .Where(mod => mod.toggleable && mod.toggled)
                .Select(mod => mod.title)
                .ToArray();

            string info = "<b>Enabled Modules:</b>\n";

            if (enabledModules.Length > 0)
            {
                for (int i = 0; i < enabledModules.Length; i++)
                {
                    // The hue advances 0.2 per second, so a full cycle takes 5 seconds, and each
                    // line is 0.15 further along. E.g. at 2 s the third line (i = 2) gets 0.4 +
                    // 0.3 = 0.7.
                    float offset = (Time.time * 0.2f) + (i * 0.15f);
                    Color col = RainbowColor(offset);
                    string hex = ColorUtility.ToHtmlStringRGB(col);

                    // The whole string is rebuilt every frame, and the rich-text color tags are
                    // rendered by the Text component.
                    info += $"<color=#{hex}>{enabledModules[i]}</color>\n";
                }
            }
            else
            {
                Color col = RainbowColor(Time.time * 0.2f);
                string hex = ColorUtility.ToHtmlStringRGB(col);
                info += $"<color=#{hex}>None</color>";
            }

            if (modsText != null)
                modsText.text = info;
        }
    }

    public class SaveLoadModules
    {
        /// <summary>
        /// The file holds one module title per line.
        /// </summary>
        private static readonly string filePath = System.IO.Path.Combine(Application.persistentDataPath, "enabled_modules.txt");

        public static void SaveEnabledModules()
        {
            try
            {
                string[] enabledModules = Menu.categories
                    .SelectMany(cat => cat.buttons)
                    .Where(mod => mod.toggleable && mod.toggled)
                    .Select(mod => mod.title)
                    .ToArray();

                // Overwrites the whole file, so modules saved earlier but now off are dropped.
                System.IO.File.WriteAllLines(filePath, enabledModules);
                NotificationLib.SendNotification("<color=green>Enabled modules saved.</color>");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error saving modules: {ex.Message}");
                NotificationLib.SendNotification("<color=red>Error saving modules.</color>");
            }
        }

        public static void LoadSavedModules()
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    NotificationLib.SendNotification("<color=red>No saved modules found.</color>");
                    return;
                }

                string[] savedModules = System.IO.File.ReadAllLines(filePath);

                // Toggleable modules missing from the file are turned off, so loading restores
                // exactly the saved set instead of adding to the current one.
                foreach (Module mod in Menu.categories.SelectMany(cat => cat.buttons))
                {
                    if (!mod.toggleable)
                        continue;

                    // Match is exact and case-sensitive. A module whose title is not in the file
                    // counts as not saved, and modules sharing a title get the same state.
                    bool shouldBeEnabled = savedModules.Contains(mod.title);

                    // State changes only where it differs, so actions are not run again for
                    // modules that are already correct.
                    if (shouldBeEnabled && !mod.toggled)
                    {
                        mod.toggled = true;
                        mod.action?.Invoke();
                    }
                    else if (!shouldBeEnabled && mod.toggled)
                    {
                        mod.toggled = false;
                        mod.disableAction?.Invoke();
                    }
                }

                NotificationLib.SendNotification("<color=green>Saved modules loaded.</color>");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Error loading modules: {ex.Message}");
                NotificationLib.SendNotification("<color=red>Error loading modules.</color>");
            }
        }
    }
}
