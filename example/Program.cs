/*
 * Plays the game's part for the mod: loads Assemblies/*.dll from the mod folder, creates each Mod
 * subclass, runs the [StaticConstructorOnStartup] classes, then takes one action a line from
 * standard input through the game's own calls. Arguments: mod folder, settings folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse;

/// <summary>
/// Drives the mod from the console. Main loads and starts the mod once, then passes each input line
/// to Run. The static Mods, Pawns and Game fields keep their state from one line to the next.
/// </summary>
public static class Program
{
    /// <summary>
    /// Printed whenever Run returns false: an unknown command, the wrong number of words, or an
    /// argument that does not parse.
    /// </summary>
    private const string Usage = "usage: pawn <Male|Female|None> <faction|-> <TechLevel> [xeno=<def>] [kind=<def>] [mech] [animal] | name|dialog <id> <first> <nick> <last> | newgame | loadgame | settings [toggle|slide <0..1>|press <label>] | close";

    private static readonly List<Mod> Mods = new List<Mod>();
    /// <summary>
    /// Keyed by thingIDNumber, which "name" and "dialog" use to find a pawn made by an earlier
    /// "pawn" line.
    /// </summary>
    private static readonly Dictionary<int, Pawn> Pawns = new Dictionary<int, Pawn>();
    /// <summary>
    /// One Game shared by every "newgame" and "loadgame" line.
    /// </summary>
    private static readonly Game Game = new Game();

    public static void Main(string[] args)
    {
        // With no arguments, the mod folder is four directories above the executable's base
        // directory. The settings folder is "Settings" resolved against the working directory.
        string modFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        Mod.SettingsFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "Settings");

        // Every type of every DLL in Assemblies is collected before any input is read. A missing
        // Assemblies folder or a type that fails to load throws here and ends the program.
        var types = Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll").Select(Assembly.LoadFrom).SelectMany(a => a.GetTypes()).ToList();
        // Each concrete Mod subclass is made through a constructor taking a ModContentPack. The
        // startup classes below run only after every Mod exists.
        foreach (Type t in types.Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
            Mods.Add((Mod)Activator.CreateInstance(t, new ModContentPack(modFolder)));
        // IsDefined with inherit set to false matches only classes that carry the attribute
        // themselves. RunClassConstructor runs a static constructor at most once, so a type
        // already initialised is not run again.
        foreach (Type t in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute), false)))
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // A null separator splits on any whitespace and drops empty pieces, so a blank line
            // gives no words and is skipped without printing usage.
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length > 0 && !Run(w)) Console.WriteLine(Usage);
        }
    }

    private static bool Run(string[] w)
    {
        switch (w[0])
        {
            // Example: "pawn Female OutlanderCivil Industrial kind=Trader" makes a female pawn of
            // that faction, while "-" in place of the faction leaves Faction null. Gender and tech
            // level must name enum members, compared case-sensitively.
            case "pawn":
                if (w.Length < 4 || !Enum.TryParse(w[1], out Gender gender) || !Enum.TryParse(w[3], out TechLevel tech)) return false;
                // Ids come from the dictionary count, so the first pawn is 1, the next 2. No entry
                // is ever removed, so the count stays one behind the next id.
                var pawn = new Pawn { thingIDNumber = Pawns.Count + 1, gender = gender };
                if (w[2] != "-") pawn.Faction = new Faction { def = new FactionDef { defName = w[2], techLevel = tech } };
                // Options may come in any order. A later xeno= or kind= replaces an earlier one,
                // and one unknown word rejects the line before the pawn is stored.
                foreach (string opt in w.Skip(4))
                {
                    if (opt.StartsWith("xeno=")) pawn.genes = new Pawn_GeneTracker { Xenotype = new XenotypeDef { defName = opt.Substring(5) } };
                    else if (opt.StartsWith("kind=")) pawn.kindDef = new PawnKindDef { defName = opt.Substring(5) };
                    else if (opt == "mech") pawn.RaceProps.IsMechanoid = true;
                    else if (opt == "animal") pawn.RaceProps.Humanlike = false;
                    else return false;
                }
                Pawns[pawn.thingIDNumber] = pawn;
                // The name passes through the game's generator and then the Name setter, the two
                // calls whose results the tests show the mod changing.
                pawn.Name = PawnBioAndNameGenerator.GeneratePawnName(pawn);
                Console.WriteLine($"pawn {pawn.thingIDNumber}: {pawn.Name.ToStringFull}");
                return true;
            case "name":
            case "dialog":
                // Needs exactly five words: the command, the id of an existing pawn, then first,
                // nick and last.
                if (w.Length != 5 || !int.TryParse(w[1], out int id) || !Pawns.TryGetValue(id, out Pawn named)) return false;
                var dialog = new Dialog_NamePawn();
                // "dialog" puts a naming window on the stack before the name is set, so the setter
                // runs as if the player were naming the pawn. "name" sets it with no window open.
                if (w[0] == "dialog") Find.WindowStack.Add(dialog);
                named.Name = new NameTriple(w[2], w[3], w[4]);
                // For "name" the dialog was never added, and TryRemove just returns false.
                Find.WindowStack.TryRemove(dialog);
                Console.WriteLine($"pawn {id}: {named.Name.ToStringFull}");
                return true;
            case "newgame":
                // The tests show the mod rereading its name files on both newgame and loadgame.
                Game.InitNewGame();
                Console.WriteLine("new game started");
                return true;
            case "loadgame":
                Game.LoadGame();
                Console.WriteLine("game loaded");
                return true;
            case "settings":
                // One input is queued per line and taken by the first matching control drawn
                // below; a bare "settings" only redraws. The slider value uses the invariant
                // culture, so write 0.5, not 0,5. "press" joins the remaining words with single
                // spaces to match a label that contains spaces.
                if (w.Length > 1 && w[1] == "toggle") Listing_Standard.ToggleInput = true;
                else if (w.Length > 2 && w[1] == "slide" && float.TryParse(w[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v)) Listing_Standard.SliderInput = v;
                else if (w.Length > 2 && w[1] == "press") Listing_Standard.ButtonInput = string.Join(" ", w.Skip(2));
                else if (w.Length > 1) return false;
                // Every mod draws into the same 860 by 640 rect under its category header. Any
                // queued input no control used is cleared when End runs.
                foreach (Mod mod in Mods)
                {
                    Console.WriteLine("== " + mod.SettingsCategory());
                    mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
                }
                return true;
            case "close":
                // Settings are saved only here: input that simply ends never writes them, and
                // reading continues after "close". A mod that never called GetSettings writes
                // nothing.
                Mods.ForEach(m => m.WriteSettings());
                Console.WriteLine("settings written to " + Mod.SettingsFolder);
                return true;
        }
        return false;
    }
}
