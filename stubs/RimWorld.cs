/*
 * Stand-in for the game's RimWorld namespace, not the game: only the members the mod calls, plus
 * fields the tests and the example set to play the game's part.
 */
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public enum TechLevel { Undefined, Animal, Neolithic, Medieval, Industrial, Spacer, Ultra, Archotech }

    public class FactionDef
    {
        public string defName;
        public TechLevel techLevel;
    }

    public class Faction
    {
        public FactionDef def;
    }

    public class XenotypeDef
    {
        public string defName;
    }

    public class Pawn_GeneTracker
    {
        public XenotypeDef Xenotype;
    }

    public static class PawnBioAndNameGenerator
    {
        // The game's own generator: a plain name made from the pawn, told apart from the groups'.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Name GeneratePawnName(Pawn pawn)
        {
            return new NameTriple(pawn.kindDef?.defName ?? "Pawn", "No" + pawn.thingIDNumber, "Game");
        }
    }

    public class Dialog_NamePawn : Window
    {
    }
}
