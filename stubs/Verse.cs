/*
 * Stand-in for the game's Verse namespace, not the game: only the members the mod calls, plus what
 * the tests and the example need to play the game's part. Settings are kept as small XML files in
 * Mod.SettingsFolder, and Listing_Standard writes each control it draws as a line of text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class ModContentPack
    {
        public readonly string RootDir;

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
        }
    }

    public abstract class Mod
    {
        // Chosen by the game's part: where settings files are read and written.
        public static string SettingsFolder = "Settings";

        private ModSettings modSettings;

        /// <summary>
        /// The content pack is dropped here, while the game's Mod keeps it and returns it from its
        /// Content property.
        /// </summary>
        protected Mod(ModContentPack content)
        {
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                string path = SettingsPath(typeof(T));
                if (File.Exists(path)) Scribe_Values.Expose(modSettings, XElement.Load(path), false);
            }
            return (T)modSettings;
        }

        public void WriteSettings()
        {
            if (modSettings == null) return;
            var root = new XElement("SettingsBlock");
            Scribe_Values.Expose(modSettings, root, true);
            Directory.CreateDirectory(SettingsFolder);
            root.Save(SettingsPath(modSettings.GetType()));
        }

        private static string SettingsPath(Type type) => Path.Combine(SettingsFolder, type.Name + ".xml");

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class Scribe_Values
    {
        private static XElement node;
        private static bool saving;

        internal static void Expose(ModSettings settings, XElement element, bool save)
        {
            node = element;
            saving = save;
            try { settings.ExposeData(); }
            finally { node = null; }
        }

        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (node == null) return;
            if (saving)
            {
                node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
                return;
            }
            XElement el = node.Element(label);
            value = el == null ? defaultValue : (T)Convert.ChangeType(el.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class Log
    {
        public static void Message(string text) => Console.Out.WriteLine(text);

        public static void Error(string text) => Console.Error.WriteLine(text);
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        // max is exclusive, as in the game's int overload.
        public static int Range(int min, int max) => random.Next(min, max);

        public static bool Chance(float chance) => random.NextDouble() < chance;
    }

    public class Listing_Standard
    {
        // The player's input for the next draw: a checkbox to toggle, a slider value, a button to press.
        public static bool ToggleInput;
        public static float? SliderInput;
        public static string ButtonInput;

        /// <summary>
        /// The game's Listing_Standard lays its controls out in this rect and reads mouse input.
        /// Here Begin ignores the rect, Gap ignores its height, and each control prints one line of
        /// text and takes the static inputs instead of clicks.
        /// </summary>
        public void Begin(Rect rect)
        {
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            if (ToggleInput) checkOn = !checkOn;
            ToggleInput = false;
            Console.Out.WriteLine((checkOn ? "[x] " : "[ ] ") + label);
        }

        public void Gap(float gapHeight = 12f) => Console.Out.WriteLine();

        public void Label(string label) => Console.Out.WriteLine(label);

        public float Slider(float val, float min, float max)
        {
            if (SliderInput.HasValue) val = Math.Max(min, Math.Min(max, SliderInput.Value));
            SliderInput = null;
            Console.Out.WriteLine($"<{min} -- {val.ToString(CultureInfo.InvariantCulture)} -- {max}>");
            return val;
        }

        public bool ButtonText(string label)
        {
            bool pressed = ButtonInput == label;
            if (pressed) ButtonInput = null;
            Console.Out.WriteLine($"[{label}]");
            return pressed;
        }

        public void GapLine() => Console.Out.WriteLine("----");

        public void End()
        {
            ToggleInput = false;
            SliderInput = null;
            ButtonInput = null;
        }
    }

    public enum Gender { None, Male, Female }

    public abstract class Name
    {
        public abstract string ToStringFull { get; }
    }

    public class NameTriple : Name
    {
        public readonly string First;
        public readonly string Nick;
        public readonly string Last;

        public NameTriple(string first, string nick, string last)
        {
            First = first; Nick = nick; Last = last;
        }

        public override string ToStringFull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Nick == First || Nick == Last ? $"{First} {Last}" : $"{First} '{Nick}' {Last}";
        }
    }

    public class PawnKindDef
    {
        public string defName;
    }

    public class RaceProperties
    {
        public bool Humanlike = true;
        public bool IsMechanoid;
    }

    public class Pawn
    {
        public int thingIDNumber;
        public Pawn_GeneTracker genes;
        public PawnKindDef kindDef;
        public Faction Faction;
        public RaceProperties RaceProps = new RaceProperties();
        public Gender gender;

        private Name nameInt;

        public Name Name
        {
            get => nameInt;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => nameInt = value;
        }
    }

    public enum ProgramState { Entry, Playing }

    public static class Current
    {
        public static ProgramState ProgramState = ProgramState.Entry;
    }

    public class Game
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitNewGame() => Current.ProgramState = ProgramState.Playing;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadGame() => Current.ProgramState = ProgramState.Playing;
    }

    public class Window
    {
    }

    public class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();

        public void Add(Window window) => windows.Add(window);

        public bool TryRemove(Window window) => windows.Remove(window);

        public bool IsOpen<T>() => windows.Exists(w => w is T);
    }

    public static class Find
    {
        public static readonly WindowStack WindowStack = new WindowStack();
    }
}
