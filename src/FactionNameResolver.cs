/*
 * Picks the name group for a pawn and memoizes it by the pawn's thingIDNumber. GetGroupFor checks
 * the cache first and calls ResolveGroup only on a miss. It stores only non-null results, so a
 * pawn with no matching group is resolved again on every call. ResolveGroup walks a fixed priority
 * order over NameGroupRegistry.Groups and takes the first match in file order. ClearCache must run
 * whenever the registry reloads, or pawns keep group objects from the old list.
 */
using RimWorld;
using Verse;
using System.Linq;
using System.Collections.Generic;

namespace MyNamesMod
{
    public static class FactionNameResolver
    {
        /// <summary>
        /// Keyed by thingIDNumber. Entries stay until ClearCache runs or until the map grows past
        /// 1500 entries and is emptied in one step.
        /// </summary>
        private static readonly Dictionary<int, NameGroup> PawnGroupCache = new Dictionary<int, NameGroup>();

        public static NameGroup GetGroupFor(Pawn pawn)
        {
            if (pawn == null) return null;

            // 1. Швидка перевірка кешу (БЕЗ хешу об'єкта — він нестабільний)
            if (PawnGroupCache.TryGetValue(pawn.thingIDNumber, out NameGroup cached))
            {
                return cached;
            }

            // 2. Розрахунок групи
            NameGroup result = ResolveGroup(pawn);

            // 3. Збереження в кеш (простий ліміт, щоб уникнути memory leak)
            if (PawnGroupCache.Count > 1500) PawnGroupCache.Clear();
            // The size check runs before this insert, so the map is emptied at 1501 entries and
            // the current result becomes its only entry.
            if (result != null) PawnGroupCache[pawn.thingIDNumber] = result;

            return result;
        }

        private static NameGroup ResolveGroup(Pawn pawn)
        {
            // ПРІОРИТЕТ 1: ВАМПІРИ (XENOTYPE / KINDDEF)
            if (pawn.genes != null && pawn.genes.Xenotype != null)
            {
                string xeno = pawn.genes.Xenotype.defName;
                // Exact, case-sensitive match on the xenotype defName. The kindDef test below
                // catches the same types by substring.
                if (xeno == "Sanguophage" || xeno == "VRE_Bruxa" || xeno == "VRE_Strigoi")
                {
                    NameGroup vamGroup = NameGroupRegistry.Groups.FirstOrDefault(g => g.GroupId == "Vampires");
                    if (vamGroup != null && vamGroup.HasNames) return vamGroup;
                }
            }
            if (pawn.kindDef != null)
            {
                // Lower-cased substring test, so a kind named VRE_BruxaLord becomes vre_bruxalord
                // and matches "bruxa".
                string kind = pawn.kindDef.defName.ToLower();
                if (kind.Contains("sanguophage") || kind.Contains("bruxa") || kind.Contains("strigoi"))
                {
                    NameGroup vamGroup = NameGroupRegistry.Groups.FirstOrDefault(g => g.GroupId == "Vampires");
                    if (vamGroup != null && vamGroup.HasNames) return vamGroup;
                }
            }

            // ПРІОРИТЕТ 2 & 3: ПІШАКИ БЕЗ ФРАКЦІЇ
            Faction faction = pawn.Faction;
            // Factionless pawns return here without a HasNames check. That is enough because Load
            // adds only groups that have first names. Mechanoids look for Spacer and everyone else
            // for Industrial.
            if (faction == null)
            {
                // Якщо Faction = null, шукаємо групу з техрівнем Spacer (для механоїдів) або Industrial.
                return NameGroupRegistry.Groups.FirstOrDefault(g => g.TechLevels.Contains(pawn.RaceProps.IsMechanoid ? TechLevel.Spacer : TechLevel.Industrial));
            }

            // ПРІОРИТЕТ 4: ТОЧНИЙ SKIN ФРАКЦІЇ
            NameGroup defGroup = NameGroupRegistry.Groups.FirstOrDefault(g => g.FactionDefNames.Contains(faction.def.defName));
            // Explicit FactionDefs entries beat tech level. A group that lists the faction's def
            // wins even if an earlier group shares that faction's tech level.
            if (defGroup != null && defGroup.HasNames) return defGroup;

            // ПРІОРИТЕТ 5: ГЛОБАЛЬНИЙ ТЕХНОЛОГІЧНИЙ РІВЕНЬ
            NameGroup techGroup = NameGroupRegistry.Groups.FirstOrDefault(g => g.TechLevels.Contains(faction.def.techLevel));
            if (techGroup != null && techGroup.HasNames) return techGroup;

            // ПРІОРИТЕТ 6: FALLBACK
            return null;
        }

        public static void ClearCache()
        {
            PawnGroupCache.Clear();
        }
    }
}
