/*
 * Sets a chat-app rich presence status with no compile-time reference to the client library. The
 * library is embedded as a resource, loaded into memory as an assembly, and its client, presence,
 * assets and timestamp types are built and connected entirely through reflection. Any failure
 * along the way, such as a missing resource or a member that can't be found, is caught and logged,
 * so the rest of the plugin keeps running.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Pelrotro.Components
{
    public class DiscordRPC
    {
        private static Assembly rpcAssembly;

        public static void Init()
        {
            try
            {
                Debug.Log("Loaded Successfully.");

                // This must match the resource's manifest name exactly, including the namespace
                // prefix.
                byte[] dllBytes = LoadEmbeddedResource("Pelrotro.Components.Discord.dll");
                rpcAssembly = Assembly.Load(dllBytes);

                Type clientType = rpcAssembly.GetType("DiscordRPC.DiscordRpcClient");
                // Uses the client constructor that takes a single string argument.
                object client = Activator.CreateInstance(clientType, "YOUR_DISCORD_APPLICATION_ID");
                // Initialize runs before SetPresence, which sends the built presence.
                clientType.GetMethod("Initialize").Invoke(client, null);


                Type presenceType = rpcAssembly.GetType("DiscordRPC.RichPresence");
                object presence = Activator.CreateInstance(presenceType);
                presenceType.GetProperty("Details").SetValue(presence, "Currently Using Pelrotro Menu 8.0.0");
                presenceType.GetProperty("State").SetValue(presence, "discord.gg/examplemenu");

                Type assetsType = rpcAssembly.GetType("DiscordRPC.Assets");
                object assets = Activator.CreateInstance(assetsType);
                assetsType.GetProperty("LargeImageKey").SetValue(assets, "untitled");
                assetsType.GetProperty("LargeImageText").SetValue(assets, "menudev");
                // The assets object is filled in before it is attached to the presence, which then
                // carries both image fields.
                presenceType.GetProperty("Assets").SetValue(presence, assets);

                object timestamps = Activator.CreateInstance(rpcAssembly.GetType("DiscordRPC.Timestamps"));
                // Start is set to the current UTC time, so the status shows time elapsed since
                // Init ran.
                timestamps.GetType().GetProperty("Start").SetValue(timestamps, DateTime.UtcNow);
                presenceType.GetProperty("Timestamps").SetValue(presence, timestamps);

                clientType.GetMethod("SetPresence").Invoke(client, new object[] { presence });
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Copies the whole resource into a byte array. A missing resource throws, and Init's catch
        /// turns that into a log entry.
        /// </summary>
        private static byte[] LoadEmbeddedResource(string resourceName)
        {
            using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new ArgumentException($"Resource '{resourceName}' not found.");
                }
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
