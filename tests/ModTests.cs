/*
 * Tests the mod against the Verse and RimWorld stubs. The static constructor points
 * Mod.SettingsFolder at a new temporary folder, writes the standard groups and name files, and
 * creates the mod once, keeping its output in CreationLog. Each test rewrites
 * Config/FactionGroups.xml and the Names folder through Data, and most then start a new game
 * through Reload so the mod rereads them. Hand-made pawns with rising ids go through the name
 * generator and the Name setter, whose results the tests check. All tests share the mod, its
 * settings and the static registry, so parallel runs are turned off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using MyNamesMod;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The mod is created once, as the game creates it; each test writes its data and rereads it through a new game.
public class ModTests
{
    /// <summary>
    /// Vampires lists nothing; Outland covers Industrial and OutlanderCivil; Tribe covers
    /// Neolithic, Spacer and TribeCivil. Order matters, since the cache test expects Outland at
    /// index 1.
    /// </summary>
    private const string Std = "<Group id='Vampires'/>"
        + "<Group id='Outland'><TechLevels><li>Industrial</li></TechLevels><FactionDefs><li>OutlanderCivil</li></FactionDefs></Group>"
        + "<Group id='Tribe'><TechLevels><li>Neolithic</li><li>Spacer</li></TechLevels><FactionDefs><li>TribeCivil</li></FactionDefs></Group>";
    /// <summary>
    /// Each entry is a path below Names, then '=', then the content. Data turns '|' into newlines,
    /// so one entry can hold several lines.
    /// </summary>
    private static readonly string[] StdFiles = { "Vampires/First_Male.txt=Влад", "Outland/First_Male.txt=Іван", "Outland/First_Female.txt=Оксана",
        "Outland/Last.txt=Коваленко", "Tribe/First_Male.txt=Боян", "Tribe/First_Neutral.txt=Сонце" };

    /// <summary>
    /// A new folder for each run, so settings files from earlier runs cannot be read back.
    /// </summary>
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "MyNamesModTests-" + Guid.NewGuid().ToString("N"));
    private static MyNamesModMod TheMod;
    private static readonly string CreationLog;
    private static int nextId;

    /// <summary>
    /// The settings folder and the data must exist before the mod is created, because the first
    /// test checks the group count the mod logs while it is being created.
    /// </summary>
    static ModTests()
    {
        Mod.SettingsFolder = Path.Combine(Root, "Settings");
        Data(Std, StdFiles);
        CreationLog = Capture(() => TheMod = new MyNamesModMod(new ModContentPack(Root)));
    }

    private static void Data(string groups, params string[] files)
    {
        // Names is deleted first so no file from an earlier call remains; FactionGroups.xml is
        // simply overwritten.
        if (Directory.Exists(Path.Combine(Root, "Names"))) Directory.Delete(Path.Combine(Root, "Names"), true);
        Directory.CreateDirectory(Path.Combine(Root, "Config"));
        File.WriteAllText(Path.Combine(Root, "Config", "FactionGroups.xml"), "<FactionGroups>" + groups + "</FactionGroups>");
        // Split cuts at every '=', and only the first two pieces are used, so content must hold no
        // '='.
        foreach (string[] f in files.Select(f => f.Split('=')))
        {
            string path = Path.Combine(Root, "Names", f[0]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, f[1].Replace('|', '\n'));
        }
    }

    private static string Reload(string groups, params string[] files)
    {
        Data(groups, files);
        // Starting a new game is what the tests expect to make the mod reread its files;
        // everything printed is returned.
        return Capture(() => new Game().InitNewGame());
    }

    private static string Capture(Action action)
    {
        // Output and errors go to one writer so logged errors land in the same text. The finally
        // restores both streams even if the action throws, so later tests print normally.
        TextWriter output = Console.Out, error = Console.Error;
        var w = new StringWriter();
        Console.SetOut(w);
        Console.SetError(w);
        try { action(); }
        finally { Console.SetOut(output); Console.SetError(error); }
        return w.ToString();
    }

    private static Pawn NewPawn(Gender gender, string faction = "OutlanderCivil", TechLevel tech = TechLevel.Industrial)
    {
        // ++nextId gives every pawn of the run its own id, so no two test pawns share one.
        var pawn = new Pawn { thingIDNumber = ++nextId, gender = gender };
        if (faction != null) pawn.Faction = new Faction { def = new FactionDef { defName = faction, techLevel = tech } };
        return pawn;
    }

    private static NameTriple Generated(Pawn pawn) => (NameTriple)PawnBioAndNameGenerator.GeneratePawnName(pawn);

    /// <summary>
    /// Null when the resolver finds no group for the pawn.
    /// </summary>
    private static string GroupOf(Pawn pawn) => FactionNameResolver.GetGroupFor(pawn)?.GroupId;

    [Fact]
    public void ModLoadsItsGroupsWhenCreated()
    {
        Assert.Contains("[MyNamesMod] Initialized. Groups loaded: 3", CreationLog);
    }

    [Fact]
    public void RegistrySkipsGroupsWithoutIdOrFirstNamesAndBadLines()
    {
        // Expected: the group without an id is skipped; Bogus is dropped, leaving Spacer; OnlyLast
        // has no first names and is skipped. In A's file the spaces are trimmed and the blank and
        // '#' lines are ignored.
        Reload("<Group><TechLevels><li>Industrial</li></TechLevels></Group><Group id='A'><TechLevels><li>Bogus</li><li>Spacer</li></TechLevels></Group><Group id='OnlyLast'/>",
            "A/First_Male.txt= Іван ||# коментар|Петро", "OnlyLast/Last.txt=Коваленко");
        NameGroup group = Assert.Single(NameGroupRegistry.Groups);
        Assert.Equal("A", group.GroupId);
        Assert.Equal(TechLevel.Spacer, Assert.Single(group.TechLevels));
        Assert.Equal(new[] { "Іван", "Петро" }, group.MaleFirsts);
    }

    [Fact]
    public void BrokenNameFileIsLoggedAndEarlierGroupsStay()
    {
        Data(Std, StdFiles);
        string log;
        // Holding Last.txt open with FileShare.None makes reading it fail. The test expects an XML
        // error in the log and only Vampires, which loads before Outland, kept.
        using (new FileStream(Path.Combine(Root, "Names", "Outland", "Last.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            log = Capture(() => new Game().LoadGame());
        Assert.Contains("[MyNamesMod] XML Error", log);
        Assert.Equal(new[] { "Vampires" }, NameGroupRegistry.Groups.Select(g => g.GroupId));
    }

    [Fact]
    public void ResolverFollowsItsPriorities()
    {
        Reload(Std, StdFiles);
        // Expected priorities: xenotype Sanguophage and kind VRE_BruxaLord both give Vampires,
        // even with the Tribe faction. A factionless pawn gives Outland and a factionless
        // mechanoid gives Tribe. The faction def TribeCivil outweighs its Industrial tech level.
        // An unknown faction goes by tech level, and Ultra matches no group.
        Pawn xeno = NewPawn(Gender.Male, "TribeCivil", TechLevel.Neolithic), kind = NewPawn(Gender.Male), mech = NewPawn(Gender.None, null);
        xeno.genes = new Pawn_GeneTracker { Xenotype = new XenotypeDef { defName = "Sanguophage" } };
        kind.kindDef = new PawnKindDef { defName = "VRE_BruxaLord" };
        mech.RaceProps.IsMechanoid = true;
        Assert.Equal("Vampires", GroupOf(xeno));
        Assert.Equal("Vampires", GroupOf(kind));
        Assert.Equal("Outland", GroupOf(NewPawn(Gender.Male, null)));
        Assert.Equal("Tribe", GroupOf(mech));
        Assert.Equal("Tribe", GroupOf(NewPawn(Gender.Male, "TribeCivil", TechLevel.Industrial)));
        Assert.Equal("Outland", GroupOf(NewPawn(Gender.Male, "Other", TechLevel.Industrial)));
        Assert.Null(GroupOf(NewPawn(Gender.Male, "Other", TechLevel.Ultra)));
    }

    [Fact]
    public void ResolverCacheIsEmptiedByClearCache()
    {
        Reload(Std, StdFiles);
        Pawn pawn = NewPawn(Gender.Male);
        NameGroup first = FactionNameResolver.GetGroupFor(pawn);
        // Load builds new group objects, yet the resolver keeps returning the old one until
        // ClearCache. After that it returns Outland from the new list.
        NameGroupRegistry.Load();
        Assert.Same(first, FactionNameResolver.GetGroupFor(pawn));
        FactionNameResolver.ClearCache();
        Assert.Same(NameGroupRegistry.Groups[1], FactionNameResolver.GetGroupFor(pawn));
        Assert.NotSame(first, NameGroupRegistry.Groups[1]);
    }

    [Fact]
    public void GeneratorGivesGroupNamesByGenderAndLeavesOthersToTheGame()
    {
        Reload(Std, StdFiles);
        // A male Outland pawn gets Іван Коваленко and a female gets Оксана. A female Tribe pawn,
        // whose group has no female file, gets Сонце from the neutral file. A non-humanlike pawn
        // and a pawn with no group keep the stub's name, whose last part is "Game".
        NameTriple male = Generated(NewPawn(Gender.Male)), female = Generated(NewPawn(Gender.Female));
        Assert.Equal(("Іван", "Коваленко"), (male.First, male.Last));
        Assert.Equal("Оксана", female.First);
        Assert.Equal("Сонце", Generated(NewPawn(Gender.Female, "TribeCivil")).First);
        Pawn animal = NewPawn(Gender.Male);
        animal.RaceProps.Humanlike = false;
        Assert.Equal("Game", Generated(animal).Last);
        Assert.Equal("Game", Generated(NewPawn(Gender.Male, "Other", TechLevel.Ultra)).Last);
    }

    [Fact]
    public void NameSetterReplacesForeignNamesButKeepsGroupAndDialogNames()
    {
        Reload(Std, StdFiles);
        Pawn pawn = NewPawn(Gender.Male);
        // A name not drawn from the group is replaced, while one using the group's first and last
        // names keeps its own nick.
        pawn.Name = new NameTriple("John", "John", "Smith");
        Assert.Equal("Іван", ((NameTriple)pawn.Name).First);
        pawn.Name = new NameTriple("Іван", "Вовк", "Коваленко");
        Assert.Equal("Вовк", ((NameTriple)pawn.Name).Nick);

        var dialog = new Dialog_NamePawn();
        // While playing with a naming dialog open, the typed name is kept. Once ProgramState is
        // Entry, the same name is replaced again. The finally removes the dialog and restores
        // Playing for the tests that follow.
        Find.WindowStack.Add(dialog);
        try
        {
            pawn.Name = new NameTriple("John", "J", "Smith");
            Assert.Equal("John", ((NameTriple)pawn.Name).First);
            Current.ProgramState = ProgramState.Entry;
            pawn.Name = new NameTriple("John", "J", "Smith");
            Assert.Equal("Іван", ((NameTriple)pawn.Name).First);
        }
        finally { Find.WindowStack.TryRemove(dialog); Current.ProgramState = ProgramState.Playing; }
    }

    [Fact]
    public void FemalePawnOfMaleOnlyGroupKeepsAssignedName()
    {
        // The group has only male first names, so the female pawn's generated name stays the
        // game's.
        Reload("<Group id='Men'><FactionDefs><li>OutlanderCivil</li></FactionDefs></Group>", "Men/First_Male.txt=Іван");
        Pawn pawn = NewPawn(Gender.Female);
        pawn.Name = PawnBioAndNameGenerator.GeneratePawnName(pawn);
        Assert.Equal("Game", ((NameTriple)pawn.Name).Last);
    }

    [Fact]
    public void NewOrLoadedGameRereadsEditedFiles()
    {
        Reload(Std, "Outland/First_Male.txt=Петро");
        Assert.Equal("Петро", Generated(NewPawn(Gender.Male)).First);
        // LoadGame, like a new game, must pick up the edited file.
        Data(Std, "Outland/First_Male.txt=Тарас");
        new Game().LoadGame();
        Assert.Equal("Тарас", Generated(NewPawn(Gender.Male)).First);
    }

    [Fact]
    public void NickTxtNicknameIsDrawnWithTheSettingsChance()
    {
        Reload(Std, "Outland/First_Male.txt=Іван", "Outland/Nick.txt=Вовк");
        // A chance of 1 always draws the nick from Nick.txt. A chance of 0 never does, and the
        // nick then equals the first name.
        MyNamesModMod.Settings.nickChance = 1f;
        Assert.Equal("Вовк", Generated(NewPawn(Gender.Male)).Nick);
        MyNamesModMod.Settings.nickChance = 0f;
        Assert.Equal("Іван", Generated(NewPawn(Gender.Male)).Nick);
    }

    [Fact]
    public void FullNameFollowsTheNameOrderSetting()
    {
        // With the order setting on, the nick comes first and is left out when it equals the first
        // name. With it off, the stub's First 'Nick' Last form is expected.
        MyNamesModMod.Settings.changeNameDisplayOrder = true;
        Assert.Equal("Вовк Іван Коваленко", new NameTriple("Іван", "Вовк", "Коваленко").ToStringFull);
        Assert.Equal("Іван Коваленко", new NameTriple("Іван", "Іван", "Коваленко").ToStringFull);
        MyNamesModMod.Settings.changeNameDisplayOrder = false;
        Assert.Equal("Іван 'Вовк' Коваленко", new NameTriple("Іван", "Вовк", "Коваленко").ToStringFull);
    }

    [Fact]
    public void SettingsWindowResetsChanceAndTellsOfMissingGroups()
    {
        // No groups are loaded. The queued label must match the button that resets the chance to
        // NICK_CHANCE_DEFAULT, and the window must show the missing-groups note.
        Reload("");
        MyNamesModMod.Settings.nickChance = 0.9f;
        Listing_Standard.ButtonInput = "Скинути налаштування";
        string window = Capture(() => TheMod.DoSettingsWindowContents(new Rect(0f, 0f, 800f, 600f)));
        Assert.Equal(MyNamesModSettings.NICK_CHANCE_DEFAULT, MyNamesModMod.Settings.nickChance);
        Assert.Contains("(Групи не знайдено — перевірте Config/FactionGroups.xml)", window);
    }

    /// <summary>
    /// A second Mod, made later, whose GetSettings has to read the file from disk rather than use
    /// the settings TheMod already holds.
    /// </summary>
    private class LaterStart : Mod
    {
        public LaterStart() : base(new ModContentPack(Root)) { }
    }

    [Fact]
    public void SettingsAreWrittenAndReadBack()
    {
        MyNamesModMod.Settings.nickChance = 0.7f;
        MyNamesModMod.Settings.changeNameDisplayOrder = false;
        // The file name depends only on the settings type, so LaterStart reads back exactly what
        // TheMod wrote under the temporary Settings folder.
        TheMod.WriteSettings();
        MyNamesModSettings read = new LaterStart().GetSettings<MyNamesModSettings>();
        Assert.Equal((0.7f, false), (read.nickChance, read.changeNameDisplayOrder));
    }
}
