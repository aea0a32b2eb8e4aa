/*
 * Makes game doors open at once by hooking their Open methods when the plugin loads. Awake looks
 * up three door types by short name, picks an Open overload by parameter count and attaches static
 * hooks from DoorPatches through Harmony, counting each hook that gets installed. The hooks read
 * and write door state only by member name through ReflectionHelpers, so a member that cannot be
 * found is skipped or ends the hook early. Big doors pair a prefix with a postfix, passing the
 * earlier open flag between them through Harmony's __state.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace InstantDoors
{
    [BepInPlugin("com.example.ultrakill.instantdoors", "ULTRAKILL Instant Doors", "1.0.2")]
    public sealed class InstantDoorsPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        private void Awake()
        {
            // Log is assigned before any patch is installed, because the static hooks log through
            // it.
            Log = Logger;
            var harmony = new Harmony("com.example.ultrakill.instantdoors");
            int installed = 0;

            // Door is matched by a two-parameter Open; BigDoor and FinalDoor by a parameterless
            // one.
            installed += PatchOpen(harmony, "Door", 2, null, "NormalDoorPostfix");
            installed += PatchOpen(harmony, "BigDoor", 0, "BigDoorPrefix", "BigDoorPostfix");
            installed += PatchOpen(harmony, "FinalDoor", 0, null, "FinalDoorPostfix");
            // PatchAll also applies any attribute-declared patch classes in this assembly, on top
            // of the three manual patches above.
            harmony.PatchAll();

            Logger.LogInfo("Instant Doors loaded. Installed " + installed +
                " door patch(es). Leaderboard protection is provided by NoLeaderboard.");
        }

        /// <summary>
        /// Returns 1 when a hook is installed and 0 when the type or overload is absent, so Awake
        /// can sum the results; for example, if BigDoor is not found, the log reports 2. A null
        /// prefixName or postfixName leaves that side unpatched.
        /// </summary>
        private int PatchOpen(Harmony harmony, string shortTypeName, int parameterCount, string prefixName, string postfixName)
        {
            Type type = ReflectionHelpers.FindType(shortTypeName);
            if (type == null)
            {
                Logger.LogWarning("Could not find game type: " + shortTypeName);
                return 0;
            }

            MethodInfo target = null;
            foreach (MethodInfo method in type.GetMethods(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Because of DeclaredOnly, an Open inherited from a base class is not matched, and
                // only the first overload with the right count is used.
                if (method.Name == "Open" && method.GetParameters().Length == parameterCount)
                {
                    target = method;
                    break;
                }
            }
            if (target == null)
            {
                Logger.LogWarning("Could not find " + shortTypeName + ".Open with " + parameterCount + " parameter(s).");
                return 0;
            }

            // A name that is not a public static method of DoorPatches yields null, and that side
            // of the patch is dropped without a warning.
            MethodInfo prefix = prefixName == null ? null :
                typeof(DoorPatches).GetMethod(prefixName, BindingFlags.Public | BindingFlags.Static);
            MethodInfo postfix = postfixName == null ? null :
                typeof(DoorPatches).GetMethod(postfixName, BindingFlags.Public | BindingFlags.Static);

            harmony.Patch(
                target,
                prefix == null ? null : new HarmonyMethod(prefix),
                postfix == null ? null : new HarmonyMethod(postfix));
            Logger.LogInfo("Patched " + type.FullName + "." + target.Name);
            return 1;
        }
    }

    internal static class DoorPatches
    {
        /// <summary>
        /// Runs after Door.Open. If the door is now open, it raises the speed, then snaps the door
        /// to targetPos and marks it opened.
        /// </summary>
        public static void NormalDoorPostfix(object __instance)
        {
            if (!ReflectionHelpers.GetBool(__instance, "open", false)) return;

            if (!(ReflectionHelpers.GetMember(__instance, "speed") is float originalSpeed)) return;

            // Only a speed within 0.01 of 5 passes: 5.005 continues, 4.5 returns. Once the speed
            // is 1000, later Open calls fail this check, so the snap is not repeated.
            if (Math.Abs(originalSpeed - 5f) > 0.01f) return;

            ReflectionHelpers.SetMember(__instance, "speed", 1000f);

            // The fallback of true means a door without an inPos member keeps the raised speed but
            // is not snapped.
            if (ReflectionHelpers.GetBool(__instance, "inPos", true)) return;

            object target = ReflectionHelpers.GetMember(__instance, "targetPos");
            object transform = ReflectionHelpers.GetMember(__instance, "transform");
            if (target == null || transform == null) return;

            // If localPosition cannot be written, the flags stay unchanged so the door is not
            // marked open while out of place.
            if (!ReflectionHelpers.SetMember(transform, "localPosition", target)) return;

            ReflectionHelpers.SetMember(__instance, "inPos", true);
            ReflectionHelpers.SetMember(__instance, "isFullyOpened", true);
            // Uses the single-argument InvokeNoArg, which calls the event object's parameterless
            // Invoke.
            ReflectionHelpers.InvokeNoArg(ReflectionHelpers.GetMember(__instance, "onFullyOpened"));
            InstantDoorsPlugin.Log.LogInfo("Opened a standard door instantly.");
        }

        public static void FinalDoorPostfix(object __instance)
        {
            // Calls the door's own parameterless OpenDoors right after Open; nothing happens if no
            // such method exists.
            ReflectionHelpers.InvokeNoArg(__instance, "OpenDoors");
            InstantDoorsPlugin.Log.LogInfo("Requested immediate opening for a FinalDoor.");
        }

        public static void BigDoorPrefix(object __instance, out bool __state)
        {
            __state = ReflectionHelpers.GetBool(__instance, "open", false);
        }

        public static void BigDoorPostfix(object __instance, bool __state)
        {
            // Acts only on a closed-to-open change: __state false and open now true. A repeated
            // Open on an open door, or a call that leaves it closed, returns here.
            if (__state || !ReflectionHelpers.GetBool(__instance, "open", false)) return;

            object targetRotation = ReflectionHelpers.GetMember(__instance, "targetOpenRotation");
            object transform = ReflectionHelpers.GetMember(__instance, "transform");
            object controller = ReflectionHelpers.GetMember(__instance, "controller");
            if (targetRotation == null || transform == null) return;

            // The rotation is applied even when there is no controller; only the event and flag
            // need it.
            ReflectionHelpers.SetMember(transform, "localRotation", targetRotation);
            if (controller != null)
            {
                // The event fires before isFullyOpened is set, so listeners that read the flag
                // still see its old value.
                ReflectionHelpers.InvokeNoArg(ReflectionHelpers.GetMember(controller, "onFullyOpened"));
                ReflectionHelpers.SetMember(controller, "isFullyOpened", true);
            }
            InstantDoorsPlugin.Log.LogDebug("Snapped a big door to its open rotation.");
        }
    }

    internal static class ReflectionHelpers
    {
        /// <summary>
        /// DeclaredOnly is used so that GetMember and SetMember can climb BaseType themselves and
        /// reach private members of base classes.
        /// </summary>
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Returns the first type with this short name in any loaded assembly, ignoring namespace.
        /// A ReflectionTypeLoadException still gives a partial list that may hold null entries,
        /// hence the null check.
        /// </summary>
        public static Type FindType(string shortName)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type[] types;
                try { types = assemblies[i].GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }
                catch { continue; }

                if (types == null) continue;
                for (int j = 0; j < types.Length; j++)
                {
                    Type type = types[j];
                    if (type != null && type.Name == shortName) return type;
                }
            }
            return null;
        }

        /// <summary>
        /// At each level a field wins over a property, and indexers are skipped. A missing member
        /// and a member holding null both return null.
        /// </summary>
        public static object GetMember(object instance, string name)
        {
            if (instance == null) return null;
            Type type = instance.GetType();
            while (type != null)
            {
                FieldInfo field = type.GetField(name, Flags);
                if (field != null) return field.GetValue(instance);

                PropertyInfo property = type.GetProperty(name, Flags);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property.GetValue(instance, null);

                type = type.BaseType;
            }
            return null;
        }

        public static bool SetMember(object instance, string name, object value)
        {
            // A null value is refused, so this helper cannot clear a member.
            if (instance == null || value == null) return false;
            Type type = instance.GetType();
            while (type != null)
            {
                FieldInfo field = type.GetField(name, Flags);
                if (field != null)
                {
                    field.SetValue(instance, value);
                    return true;
                }

                PropertyInfo property = type.GetProperty(name, Flags);
                // A property without a setter is passed over and the search continues up the
                // hierarchy.
                if (property != null && property.CanWrite)
                {
                    property.SetValue(instance, value, null);
                    return true;
                }
                type = type.BaseType;
            }
            return false;
        }

        public static bool GetBool(object instance, string name, bool fallback)
        {
            object value = GetMember(instance, name);
            // A missing or non-bool member yields the fallback.
            return value is bool flag ? flag : fallback;
        }

        public static void InvokeNoArg(object instance, string methodName)
        {
            if (instance == null) return;
            // Type.EmptyTypes restricts the match to a parameterless overload.
            MethodInfo method = instance.GetType().GetMethod(
                methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                Type.EmptyTypes,
                null);
            if (method != null) method.Invoke(instance, null);
        }

        /// <summary>
        /// Calls a parameterless Invoke on the given object; a null object does nothing.
        /// </summary>
        public static void InvokeNoArg(object eventObject)
        {
            if (eventObject == null) return;
            MethodInfo invoke = eventObject.GetType().GetMethod(
                "Invoke",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                Type.EmptyTypes,
                null);
            if (invoke != null) invoke.Invoke(eventObject, null);
        }
    }
}
