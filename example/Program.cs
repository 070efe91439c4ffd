// The host's part and no more: the loader creates the plug-in on its manager object (so Awake
// runs), then the game finishes loading content. The first argument, if any, is the loader's
// config folder.
using System;
using BepInEx;
using QualaRen;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

if (args.Length > 0)
{
    Paths.ConfigPath = args[0];
}
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Main>();
GameHost.FinishContentLoad();

Console.WriteLine("Config file: " + Main.config.ConfigFilePath);
foreach (var item in ItemCatalog.allItemDefs)
{
    Console.WriteLine($"{Language.GetString(item.nameToken)} ({item.deprecatedTier}): {Language.GetString(item.pickupToken)}");
}
