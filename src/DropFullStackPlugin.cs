/*
 * Hooks the game's item-release command with a Harmony prefix so that releasing part of an
 * inventory stack drops the whole stack. Awake binds an on/off setting, checks that the command
 * has the expected five-parameter signature, and patches it only if it matches. The prefix raises
 * the requested count to the slot's full count and records the drop in a static table keyed by
 * owner and slot. A repeat call for the same item and count within five seconds then skips the
 * original command. Update purges expired records every ten seconds, and OnDestroy removes the
 * patch and clears the table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace StonewardsDropFullStack
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class DropFullStackPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "galdavex.stonewards.dropfullstack";
        public const string PluginName = "Stonewards Drop Full Stack";
        public const string PluginVersion = "0.1.1";

        /// <summary>
        /// How long a recorded full-stack drop blocks a repeat release of the same stack, measured
        /// in unscaled time.
        /// </summary>
        private const float PendingTimeoutSeconds = 5f;

        /// <summary>
        /// Shared by every static prefix call; each key packs an owner's instance ID and a slot
        /// index, as built in BeforeRelease.
        /// </summary>
        private static readonly Dictionary<long, PendingDrop> Pending = new Dictionary<long, PendingDrop>();

        private static ConfigEntry<bool> _enabled;
        private Harmony _harmony;
        private float _nextCleanup;

        private void Awake()
        {
            _enabled = Config.Bind(
                "General",
                "Enabled",
                true,
                "Drop the entire selected inventory stack with the normal Release key.");

            MethodInfo method = AccessTools.Method(typeof(FirstPersonController), "CmdReleaseItem");
            // The prefix binds the original arguments by position, so patching a method with a
            // different signature would feed it the wrong values; leaving it unpatched keeps
            // vanilla behaviour.
            if (!HasExpectedSignature(method))
            {
                Logger.LogError("CmdReleaseItem not found or its signature has changed. Mod disabled.");
                return;
            }

            try
            {
                _harmony = new Harmony(PluginGuid);
                var prefix = new HarmonyMethod(
                    AccessTools.Method(typeof(DropFullStackPlugin), nameof(BeforeRelease)));
                _harmony.Patch(method, prefix: prefix);
                Logger.LogInfo("Drop Full Stack " + PluginVersion + " active (native Release action).");
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to hook native release command: " + ex);
                // Removes anything already applied if patching threw partway, so no half-installed
                // hook remains.
                if (_harmony != null)
                {
                    _harmony.UnpatchSelf();
                    _harmony = null;
                }
            }
        }

        private static bool HasExpectedSignature(MethodInfo method)
        {
            if (method == null)
            {
                return false;
            }

            ParameterInfo[] parameters = method.GetParameters();
            return parameters.Length == 5
                && parameters[0].ParameterType == typeof(FirstPersonController)
                && parameters[1].ParameterType == typeof(string)
                && parameters[2].ParameterType == typeof(int)
                && parameters[3].ParameterType == typeof(int)
                && parameters[4].ParameterType == typeof(Vector3);
        }

        /// <summary>
        /// __0 to __3 bind to the first four arguments of the original; __3 is the amount and is
        /// passed by ref so the prefix can change it. Returning true lets the original run, and
        /// false skips it.
        /// </summary>
        private static bool BeforeRelease(
            FirstPersonController __instance,
            FirstPersonController __0,
            string __1,
            int __2,
            ref int __3)
        {
            try
            {
                if (_enabled == null || !_enabled.Value || __instance == null)
                {
                    return true;
                }

                // Acts only when the instance or the passed controller is the local player.
                if (!__instance.isLocalPlayer
                    && !(__0 != null && __0.isLocalPlayer))
                {
                    return true;
                }

                if (__3 <= 0 || string.IsNullOrEmpty(__1))
                {
                    return true;
                }

                FirstPersonController owner = __0 != null ? __0 : __instance;
                InventorySystem inventory = owner.InventorySystem;
                // Guards the slot index before it is used to index the inventory list.
                if (inventory == null || __2 < 0 || __2 >= inventory.InventoryEntries.Count)
                {
                    return true;
                }

                InventorySystem.InventoryEntry entry = inventory.InventoryEntries[__2];
                if (!string.Equals(entry.itemID, __1, StringComparison.Ordinal))
                {
                    return true;
                }

                int stackCount = entry.count;
                // A stack of 10 with a request of 3 is raised to 10 below; a request of 10 or more
                // already covers the stack and passes through unchanged.
                if (stackCount <= 0 || __3 >= stackCount)
                {
                    return true;
                }

                // The instance ID fills the upper 32 bits and the slot the lower ones; ID 7 with
                // slot 2 gives 7 << 32 | 2 = 30064771074.
                long key = ((long)owner.GetInstanceID() << 32) | (uint)__2;
                float now = Time.unscaledTime;
                PendingDrop pending;
                if (Pending.TryGetValue(key, out pending))
                {
                    // A live record with the same item and count means this stack was just dropped
                    // in full, so the repeat call is skipped.
                    if (now < pending.ExpiresAt && pending.Count == stackCount
                        && string.Equals(pending.ItemId, __1, StringComparison.Ordinal))
                    {
                        return false;
                    }

                    // A stale or mismatched record is dropped so a fresh one can replace it.
                    Pending.Remove(key);
                }

                __3 = stackCount;
                Pending[key] = new PendingDrop
                {
                    ItemId = __1,
                    Count = stackCount,
                    ExpiresAt = now + PendingTimeoutSeconds
                };
                return true;
            }
            catch (Exception)
            {
                // If anything changes in the game API, preserve vanilla behavior.
                return true;
            }
        }

        private void Update()
        {
            if (Time.unscaledTime < _nextCleanup)
            {
                return;
            }

            // Throttles the scan to once every ten seconds; BeforeRelease also replaces stale
            // records when it meets them.
            _nextCleanup = Time.unscaledTime + 10f;
            if (Pending.Count == 0)
            {
                return;
            }

            var expired = new List<long>();
            foreach (KeyValuePair<long, PendingDrop> pair in Pending)
            {
                if (Time.unscaledTime >= pair.Value.ExpiresAt)
                {
                    expired.Add(pair.Key);
                }
            }

            foreach (long key in expired)
            {
                Pending.Remove(key);
            }
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
            Pending.Clear();
        }

        /// <summary>
        /// One recorded full-stack drop, holding the item, the count dropped and the unscaled time
        /// when it expires.
        /// </summary>
        private sealed class PendingDrop
        {
            internal string ItemId;
            internal int Count;
            internal float ExpiresAt;
        }
    }
}
