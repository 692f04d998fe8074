/*
 * Does the game's part for a try of the plug-in: builds what the game's scene holds (a main camera
 * and the two hands), loads the plug-in as the mod loader does, and runs frames at about 60 a
 * second. Each argument is the title of a menu button: the right hand touches it for a frame, then
 * half a second runs, and what each active Text shows is printed, since the stand-in engine draws
 * nothing. At the end the plug-in is disabled.
 */
using System;
using System.Linq;
using System.Threading;
using Pelrotro.Initialization;
using Pelrotro.Management;
using UnityEngine;
using UnityEngine.UI;

new GameObject("Main Camera").AddComponent<Camera>();
GameObject leftHand = new GameObject("LeftHandTriggerCollider");
leftHand.transform.position = new Vector3(-0.2f, 1f, 0.3f);
GameObject rightHand = new GameObject("RightHandTriggerCollider");
rightHand.transform.position = new Vector3(0.2f, 1f, 0.3f);

Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Run(1f);

foreach (string title in args)
{
    Button button = Menu.menu.GetComponentsInChildren<Button>().FirstOrDefault(b => b.gameObject.name == title);
    if (button == null)
    {
        Console.WriteLine($"No menu button is called \"{title}\".");
        continue;
    }

    Vector3 rest = rightHand.transform.position;
    rightHand.transform.position = button.transform.position;
    Run(1f / 60f);
    rightHand.transform.position = rest;
    Run(0.5f);

    Console.WriteLine($"--- after touching \"{title}\", the texts show:");
    foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        Console.WriteLine("  " + text.text.TrimEnd().Replace("\n", "\n  "));
}

plugin.enabled = false;

// Runs frames of 1/60 s, in about real time, for the given seconds.
static void Run(float seconds)
{
    for (float time = 0f; time < seconds; time += 1f / 60f)
    {
        Engine.Frame();
        Thread.Sleep(16);
    }
}
