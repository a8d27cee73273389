// The start: does the host's part and no more. BepInEx's Chainloader loads the plugin DLL from the plugins folder, the
// game wakes its scene objects so the plugin's content registers, the game's holdings are printed, and the game quits.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

var gamePath = AppContext.BaseDirectory;
Chainloader.Initialize(gamePath);
File.Copy(Path.Combine(gamePath, "DragonRiders.dll"), Path.Combine(Paths.PluginPath, "DragonRiders.dll"), true);
Chainloader.Start();
foreach (var plugin in Chainloader.Plugins) Console.WriteLine($"Loaded plugin {plugin.Info.Name} {plugin.Info.Version} ({plugin.Info.GUID})");

new GameObject("_NetScene").AddComponent<ZNetScene>();
new GameObject("_ObjectDB").AddComponent<ObjectDB>();
Console.WriteLine($"ZNetScene holds {ZNetScene.instance.m_prefabs.Count} prefabs from the plugin, among them: " +
                  string.Join(", ", ZNetScene.instance.m_prefabs.Take(5).Select(p => p.name)));
Console.WriteLine($"ObjectDB holds {ObjectDB.instance.m_items.Count} items and {ObjectDB.instance.m_recipes.Count} recipes, among them: " +
                  string.Join(", ", ObjectDB.instance.m_recipes.Select(r => r.name)));
Console.WriteLine($"Tameable creatures: {ZNetScene.instance.m_prefabs.Count(p => p.GetComponent<Tameable>())}");
Console.WriteLine($"Config file: {Chainloader.Plugins[0].Config.ConfigFilePath}");

UnityEngine.Object.Destroy(Chainloader.ManagerObject);
Console.WriteLine("Quit: the plugin saved its config.");
