// The Player: plays the Unity engine's part for one run of the game. It sets up
// the device, creates the camera object with GameScript (GameView), then reads a
// script, one command a line, and turns it into frames and input for EngineLoop.
//
//   dotnet run --project stubs/Player -- [script] [--size WxH] [--platform <RuntimePlatform>] [--dpi N]
//
// Commands: wait <seconds> | click <x> <y> | click <ElementName> | drag <x1> <y1> <x2> <y2>
//           | key <KeyCode> | screen | quit      (blank lines and lines starting with # are skipped)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Parses the command-line options into EngineLoop's screen, platform and device settings. It
    /// then reads a script from a file or standard input and passes each trimmed line that is not
    /// blank or a # comment to Execute. The run stops when the script ends, when a command returns
    /// false, or when Application.Quit sets QuitRequested. Execute feeds input to EngineLoop before
    /// running frames: a click moves the pointer, then presses and releases "Fire1" over three
    /// frames, and a drag moves in DragSteps steps. A bad command prints an error and the run goes
    /// on; a bad argument exits with 2, and an exception exits with 1. The screen command merges
    /// consecutive quads that share a texture, an alpha, a rounded top and a rounded height into
    /// one counted line.
    /// </summary>
    public static class Program
    {
        const int DragSteps = 5;

        public static int Main(string[] args)
        {
            string scriptPath = null;
            int width = 1280;
            int height = 720;
            float dpi = 96f;
            var platform = RuntimePlatform.WindowsPlayer;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--size" && i + 1 < args.Length)
                {
                    var parts = args[++i].ToLowerInvariant().Split('x');
                    if (parts.Length != 2 || !int.TryParse(parts[0], out width) || !int.TryParse(parts[1], out height) ||
                        width <= 0 || height <= 0)
                    {
                        return Usage("bad --size " + args[i]);
                    }
                }
                else if (arg == "--platform" && i + 1 < args.Length)
                {
                    if (!Enum.TryParse(args[++i], true, out platform) || !Enum.IsDefined(typeof(RuntimePlatform), platform))
                    {
                        return Usage("unknown platform " + args[i] + " (one of " + string.Join(", ", Enum.GetNames(typeof(RuntimePlatform))) + ")");
                    }
                }
                else if (arg == "--dpi" && i + 1 < args.Length)
                {
                    if (!float.TryParse(args[++i], NumberStyles.Float, CultureInfo.InvariantCulture, out dpi) || dpi <= 0)
                    {
                        return Usage("bad --dpi " + args[i]);
                    }
                }
                else if (arg.StartsWith("--") || scriptPath != null)
                {
                    return Usage("unexpected argument " + arg);
                }
                else
                {
                    scriptPath = arg;
                }
            }

            EngineLoop.SetScreen(width, height, dpi);
            EngineLoop.Platform = platform;
            EngineLoop.Device = platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android
                ? UnityEngine.DeviceType.Handheld
                : UnityEngine.DeviceType.Desktop;

            TextReader script;
            try
            {
                script = scriptPath == null ? Console.In : new StreamReader(scriptPath);
            }
            catch (Exception e)
            {
                return Usage("cannot read " + scriptPath + ": " + e.Message);
            }

            try
            {
                GameView.Start();
                string line;
                while (!EngineLoop.QuitRequested && (line = script.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    Console.WriteLine("> " + line);
                    if (!Execute(line))
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[error] " + e);
                return 1;
            }
            finally
            {
                if (scriptPath != null)
                {
                    script.Dispose();
                }
            }
            return 0;
        }

        static int Usage(string problem)
        {
            Console.Error.WriteLine(problem);
            Console.Error.WriteLine("usage: Player [script] [--size WxH] [--platform <RuntimePlatform>] [--dpi N]");
            return 2;
        }

        /// <summary>Runs one command; false ends the run.</summary>
        public static bool Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            switch (command)
            {
                case "wait":
                    if (words.Length != 2 || !TryNumber(words[1], out float seconds) || seconds < 0)
                    {
                        return Error("usage: wait <seconds>");
                    }
                    // In this stub, time advances by a fixed FrameTime each frame, unlike a Unity
                    // player, whose deltaTime follows the real clock, so a wait runs a count of
                    // frames. For example, 0.5 seconds at 1/30 is 15 frames, and a wait of at most
                    // half a frame runs none.
                    Frames((int)Math.Round(seconds / EngineLoop.FrameTime));
                    return true;

                case "click":
                    if (words.Length == 3 && TryNumber(words[1], out float x) && TryNumber(words[2], out float y))
                    {
                        Click(x, y);
                        return true;
                    }
                    if (words.Length == 2)
                    {
                        if (GameView.FindElementCentre(words[1], out float cx, out float cy, out string problem))
                        {
                            Click(cx, cy);
                        }
                        else
                        {
                            Error(problem);
                        }
                        return true;
                    }
                    return Error("usage: click <x> <y> | click <ElementName>");

                case "drag":
                    if (words.Length != 5 ||
                        !TryNumber(words[1], out float x1) || !TryNumber(words[2], out float y1) ||
                        !TryNumber(words[3], out float x2) || !TryNumber(words[4], out float y2))
                    {
                        return Error("usage: drag <x1> <y1> <x2> <y2>");
                    }
                    Drag(x1, y1, x2, y2);
                    return true;

                case "key":
                    if (words.Length != 2 || !Enum.TryParse(words[1], true, out KeyCode key) ||
                        !Enum.IsDefined(typeof(KeyCode), key) || char.IsDigit(words[1][0]))
                    {
                        return Error("usage: key <KeyCode> (e.g. Escape, Space, C, F5)");
                    }
                    EngineLoop.PressKey(key);
                    Frame();
                    EngineLoop.ReleaseKey(key);
                    Frame();
                    return true;

                case "screen":
                    PrintScreen();
                    return true;

                case "quit":
                    return false;

                default:
                    return Error("unknown command " + words[0]);
            }
        }

        static bool Error(string message)
        {
            Console.WriteLine("[error] " + message);
            return true;
        }

        static bool TryNumber(string text, out float value) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        static void Frame()
        {
            if (!EngineLoop.QuitRequested)
            {
                EngineLoop.RunFrame();
            }
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>Screen coordinates (top-left origin) to the engine's (bottom-left origin).</summary>
        static void MoveTo(float x, float y)
        {
            EngineLoop.SetMousePosition(x, Screen.height - y);
        }

        static void Click(float x, float y)
        {
            MoveTo(x, y);
            Frame();
            EngineLoop.PressButton("Fire1");
            Frame();
            EngineLoop.ReleaseButton("Fire1");
            Frame();
        }

        static void Drag(float x1, float y1, float x2, float y2)
        {
            MoveTo(x1, y1);
            Frame();
            EngineLoop.PressButton("Fire1");
            Frame();
            for (int i = 1; i <= DragSteps; i++)
            {
                float t = i / (float)DragSteps;
                MoveTo(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
                Frame();
            }
            EngineLoop.ReleaseButton("Fire1");
            Frame();
        }

        /// <summary>
        /// The visible texts with their rectangles, then the quads of the last frame. Quads
        /// in a row (same texture, alpha, top and height, drawn one after another, such as
        /// the glyphs of a line of text) are merged into one line with their count.
        /// </summary>
        static void PrintScreen()
        {
            Console.WriteLine("screen " + Screen.width + "x" + Screen.height + ", frame " + EngineLoop.FrameCount);
            foreach (var text in GameView.VisibleTexts())
            {
                Console.WriteLine("  " + text);
            }

            var quads = EngineLoop.LastFrameQuads;
            int i = 0;
            while (i < quads.Count)
            {
                var first = quads[i];
                float left = first.X;
                float right = first.X + first.Width;
                int count = 1;
                while (i + count < quads.Count && SameRow(first, quads[i + count]))
                {
                    var next = quads[i + count];
                    left = Math.Min(left, next.X);
                    right = Math.Max(right, next.X + next.Width);
                    count++;
                }
                var line = new StringBuilder("  image ").Append(first.Texture);
                if (count > 1)
                {
                    line.Append(" x").Append(count);
                }
                line.Append(' ').Append(Rectangle(left, first.Y, right - left, first.Height));
                if (Alpha(first.Alpha) != Alpha(1f))
                {
                    line.Append(" alpha ").Append(Alpha(first.Alpha));
                }
                Console.WriteLine(line);
                i += count;
            }
        }

        static bool SameRow(EngineLoop.Quad a, EngineLoop.Quad b) =>
            a.Texture == b.Texture &&
            Alpha(a.Alpha) == Alpha(b.Alpha) &&
            Math.Round(a.Y) == Math.Round(b.Y) &&
            Math.Round(a.Height) == Math.Round(b.Height);

        static string Alpha(float alpha) => alpha.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>"x,y wxh" in whole pixels.</summary>
        public static string Rectangle(float x, float y, float width, float height) =>
            string.Format(CultureInfo.InvariantCulture, "{0},{1} {2}x{3}",
                Math.Round(x), Math.Round(y), Math.Round(width), Math.Round(height));
    }
}
