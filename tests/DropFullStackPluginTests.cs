/*
 * Drives the patched CmdReleaseItem through the plug-in's load, setting, unload and repeat rules,
 * judging each case by the count left in slot 0. The constructor captures the console, loads the
 * plug-in and adds a local player. Dispose destroys the plug-in so its patch is off before the
 * next test. Every case goes through Release, which resets the stack, calls the command and reads
 * the count back.
 */
using System;
using System.IO;
using System.Threading;
using HarmonyLib;
using StonewardsDropFullStack;
using UnityEngine;
using Xunit;

// One class, so the tests run one at a time: the patch and the pending drops are shared by the whole
// process. Each test loads the plug-in as the host does and destroys it at the end.
public sealed class DropFullStackPluginTests : IDisposable
{
    private readonly StringWriter _log = new StringWriter();
    private readonly GameObject _host = new GameObject();
    private readonly FirstPersonController _player;
    private DropFullStackPlugin _plugin;

    public DropFullStackPluginTests()
    {
        // Output is captured so that the load message the plug-in logs can be found in it.
        Console.SetOut(_log);
        _plugin = _host.AddComponent<DropFullStackPlugin>();
        _player = NewPlayer(true);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(_plugin);
    }

    [Fact]
    public void LoadBindsTheSettingPatchesReleaseAndLogs()
    {
        // Binding General/Enabled again returns the entry the plug-in already bound, so this false
        // default still reads the plug-in's true.
        Assert.True(_plugin.Config.Bind("General", "Enabled", false, "").Value);
        Assert.Contains(DropFullStackPlugin.PluginGuid, Harmony.GetPatchInfo(
            AccessTools.Method(typeof(FirstPersonController), "CmdReleaseItem")).Owners);
        Assert.Contains("Drop Full Stack 0.1.1 active (native Release action).", _log.ToString());
    }

    [Fact]
    public void ReleaseDropsTheWholeStack()
    {
        Assert.Equal(0, Release(_player, _player));
    }

    [Fact]
    public void DisabledSettingDropsOnlyTheRequestedCount()
    {
        // The same shared entry is switched off, so only the requested 1 of 12 goes and 11 are
        // left.
        _plugin.Config.Bind("General", "Enabled", true, "").Value = false;
        Assert.Equal(11, Release(_player, _player));
    }

    [Fact]
    public void UnloadRemovesThePatchAndForgetsPendingDrops()
    {
        Release(_player, _player);
        UnityEngine.Object.Destroy(_plugin);
        // Once the plug-in is unloaded only the requested item goes, and a fresh load drops the
        // whole stack again, so the drop made before unloading is not treated as a repeat.
        Assert.Equal(11, Release(_player, _player));

        _plugin = _host.AddComponent<DropFullStackPlugin>();
        Assert.Equal(0, Release(_player, _player));
    }

    [Theory]
    [InlineData(true, false, 1, 0)]
    [InlineData(false, true, 1, 0)]
    [InlineData(false, false, 1, 11)]
    [InlineData(true, true, 0, 12)]
    public void OnlyALocalPlayersPositiveRequestDropsTheStack(
        bool instanceLocal, bool playerLocal, int count, int left)
    {
        _player.isLocalPlayer = instanceLocal;
        Assert.Equal(left, Release(_player, NewPlayer(playerLocal), count));
    }

    [Fact]
    public void RepeatWithinFiveSecondsIsSkippedUnlessTheStackSizeDiffers()
    {
        Release(_player, _player);
        // An identical second release within the window is skipped and leaves all 12, but a stack
        // of 8 differs from 12, so it drops fully.
        Assert.Equal(12, Release(_player, _player));
        Assert.Equal(0, Release(_player, _player, 1, 8));
    }

    [Fact]
    public void RepeatAfterFiveSecondsIsDroppedAfresh()
    {
        Release(_player, _player);
        // 5100 ms clears the five-second window by 100 ms, in real time.
        Thread.Sleep(5100);
        Assert.Equal(0, Release(_player, _player));
    }

    private FirstPersonController NewPlayer(bool local)
    {
        FirstPersonController player = _host.AddComponent<FirstPersonController>();
        player.isLocalPlayer = local;
        player.InventorySystem.InventoryEntries.Add(new InventorySystem.InventoryEntry { itemID = "stone" });
        return player;
    }

    // Fills the player's slot 0 with a stack of stone, releases count of it and returns what is left.
    private static int Release(FirstPersonController instance, FirstPersonController player, int count = 1, int stack = 12)
    {
        InventorySystem.InventoryEntry entry = player.InventorySystem.InventoryEntries[0];
        entry.count = stack;
        instance.CmdReleaseItem(player, "stone", 0, count, new Vector3());
        return entry.count;
    }
}
