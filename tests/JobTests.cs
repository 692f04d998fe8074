/*
 * One test a job of the plug-in, driven as the game drives it: the plug-in on a GameObject, frames
 * of the stand-in engine, and the right hand touching menu buttons. Then the rules the jobs rest on.
 * The engine, Menu and HUD hold static state, so the tests run one at a time and each starts from
 * an empty scene, with every module off and no saved file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using HarmonyLib;
using Pelrotro.Components;
using Pelrotro.Initialization;
using Pelrotro.Libraries;
using Pelrotro.Management;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelrotro.Tests
{
    public class JobTests
    {
        /// <summary>
        /// One title per line, as the save test checks, kept in the persistent folder that outlives
        /// Engine.Clear, so each test deletes it.
        /// </summary>
        static readonly string savedFile = Path.Combine(Application.persistentDataPath, "enabled_modules.txt");
        readonly GameObject rightHand;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public JobTests()
        {
            // Clear destroys root objects and, through Kill, their children, but it leaves
            // Time.time, the modules and the saved file as they were.
            Engine.Clear();
            // A frame with nothing in it moves time past the touch cooldown of the last test.
            Engine.Frame(1f);
            // The toggled flags live in the static Menu.categories, so they survive the scene
            // being cleared.
            foreach (Module module in Menu.categories.SelectMany(c => c.buttons))
                module.toggled = false;
            File.Delete(savedFile);

            // Menu.Start looks these up: Camera.main for its canvas and the left hand by name, so
            // they must exist before the plug-in starts.
            new GameObject("Main Camera").AddComponent<UnityEngine.Camera>();
            new GameObject("LeftHandTriggerCollider").transform.position = new Vector3(-0.2f, 1f, 0.3f);
            rightHand = new GameObject("RightHandTriggerCollider");
            rightHand.transform.position = new Vector3(0.2f, 1f, 0.3f);
        }

        /// <summary>
        /// AddComponent runs Awake and OnEnable at once, so the plug-in is enabled before this
        /// returns.
        /// </summary>
        static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

        /// <summary>
        /// Loads the plug-in and runs the frames in which the menu and its interactor start.
        /// </summary>
        static void StartPlugin()
        {
            // Engine.Frame walks a snapshot of the objects taken when the frame begins, so
            // anything built during the first frame only gets its Start and Update in the second
            // one.
            LoadPlugin();
            Engine.Frame();
            Engine.Frame();
        }

        /// <summary>
        /// Single throws on zero or on several matches, so module titles must be unique across all
        /// categories.
        /// </summary>
        static Module Module(string title) => Menu.categories.SelectMany(c => c.buttons).Single(m => m.title == title);

        /// <summary>
        /// Only texts on active objects count, including the notification texts and the labels that
        /// Menu.Update rewrites.
        /// </summary>
        static string[] Texts() => UnityEngine.Object.FindObjectsOfType<Text>().Select(t => t.text).ToArray();

        /// <summary>
        /// The right hand rests on the button for some frames of 1/60 s, then goes back, and the
        /// touch cooldown runs out.
        /// </summary>
        void Touch(string title, int frames = 1)
        {
            Vector3 rest = rightHand.transform.position;
            // The stub's world position is the sum of the local positions. For example, the menu
            // sits at the left hand plus 0.1, at (-0.1, 1, 0.3), so "Save Enabled Modules" (b = 1)
            // is at (-0.1, 0.95, 0.3).
            rightHand.transform.position = Menu.menu.GetComponentsInChildren<Button>().Single(b => b.gameObject.name == title).transform.position;
            for (int i = 0; i < frames; i++)
                Engine.Frame();
            rightHand.transform.position = rest;
            // Update runs before Time.time moves on, so this frame sees the hand back at rest.
            Engine.Frame(0.25f);
        }

        [Fact]
        public void PluginPatchesWhenEnabledAndUnpatchesWhenDisabled()
        {
            Plugin plugin = LoadPlugin();
            Assert.True(HarmonyPatches.patched);

            // The stub's enabled setter calls OnDisable at once on an active object, so patched
            // can be checked on the next line.
            plugin.enabled = false;
            Assert.False(HarmonyPatches.patched);
        }

        [Fact]
        public void MenuHasAButtonPerModuleAndATouchTogglesOncePerCooldown()
        {
            StartPlugin();
            // Enumerating a Transform gives its direct children in creation order, which here
            // means one per category.
            Transform[] categories = Menu.menu.transform.Cast<Transform>().ToArray();
            Assert.Equal(Menu.categories.Select(c => c.buttons.Length), categories.Select(c => c.GetComponentsInChildren<Button>().Length));
            Module hud = Module("Enabled Mods HUD");

            // Held for 10 frames, within the cooldown, the touch presses once.
            Touch("Enabled Mods HUD", 10);
            Assert.True(hud.toggled);
            Assert.Contains("Enabled Mods HUD [ON]", Texts());

            // A touch of one frame after the cooldown flips the module back off.
            Touch("Enabled Mods HUD");
            Assert.False(hud.toggled);
        }

        [Fact]
        public void HudListsTheModulesThatAreOnOrNone()
        {
            StartPlugin();
            Touch("Enabled Mods HUD");
            // The six hex digits come from ColorUtility.ToHtmlStringRGB. Each module that is on
            // gets its own colored line, and there is a trailing newline.
            Assert.Matches(@"^<b>Enabled Modules:</b>\n<color=#[0-9A-F]{6}>Enabled Mods HUD</color>\n$", GameObject.Find("EnabledModsText").GetComponent<Text>().text);

            Touch("Enabled Mods HUD");
            Assert.Null(GameObject.Find("EnabledModsText"));

            // This calls EnableHUD directly while the module is off, so no module is on and the
            // list shows None.
            HUD.EnableHUD();
            Engine.Frame();
            Assert.Matches("<color=#[0-9A-F]{6}>None</color>$", GameObject.Find("EnabledModsText").GetComponent<Text>().text);
        }

        [Fact]
        public void LoadRestoresExactlyTheSavedSet()
        {
            StartPlugin();
            Module hud = Module("Enabled Mods HUD");
            // With no saved file, loading only sends a red notification and turns nothing on.
            Touch("Load Saved Modules");
            Assert.Contains("<color=red>No saved modules found.</color>", Texts());
            Assert.False(hud.toggled);

            Touch("Enabled Mods HUD");
            Touch("Save Enabled Modules");
            Assert.Equal(new[] { "Enabled Mods HUD" }, File.ReadAllLines(savedFile));
            Assert.Contains("<color=green>Enabled modules saved.</color>", Texts());

            Touch("Enabled Mods HUD");
            Assert.Null(GameObject.Find("EnabledModsText"));
            Touch("Load Saved Modules");
            Assert.True(hud.toggled);
            Assert.NotNull(GameObject.Find("EnabledModsText"));

            // An empty file is a saved empty set, not a missing file, so loading turns the HUD
            // module off and its text goes.
            File.WriteAllLines(savedFile, new string[0]);
            Touch("Load Saved Modules");
            Assert.False(hud.toggled);
            Assert.Null(GameObject.Find("EnabledModsText"));
        }

        [Fact]
        public void NotificationIsShownForAFewSeconds()
        {
            // No plug-in is loaded, but the constructor's camera is enough for the notification
            // canvas.
            NotificationLib.SendNotification("<b>Hello</b>");
            Assert.Contains("<b>Hello</b>", Texts());

            // Destroy was queued at Time.time plus 3. This frame moves time exactly that far, and
            // the doomed check uses less than or equal, so the canvas goes now.
            Engine.Frame(3f);
            Assert.DoesNotContain("<b>Hello</b>", Texts());
        }

        [Fact]
        public async Task MenuStartSendsTheRichPresence()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The script and this process both get the same new folder as XDG_RUNTIME_DIR, so the
            // plug-in looks for its IPC socket where the script listens.
            ProcessStartInfo start = new ProcessStartInfo("python3", $"\"{Path.Combine(SourceFolder(), "stubs", "discord-ipc.py")}\"") { RedirectStandardOutput = true };
            start.Environment["XDG_RUNTIME_DIR"] = folder;
            using Process chatApp = Process.Start(start);
            try
            {
                // The test waits for this line so the socket exists before the menu starts.
                Assert.StartsWith("listening", chatApp.StandardOutput.ReadLine());
                Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", folder);
                StartPlugin();

                // WaitAsync throws a TimeoutException if no command arrives within 20 seconds.
                string command = await chatApp.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20));
                Assert.Contains("\"cmd\": \"SET_ACTIVITY\"", command);
                Assert.Contains("\"details\": \"Currently Using Pelrotro Menu 8.0.0\"", command);
                Assert.Contains("\"state\": \"discord.gg/examplemenu\"", command);
            }
            finally
            {
                // Killing the script in finally stops it outliving a failed assertion.
                chatApp.Kill();
            }
        }

        /// <summary>
        /// CallerFilePath gives this file's path at compile time, and going up two directories from
        /// tests/JobTests.cs reaches the folder that holds stubs/.
        /// </summary>
        static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string path = "") => Path.GetDirectoryName(Path.GetDirectoryName(path));

        [Fact]
        public void SoundIsDownloadedThenCachedAndAMissingOneIsNull()
        {
            string source = Directory.CreateTempSubdirectory().FullName;
            // Removing the cached copy makes the first load download.
            File.Delete(Path.Combine(AudioPlayer.GetSoundsDirectory(), "beep.wav"));
            // Half a second of 8 kHz, 8-bit mono sound: 8000 bytes a second, 4000 bytes of data.
            byte[] wav = new byte[44 + 4000];
            "RIFF"u8.CopyTo(wav);
            "WAVEfmt "u8.CopyTo(wav.AsSpan(8));
            // The fmt chunk starts at 12, so its size is at 16 and its byte rate at 28 (12 + 16).
            // The stub's decoder reads 8000 there, steps to 12 + 8 + 16 = 36, finds data of size
            // 4000, and gives a length of 4000 / 8000 = 0.5.
            BitConverter.GetBytes(16).CopyTo(wav, 16);
            BitConverter.GetBytes(8000).CopyTo(wav, 28);
            "data"u8.CopyTo(wav.AsSpan(36));
            BitConverter.GetBytes(4000).CopyTo(wav, 40);
            File.WriteAllBytes(Path.Combine(source, "beep.wav"), wav);

            // missing starts non-null, so Assert.Null proves the callback ran with null.
            AudioClip clip = null, missing = new AudioClip();
            AudioPlayer.LoadSoundFromURL("file://" + source + "/", "beep.wav", c => clip = c);
            AudioPlayer.LoadSoundFromURL("file://" + source + "/", "missing.wav", c => missing = c);
            // The loads run as coroutines that advance one step per frame.
            for (int i = 0; i < 5; i++)
                Engine.Frame();

            Assert.Equal(0.5f, clip.length);
            Assert.True(File.Exists(Path.Combine(AudioPlayer.GetSoundsDirectory(), "beep.wav")));
            Assert.Null(missing);

            AudioClip cached = null;
            AudioPlayer.LoadSoundFromFile("beep.wav", c => cached = c);
            // Same object, not just equal: the cached load hands back the clip already loaded.
            Assert.Same(clip, cached);

            // A download that ends in an error status leaves no file, so the next call downloads.
            File.Delete(Path.Combine(AudioPlayer.GetSoundsDirectory(), "tone.wav"));
            File.Copy(Path.Combine(source, "beep.wav"), Path.Combine(source, "tone.wav"));
            // Port 0 lets the system pick a free port, which LocalEndpoint then puts in the URL.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            Task.Run(() =>
            {
                using TcpClient client = server.AcceptTcpClient();
                client.GetStream().Read(new byte[4096]);
                // The 9-byte body still reaches the download handler, but the 404 status makes the
                // request a ProtocolError.
                client.GetStream().Write("HTTP/1.1 404 Not Found\r\nContent-Length: 9\r\nConnection: close\r\n\r\nNot Found"u8);
            });
            AudioClip failed = new AudioClip(), retried = null;
            AudioPlayer.LoadSoundFromURL($"http://{server.LocalEndpoint}/", "tone.wav", c => failed = c);
            for (int i = 0; i < 5; i++)
                Engine.Frame();
            server.Stop();
            // This only downloads again, and succeeds, if the failed request left no tone.wav in
            // the sounds folder.
            AudioPlayer.LoadSoundFromURL("file://" + source + "/", "tone.wav", c => retried = c);
            for (int i = 0; i < 5; i++)
                Engine.Frame();

            Assert.Null(failed);
            Assert.Equal(0.5f, retried.length);
        }

        [Fact]
        public void RigLibMapsPlayersAndRigsInsideARoomOnly()
        {
            Player self = new Player(true), other = new Player(false);
            VRRig offline = Rig(self), otherRig = Rig(other);
            offline.isOfflineVRRig = true;
            GorillaParent.instance.vrrigs.AddRange(new[] { offline, otherRig });
            PhotonNetwork.PlayerList = new[] { self, other };
            try
            {
                // Outside a room no rig counts, even with rigs and players set.
                Assert.Empty(RigLib.GetValidRigs());
                PhotonNetwork.InRoom = true;
                // The offline rig, which belongs to the local player, is left out.
                Assert.Equal(new[] { otherRig }, RigLib.GetValidRigs());

                Assert.Same(other, RigLib.GetPlayerFromRig(otherRig));
                Assert.Same(otherRig, RigLib.GetRigFromPlayer(other));
                // There is only one other player, so every random pick must be that player.
                for (int i = 0; i < 10; i++)
                    Assert.Same(other, RigLib.GetRandomPlayer(false));
                PhotonNetwork.PlayerList = new[] { self };
                // With only the local player left, there is nobody to pick and the result is null.
                Assert.Null(RigLib.GetRandomPlayer(false));

                Assert.False(RigLib.battleIsOnCooldown(otherRig));
                // A rig whose skin material is named "gorilla hit" counts as on cooldown.
                otherRig.mainSkin.material.name = "gorilla hit";
                Assert.True(RigLib.battleIsOnCooldown(otherRig));
            }
            finally
            {
                // These statics are untouched by Engine.Clear, so they are reset here for the next
                // test.
                GorillaParent.instance.vrrigs.Clear();
                PhotonNetwork.InRoom = false;
                PhotonNetwork.PlayerList = new Player[0];
            }
        }

        static VRRig Rig(Player player)
        {
            GameObject body = new GameObject("Rig");
            VRRig rig = body.AddComponent<VRRig>();
            // The explicit cast keeps one NetPlayer per Player, so Creator.GetPlayerRef() gives
            // back this same Player.
            rig.Creator = (NetPlayer)player;
            PhotonView view = body.AddComponent<PhotonView>();
            view.Owner = player;
            // photonView is private in VRRig, so Harmony's Traverse sets it by name.
            Traverse.Create(rig).Field("photonView").SetValue(view);
            rig.mainSkin = body.AddComponent<Renderer>();
            rig.mainSkin.material = new Material { name = "gorilla" };
            return rig;
        }

        [Fact]
        public void AudioTypeFollowsTheFileExtension()
        {
            // The extension comes back lower case and without the dot.
            Assert.Equal("mp3", AudioPlayer.GetFileExtension("Song.MP3"));
            Assert.Equal(AudioType.MPEG, AudioPlayer.GetAudioType("mp3"));
            Assert.Equal("", AudioPlayer.GetFileExtension("Song"));
            // A name with no extension gives an empty string, which maps to WAV.
            Assert.Equal(AudioType.WAV, AudioPlayer.GetAudioType(""));
        }
    }
}
