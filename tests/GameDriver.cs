using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jewels.Tests
{
    /// <summary>
    /// Runs the real Game the way Program does, in a fresh working folder, but one frame at a
    /// time: each step hands the window's events to MonoGame and then ticks the game. Keys are
    /// put where MonoGame's own key events put them; the mouse is the X server's, moved and
    /// clicked with xdotool.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        static readonly Assembly monoGame = typeof(Microsoft.Xna.Framework.Game).Assembly;
        static readonly BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public readonly Game Game;
        public readonly string Folder;
        readonly object platform;
        readonly MethodInfo pumpEvents;
        readonly List<Keys> keys;
        readonly FieldInfo exiting;

        /// <summary>True once the game has asked to exit: MonoGame has then run EndRun and
        /// unloaded the content, and Game.Run would leave its loop.</summary>
        public bool Ended { get; private set; }
        readonly string oldFolder = Environment.CurrentDirectory;

        public GameDriver(Action<string> prepareFolder = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "jewels-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            prepareFolder?.Invoke(Folder);
            Environment.CurrentDirectory = Folder;

            Game = new Game();
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", any).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", any);
            exiting = platform.GetType().GetField("_isExiting", any);
            keys = (List<Keys>)typeof(Keyboard).GetField("_keys", any).GetValue(null);
            keys.Clear();

            typeof(Microsoft.Xna.Framework.Game).GetMethod("DoInitialize", any).Invoke(Game, null);
            Delegate show = (Delegate)monoGame.GetType("Sdl+Window").GetField("Show", any).GetValue(null);
            show.DynamicInvoke(Game.Window.Handle);
            Step(3);
        }

        /// <summary>Runs frames, each at least the given number of milliseconds long.</summary>
        public void Step(int frames = 1, int frameMs = 0)
        {
            for (int i = 0; i < frames && !Ended; i++)
            {
                if (frameMs > 0)
                    Thread.Sleep(frameMs);
                pumpEvents.Invoke(platform, null);
                Game.Tick();
                Ended = (int)exiting.GetValue(platform) > 0;
            }
        }

        /// <summary>Runs frames until the condition holds; fails after the given count.</summary>
        public void StepUntil(Func<bool> condition, int maxFrames = 600, int frameMs = 10)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Step(1, frameMs);
            Xunit.Assert.True(condition(), "the game did not reach the expected state");
        }

        /// <summary>Leaves the title screen and waits until the board has slid in and settled.</summary>
        public Board StartPlay()
        {
            Press(Keys.Enter);
            Board board = Game.PlayBoard;
            StepUntil(() => board.TopLeft.X >= 10 && board.CurrentlyMovingJewels == 0);
            return board;
        }

        /// <summary>Holds a key for one frame, then lets it go for a few. The game has no fixed
        /// time step, so on a slow machine a longer hold would outlast the typing repeat delay.</summary>
        public void Press(Keys key)
        {
            keys.Add(key);
            Step(1, 10);
            keys.Remove(key);
            Step(3, 10);
        }

        public void Hold(Keys key) { keys.Add(key); }

        public void Release(Keys key) { keys.Remove(key); }

        /// <summary>Moves the pointer to a point of the 800x550 virtual screen.</summary>
        public void MoveTo(float x, float y)
        {
            Matrix m = Game.SpriteScale;
            MoveToWindow((int)(x * m.M11 + m.Translation.X), (int)(y * m.M22 + m.Translation.Y));
        }

        /// <summary>Moves the pointer to a pixel of the window.</summary>
        public void MoveToWindow(int x, int y)
        {
            Rectangle window = Game.Window.ClientBounds;
            XDoTool("mousemove " + (window.X + x) + " " + (window.Y + y));
            Step(2, 10);
        }

        /// <summary>Swaps two board cells by clicking one, then the other.</summary>
        public void ClickSwap(Board board, int ax, int ay, int bx, int by)
        {
            int t = board.TileSize;
            Click(board.TopLeft.X + ax * t + t / 2, board.TopLeft.Y + ay * t + t / 2);
            Click(board.TopLeft.X + bx * t + t / 2, board.TopLeft.Y + by * t + t / 2);
        }

        /// <summary>Clicks a button of the open message dialog, laid out as the dialog lays it.</summary>
        public void ClickDialogButton(int index)
        {
            MessageDialog dialog = Game.GameMessageDialog;
            List<int> widths = Field<List<int>>(dialog, "buttonWidths");
            int spacing = Field<int>(dialog, "buttonSpacing");
            Rectangle rect = dialog.DialogRect;
            float x = rect.X + (rect.Width / 2 - Field<int>(dialog, "totalButtonWidth") / 2);
            for (int i = 0; i < index; i++)
                x += widths[i] + spacing;
            Click(x + widths[index] / 2, rect.Y + rect.Height - 50);
        }

        /// <summary>The colours of a part of the last frame, given in virtual screen pixels.</summary>
        public Color[] Pixels(Rectangle area)
        {
            Matrix m = Game.SpriteScale;
            Rectangle r = new Rectangle((int)(area.X * m.M11 + m.Translation.X), (int)(area.Y * m.M22 + m.Translation.Y),
                (int)(area.Width * m.M11), (int)(area.Height * m.M22));
            Color[] data = new Color[r.Width * r.Height];
            Game.GraphicsDevice.GetBackBufferData(r, data, 0, data.Length);
            return data;
        }

        /// <summary>Presses the left button for a few frames, then lets it go.</summary>
        public void Click(float x, float y)
        {
            MoveTo(x, y);
            XDoTool("mousedown 1");
            Step(3, 10);
            XDoTool("mouseup 1");
            Step(3, 10);
        }

        /// <summary>Resizes the game's window as a user would.</summary>
        public void ResizeWindow(int width, int height)
        {
            string window = XDoTool("search --pid " + Environment.ProcessId).Split('\n')[0];
            XDoTool("windowsize " + window + " " + width + " " + height);
        }

        static string XDoTool(string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, any).GetValue(owner);
        }

        public void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, any).SetValue(owner, value);
        }

        public void Dispose()
        {
            keys.Clear();
            // The game leaves its wave bank to the finalizer, which would free the sounds' OpenAL
            // buffers by number in the next game's sound system; freed now, they go with this one.
            Field<IDisposable>(Game, "waveBank").Dispose();
            Game.Dispose();
            // Disposing a game shuts OpenAL down but leaves the sound system marked as set up,
            // with its pool of instances whose sources died with it; cleared, the next game's
            // sounds bring OpenAL up again.
            FieldInfo state = typeof(Microsoft.Xna.Framework.Audio.SoundEffect).GetField("_systemState", any);
            state.SetValue(null, Enum.Parse(state.FieldType, "NotInitialized"));
            Type pool = monoGame.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            foreach (string list in new[] { "_playingInstances", "_pooledInstances" })
                ((System.Collections.IList)pool.GetField(list, any).GetValue(null)).Clear();
            Environment.CurrentDirectory = oldFolder;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
