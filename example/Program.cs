// Does the host's part: BepInEx loads the plug-in, then the local player presses Release on slot 0.
using System;
using StonewardsDropFullStack;
using UnityEngine;

var host = new GameObject();
DropFullStackPlugin plugin = host.AddComponent<DropFullStackPlugin>();
FirstPersonController player = host.AddComponent<FirstPersonController>();
player.isLocalPlayer = true;
// Slot 0 holds a stack of 12 stone, which is what gets released; the wood in slot 1 stays as it
// is.
player.InventorySystem.InventoryEntries.Add(new InventorySystem.InventoryEntry { itemID = "stone", count = 12 });
player.InventorySystem.InventoryEntries.Add(new InventorySystem.InventoryEntry { itemID = "wood", count = 5 });

PrintSlot("before Release");
// Asks to release 1 stone from slot 0; with the plug-in loaded and enabled, the tests show the
// whole stack goes, so slot 0 then reads 0.
player.CmdReleaseItem(player, "stone", 0, 1, new Vector3());
host.SendMessage("Update");
PrintSlot("after Release");
// Destroying the plug-in unloads it and takes its patch off CmdReleaseItem.
UnityEngine.Object.Destroy(plugin);

void PrintSlot(string when)
{
    InventorySystem.InventoryEntry entry = player.InventorySystem.InventoryEntries[0];
    Console.WriteLine("Slot 0 " + when + ": " + entry.count + " " + entry.itemID);
}
