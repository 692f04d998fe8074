/*
 * The menu: the categories of modules that the plug-in offers, and the panel of buttons built from
 * them beside the left hand, one button per module, pressed by touch through ButtonInteractor.
 * Plugin passes Unity's Start and Update here; Start also starts the rich presence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Pelrotro.Components;
using Pelrotro.Libraries;

namespace Pelrotro.Management
{
    public class Module
    {
        public string title;
        public bool toggleable;
        public bool toggled;
        public Action action;
        public Action disableAction;
    }

    public class Category
    {
        public string title;
        public Module[] buttons;
    }

    public static class Menu
    {
        public static Category[] categories =
        {
            new Category
            {
                title = "Settings",
                buttons = new[]
                {
                    new Module { title = "Enabled Mods HUD", toggleable = true, action = HUD.EnableHUD, disableAction = HUD.DisableHUD },
                    new Module { title = "Save Enabled Modules", action = SaveLoadModules.SaveEnabledModules },
                    new Module { title = "Load Saved Modules", action = SaveLoadModules.LoadSavedModules },
                },
            },
        };

        /// <summary>
        /// The panel: one child object per category, each holding one Button per module.
        /// </summary>
        public static GameObject menu;

        private static GameObject leftHand;
        /// <summary>
        /// The labels of toggleable modules, rewritten each frame since loading can flip them too.
        /// </summary>
        private static readonly Dictionary<Text, Module> toggleLabels = new Dictionary<Text, Module>();

        public static void Start()
        {
            DiscordRPC.Init();
            leftHand = GameObject.Find("LeftHandTriggerCollider");

            menu = new GameObject("PelrotroMenu");
            UnityEngine.Object.DontDestroyOnLoad(menu);
            Canvas canvas = menu.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = Camera.main;
            menu.AddComponent<CanvasScaler>().dynamicPixelsPerUnit = 100f;
            menu.AddComponent<GraphicRaycaster>();
            menu.AddComponent<ButtonInteractor>();

            toggleLabels.Clear();
            for (int c = 0; c < categories.Length; c++)
            {
                GameObject category = new GameObject(categories[c].title);
                category.transform.SetParent(menu.transform, false);
                // Categories stand side by side, 0.25 apart.
                category.transform.localPosition = new Vector3(c * 0.25f, 0f, 0f);

                for (int b = 0; b < categories[c].buttons.Length; b++)
                {
                    Module module = categories[c].buttons[b];
                    GameObject buttonObj = new GameObject(module.title);
                    buttonObj.transform.SetParent(category.transform, false);
                    // Buttons are 0.05 apart, more than twice the 0.02 touch distance, so a touch
                    // reaches one button. The scale makes the 200 by 40 label 0.2 by 0.04 units.
                    buttonObj.transform.localPosition = new Vector3(0f, -b * 0.05f, 0f);
                    buttonObj.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

                    Text label = buttonObj.AddComponent<Text>();
                    label.font = NotificationLib.verdanaBold;
                    label.fontSize = 16;
                    label.alignment = TextAnchor.MiddleCenter;
                    label.color = Color.white;
                    label.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 40);
                    label.text = module.title;
                    if (module.toggleable)
                        toggleLabels[label] = module;

                    buttonObj.AddComponent<Button>().onClick.AddListener(() => Press(module));
                }
            }
        }

        /// <summary>
        /// Keeps the panel 0.1 to the right of the left hand, beyond its touch, so the right hand
        /// presses the buttons, and shows on each toggleable module's label whether it is on.
        /// </summary>
        public static void Update()
        {
            menu.transform.position = leftHand.transform.position + new Vector3(0.1f, 0f, 0f);

            foreach (KeyValuePair<Text, Module> label in toggleLabels)
                label.Key.text = $"{label.Value.title} [{(label.Value.toggled ? "ON" : "OFF")}]";
        }

        /// <summary>
        /// A toggleable module flips, then runs action when it turns on and disableAction when it
        /// turns off, as LoadSavedModules does; any other module runs action.
        /// </summary>
        private static void Press(Module module)
        {
            if (module.toggleable)
            {
                module.toggled = !module.toggled;
                (module.toggled ? module.action : module.disableAction)?.Invoke();
            }
            else
            {
                module.action?.Invoke();
            }
        }
    }
}
