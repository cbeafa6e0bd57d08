// Stand-in for the game's own classes, which are not on these machines: the player, its inventory and
// the game's part of the Release command.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public bool isLocalPlayer;

    public InventorySystem InventorySystem = new InventorySystem();

    // Takes count of the item (at most what is there) out of the player's slot, where the slot holds it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CmdReleaseItem(FirstPersonController player, string itemID, int slot, int count, Vector3 position)
    {
        List<InventorySystem.InventoryEntry> entries = player.InventorySystem.InventoryEntries;
        if (slot >= 0 && slot < entries.Count && entries[slot].itemID == itemID)
        {
            entries[slot].count -= Math.Min(count, entries[slot].count);
        }
    }
}

public class InventorySystem
{
    public List<InventoryEntry> InventoryEntries = new List<InventoryEntry>();

    public class InventoryEntry
    {
        public string itemID;
        public int count;
    }
}
