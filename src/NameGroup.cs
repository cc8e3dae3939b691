/*
 * Holds one name group as read from the config: the faction defs and tech levels it applies to,
 * and its name lists. GenerateName draws a first name by gender, falls back to neutral names, and
 * adds a random last name and a nickname from Nick.txt, drawn with the chance in the settings.
 */
using RimWorld;
using Verse;
using System.Collections.Generic;

namespace MyNamesMod
{
    public class NameGroup
    {
        public string GroupId;

        /// <summary>
        /// Last names are not counted, so a group with only Last.txt has no names and the registry
        /// drops it.
        /// </summary>
        public bool HasNames => MaleFirsts.Count > 0 || FemaleFirsts.Count > 0 || NeutralFirsts.Count > 0;

        public readonly List<TechLevel> TechLevels = new List<TechLevel>();
        public readonly HashSet<string> FactionDefNames = new HashSet<string>();
        public readonly List<string> MaleFirsts = new List<string>();
        public readonly List<string> FemaleFirsts = new List<string>();
        public readonly List<string> NeutralFirsts = new List<string>();
        public readonly List<string> Lasts = new List<string>();
        public readonly List<string> Nicks = new List<string>();

        public NameTriple GenerateName(Gender gender)
        {
            string firstName = PickFirst(gender);
            // Null when both the gender's list and the neutral list are empty, for example a group
            // with only male names asked for a female.
            if (firstName == null) return null;

            string lastName = Lasts.Count > 0 ? Lasts[Rand.Range(0, Lasts.Count)] : string.Empty;
            // Without a drawn nickname the first name is passed as the nickname. lastName stays
            // empty when the group has no last names.
            string nick = Nicks.Count > 0 && Rand.Chance(MyNamesModMod.Settings.nickChance) ? Nicks[Rand.Range(0, Nicks.Count)] : firstName;
            return new NameTriple(firstName, nick, lastName);
        }

        private string PickFirst(Gender gender)
        {
            // Any gender other than Male, including none, draws from the female list.
            List<string> pool = gender == Gender.Male ? MaleFirsts : FemaleFirsts;
            if (pool.Count > 0) return pool[Rand.Range(0, pool.Count)];

            if (NeutralFirsts.Count > 0) return NeutralFirsts[Rand.Range(0, NeutralFirsts.Count)];

            return null;
        }
    }
}
