/*
 * Builds the list of name groups from Config/FactionGroups.xml under the mod root and from text
 * files under Names/<id>. Load clears the list first, then handles each Group element in turn. It
 * parses the id, tech levels and faction defs, and fills the name lists from the folder named by
 * the id. A group is kept only if it has first names. The list keeps file order, which decides
 * ties when several groups match a pawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using RimWorld;
using Verse;

namespace MyNamesMod
{
    public static class NameGroupRegistry
    {
        private static readonly List<NameGroup> GroupsInternal = new List<NameGroup>();
        public static IReadOnlyList<NameGroup> Groups => GroupsInternal;

        public static void Load(string root = null)
        {
            // Cleared before any check, so a missing root or file leaves the registry empty rather
            // than holding the previous groups.
            GroupsInternal.Clear();
            if (string.IsNullOrEmpty(root)) root = MyNamesModMod.RootDir;
            if (string.IsNullOrEmpty(root)) return;

            string path = Path.Combine(root, "Config", "FactionGroups.xml");
            if (!File.Exists(path)) return;

            try
            {
                var doc = XDocument.Load(path);
                var groupElements = doc.Root?.Elements("Group");
                if (groupElements == null) return;

                foreach (var el in groupElements)
                {
                    NameGroup group = ParseGroupConfig(el);
                    if (group == null) continue;

                    LoadNameFiles(root, group);
                    if (group.HasNames) GroupsInternal.Add(group);
                }
            }
            catch (Exception ex)
            {
                // Any parse or read error ends the loop; groups added before the failing one stay
                // in the list.
                Log.Error("[MyNamesMod] XML Error: " + ex.Message);
            }
        }

        private static NameGroup ParseGroupConfig(XElement el)
        {
            // Groups without an id attribute are skipped, since the id also names the folder of
            // name files.
            string id = el.Attribute("id")?.Value;
            if (string.IsNullOrEmpty(id)) return null;

            var group = new NameGroup { GroupId = id };

            var techEl = el.Element("TechLevels");
            if (techEl != null)
            {
                // Entries that do not parse as a TechLevel name are skipped silently, and the
                // parse is case-sensitive.
                foreach (var li in techEl.Elements("li"))
                    if (Enum.TryParse(li.Value.Trim(), out TechLevel tl)) group.TechLevels.Add(tl);
            }

            var defEl = el.Element("FactionDefs");
            if (defEl != null)
            {
                foreach (var li in defEl.Elements("li")) group.FactionDefNames.Add(li.Value.Trim());
            }

            return group;
        }

        private static void LoadNameFiles(string root, NameGroup group)
        {
            string folder = Path.Combine(root, "Names", group.GroupId);
            // A group without its folder keeps empty lists and Load then drops it.
            if (!Directory.Exists(folder)) return;

            LoadInto(folder, "First_Male.txt", group.MaleFirsts);
            LoadInto(folder, "First_Female.txt", group.FemaleFirsts);
            LoadInto(folder, "First_Neutral.txt", group.NeutralFirsts);
            LoadInto(folder, "Last.txt", group.Lasts);
            LoadInto(folder, "Nick.txt", group.Nicks);
        }

        private static void LoadInto(string folder, string fileName, List<string> target)
        {
            string filePath = Path.Combine(folder, fileName);
            if (!File.Exists(filePath)) return;

            foreach (var line in File.ReadLines(filePath))
            {
                var t = line.Trim();
                // Lines are trimmed, and blank lines and lines starting with # are ignored.
                // Duplicates are kept, so a name listed twice in a four-line file is drawn half
                // the time.
                if (!string.IsNullOrEmpty(t) && !t.StartsWith("#")) target.Add(t);
            }
        }
    }
}
