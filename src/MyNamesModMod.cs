/*
 * Mod entry point. The constructor loads settings, applies the Harmony patches and reads the name
 * groups. The settings window edits the two options and lists each loaded group with the sizes of
 * its name lists. Settings and RootDir are static so the patches and the registry can reach them.
 */
using HarmonyLib;
using Verse;
using UnityEngine;

namespace MyNamesMod
{
    public class MyNamesModMod : Mod
    {
        public static MyNamesModSettings Settings;
        /// <summary>
        /// Also the fallback root for NameGroupRegistry.Load when it is called with no argument, as
        /// the reload patches do, so it must be set before any reload.
        /// </summary>
        public static string RootDir;

        public MyNamesModMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<MyNamesModSettings>();
            RootDir = content.RootDir;

            var h = new Harmony("YourName.MyNamesMod");
            h.PatchAll();

            // Runs after RootDir is assigned. The logged count covers only groups that kept at
            // least one first name.
            NameGroupRegistry.Load(RootDir);
            Log.Message($"[MyNamesMod] Initialized. Groups loaded: {NameGroupRegistry.Groups.Count}");
        }

        public override string SettingsCategory() => "My Names Mod";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var l = new Listing_Standard();
            l.Begin(inRect);

            l.CheckboxLabeled(
                "Порядок імені: Прізвисько → Ім'я → Прізвище",
                ref Settings.changeNameDisplayOrder,
                "Відображати як «Вовк Іван Коваленко» замість «Іван 'Вовк' Коваленко».");

            l.Gap();
            l.Label($"Шанс прізвиська (Nick.txt): {Settings.nickChance:P0}");
            // The slider holds the chance between 0 and 1. The label above shows it as a whole
            // percentage, so 0.2 reads as 20%.
            Settings.nickChance = l.Slider(Settings.nickChance, 0f, 1f);

            // Resets only the nickname chance; the name-order checkbox keeps its value.
            if (l.ButtonText("Скинути налаштування")) Settings.nickChance = MyNamesModSettings.NICK_CHANCE_DEFAULT;
            l.GapLine();
            l.Label("Завантажені групи:");
            foreach (var g in NameGroupRegistry.Groups)
            {
                // ♂, ♀ and ⊕ count male, female and neutral first names, and L counts last names.
                l.Label($"  {g.GroupId}: ♂{g.MaleFirsts.Count} ♀{g.FemaleFirsts.Count} ⊕{g.NeutralFirsts.Count} L:{g.Lasts.Count}");
            }
            if (NameGroupRegistry.Groups.Count == 0)
                l.Label("  (Групи не знайдено — перевірте Config/FactionGroups.xml)");
            l.End();
        }
    }

    public class MyNamesModSettings : ModSettings
    {
        public float nickChance = NICK_CHANCE_DEFAULT;
        public bool changeNameDisplayOrder = true;   // Прізвисько → Ім'я → Прізвище
        public const float NICK_CHANCE_DEFAULT = 0.2f;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref nickChance, "nickChance", NICK_CHANCE_DEFAULT);
            // The defaults used when a saved value is missing match the field initializers.
            Scribe_Values.Look(ref changeNameDisplayOrder, "changeNameDisplayOrder", true);
            base.ExposeData();
        }
    }
}
