/*
 * Harmony patches that apply the name groups. GeneratePawnName is replaced for humanlike pawns
 * whose group yields a name. The Name setter swaps in a fresh group name whenever an assigned
 * NameTriple's first or last name is not in the pawn's group lists and the group can draw one. It
 * leaves the name alone while the pawn-naming dialog is open during play. The full name reads
 * "Nick First Last" while the name-order setting is on. Starting or loading a game clears the
 * resolver cache and then rereads the registry.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace MyNamesMod
{
    [StaticConstructorOnStartup]
    public static class Patcher
    {
        static Patcher()
        {
            var harmony = new Harmony("com.mynamesmod.patch");
            harmony.PatchAll();
        }

        private static void ReloadRegistry()
        {
            // The cache is cleared first so no pawn keeps a group object from the list that Load
            // is about to rebuild.
            FactionNameResolver.ClearCache();
            NameGroupRegistry.Load();
        }

        // ОСНОВНИЙ ПАТЧ ТА РЕЄСТРАЦІЯ (Тільки Prefix, ТІЛЬКИ для PawnBioAndNameGenerator)
       [HarmonyPatch(typeof(PawnBioAndNameGenerator), nameof(PawnBioAndNameGenerator.GeneratePawnName))]
        public static class GeneratePawnNamePatch
        {
            [HarmonyPrefix, HarmonyPriority(Priority.First)]
            public static bool Prefix(Pawn pawn, ref Name __result)
            {
                // Null and non-humanlike pawns fall through to the game's own generator.
                if (pawn?.RaceProps?.Humanlike != true) return true;

                var group = FactionNameResolver.GetGroupFor(pawn);
                if (group != null && group.HasNames)
                {
                    var customName = group.GenerateName(pawn.gender);
                    if (customName != null)
                    {
                        __result = customName;
                        return false; // Виконуємо наш код замість оригіналу
                    }
                }
                // Reached when the pawn has no group or its group has no first name for its
                // gender, so the game's generator runs.
                return true;
            }
        }

        //  Контролює будь-яке присвоєння імені пішаку
       [HarmonyPatch(typeof(Pawn), nameof(Pawn.Name), MethodType.Setter)]
        public static class PawnNameSetterPatch
        {
            [HarmonyPrefix, HarmonyPriority(Priority.First)]
            public static void Prefix(Pawn __instance, ref Name value)
            {
                // Пропускаємо, якщо це не гуманоїд або не NameTriple
                if (__instance?.RaceProps?.Humanlike != true || value is not NameTriple triple) return;

                //  З ВІДКРИТОГО ДІАЛОГУ НЕ ЧІПАЄМО ІМ'Я (залишаємо те, що ввів гравець)
                if (Current.ProgramState == ProgramState.Playing && Find.WindowStack.IsOpen<Dialog_NamePawn>())
                {
                    return;
                }

                // === AUTOMATIC INTERCEPT ===
                var group = FactionNameResolver.GetGroupFor(__instance);
                if (group?.HasNames != true) return;

                // The first name may come from any of the three lists, whatever the pawn's gender.
                bool isValidFirst = group.MaleFirsts?.Contains(triple.First) == true 
                                 || group.FemaleFirsts?.Contains(triple.First) == true 
                                 || group.NeutralFirsts?.Contains(triple.First) == true;
                                 
                // With no last names loaded, any last name passes. Otherwise it must appear in
                // Last.txt: Lasts [Koval] rejects a triple whose last name is Smith.
                bool isValidLast = group.Lasts == null || group.Lasts.Count == 0 
                                || group.Lasts.Contains(triple.Last);

                if (!isValidFirst || !isValidLast)
                {
                    // Replaces first name, nickname and last name together with a new draw from
                    // the same group; the assigned name stays when the group has none to draw.
                    value = group.GenerateName(__instance.gender) ?? value;
                }
            }
        }

        // ПОРЯДОК ІМЕНІ: Прізвисько → Ім'я → Прізвище
        [HarmonyPatch(typeof(NameTriple), nameof(NameTriple.ToStringFull), MethodType.Getter)]
        public static class NameOrderPatch
        {
            [HarmonyPostfix]
            public static void Postfix(NameTriple __instance, ref string __result)
            {
                if (MyNamesModMod.Settings.changeNameDisplayOrder && __instance.Nick != __instance.First)
                    __result = $"{__instance.Nick} {__instance.First} {__instance.Last}";
            }
        }

        // СКИДАННЯ КЕШУ
        [HarmonyPatch(typeof(Game), nameof(Game.InitNewGame))]
        public static class ReloadOnNewGame
        {
            [HarmonyPostfix]
            public static void Postfix() => ReloadRegistry();
        }
        
        [HarmonyPatch(typeof(Game), nameof(Game.LoadGame))]
        public static class ReloadOnLoadGame
        {
            [HarmonyPostfix]
            public static void Postfix() => ReloadRegistry();
        }
    }
}
