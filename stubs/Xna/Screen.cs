// Stand-in for XNA 3.1, which no registry serves: reads the commands on standard input, runs the
// frames they ask for, and prints what the last frame drew for `show`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// XNA has no Screen class. This one runs the game by calling Tick once per simulated frame at
    /// 60 frames a second, so "wait 0.5" runs 30 frames and "hold" runs at least one. It records
    /// what each frame draws so that "show" can print it.
    /// </summary>
    public static class Screen
    {
        private static List<string> s_current = new List<string>();
        private static List<string> s_last = new List<string>();
        private static readonly Dictionary<string, int> s_modelLines = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> s_modelCounts = new Dictionary<string, int>();
        private static readonly List<string> s_sounds = new List<string>();
        private static string s_sHeader = "frame 0 at 0.00 s";
        private static string s_sLastHeader = "frame 0 at 0.00 s";

        internal static Cue Music;

        /// <summary>Runs the commands from input until Exit or the end of input.</summary>
        public static void Run(Game game, TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (!Command(game, line, output))
                    return;
            }
        }

        internal static void Reset()
        {
            Keyboard.Held.Clear();
            Mouse.Left = Mouse.Right = false;
            Mouse.SetPosition(0, 0);
            s_current.Clear();
            s_last.Clear();
            s_sounds.Clear();
            Music = null;
        }

        /// <summary>Carries out one command; false once the game has exited.</summary>
        private static bool Command(Game game, string line, TextWriter output)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            float seconds;
            int x, y;
            switch (words[0])
            {
                case "show":
                    if (words.Length != 1)
                        break;
                    output.Write(Show());
                    return true;
                case "wait":
                    if (words.Length != 2 || !TryFloat(words[1], out seconds))
                        break;
                    return RunFrames(game, seconds, 0);
                case "mouse":
                    if (words.Length != 3 || !int.TryParse(words[1], out x) || !int.TryParse(words[2], out y))
                        break;
                    Mouse.SetPosition(x, y);
                    return true;
                case "hold":
                    if (words.Length != 3 || !TryFloat(words[2], out seconds))
                        break;
                    List<Keys> keys = new List<Keys>();
                    bool left = false, right = false;
                    foreach (string name in words[1].Split('+'))
                    {
                        Keys key;
                        if (name == "LeftButton")
                            left = true;
                        else if (name == "RightButton")
                            right = true;
                        else if (Enum.TryParse(name, false, out key) && Enum.IsDefined(typeof(Keys), key) && !char.IsDigit(name[0]))
                            keys.Add(key);
                        else
                        {
                            output.WriteLine("? unknown key " + name);
                            return true;
                        }
                    }
                    foreach (Keys key in keys)
                        Keyboard.Held.Add(key);
                    Mouse.Left |= left;
                    Mouse.Right |= right;
                    bool running = RunFrames(game, seconds, 1);
                    foreach (Keys key in keys)
                        Keyboard.Held.Remove(key);
                    if (left)
                        Mouse.Left = false;
                    if (right)
                        Mouse.Right = false;
                    return running;
            }
            output.WriteLine("? " + line);
            return true;
        }

        private static bool TryFloat(string s, out float f)
        {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) && f >= 0;
        }

        private static bool RunFrames(Game game, float seconds, int minimum)
        {
            int frames = Math.Max(minimum, (int)Math.Round(seconds * 60));
            for (int i = 0; i < frames; i++)
                if (!game.Tick())
                    return false;
            return true;
        }

        /// <summary>What the last frame drew, then the music and the sounds started since the last show.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(s_sLastHeader);
            foreach (string line in s_last)
                sb.AppendLine(line);
            sb.AppendLine("music " + (Music != null ? Music.Name : "none"));
            sb.AppendLine("sounds " + (s_sounds.Count > 0 ? string.Join(" ", s_sounds) : "none"));
            s_sounds.Clear();
            return sb.ToString();
        }

        internal static void BeginFrame(int frame, TimeSpan time)
        {
            s_current.Clear();
            s_modelLines.Clear();
            s_modelCounts.Clear();
            s_sHeader = string.Format(CultureInfo.InvariantCulture, "frame {0} at {1:0.00} s", frame, time.TotalSeconds);
        }

        internal static void EndFrame()
        {
            foreach (KeyValuePair<string, int> model in s_modelLines)
                s_current[model.Value] = "model " + model.Key + " x" + s_modelCounts[model.Key];
            List<string> swap = s_last;
            s_last = s_current;
            s_current = swap;
            s_sLastHeader = s_sHeader;
        }

        private static string Round(float f)
        {
            return ((int)Math.Round(f, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        internal static void Text(string text, Vector2 position, Color color)
        {
            s_current.Add("text \"" + text.Replace("\n", "\\n") + "\" at " + Round(position.X) + "," + Round(position.Y)
                + " color " + color.R + "," + color.G + "," + color.B);
        }

        internal static void Sprite(Texture2D texture, Vector2 position, Rectangle? source)
        {
            string line = "sprite " + texture.Name + " at " + Round(position.X) + "," + Round(position.Y);
            if (source.HasValue)
                line += " rect " + source.Value.X + "," + source.Value.Y + "," + source.Value.Width + "," + source.Value.Height;
            s_current.Add(line);
        }

        internal static void Model(string name)
        {
            if (!s_modelLines.ContainsKey(name))
            {
                s_modelLines[name] = s_current.Count;
                s_modelCounts[name] = 0;
                s_current.Add(null);
            }
            s_modelCounts[name]++;
        }

        internal static void Sound(string name)
        {
            if (!s_sounds.Contains(name))
                s_sounds.Add(name);
        }
    }
}
