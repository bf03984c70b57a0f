// The start: builds the scene, runs the frame loop and takes typed commands, as the engine's player would.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ToggleButton = RENNOTIA.UI.ToggleButton;
using RENNOTIA.OGAT;

namespace OGATPlayer
{
	public static class Program
	{
		/// <summary>
		/// How many frames run after the scene is built and after each command before the screen is
		/// printed, so that the effects of a command show up in the printout that follows it.
		/// </summary>
		const int defaultFrames = 10;

		/// <summary>
		/// Returns 0 on a normal end and 2 on a usage error, a missing settings.ini, or one that
		/// does not switch the dedicated server on.
		/// </summary>
		public static int Main(string[] args)
		{
			bool dedicated = false;
			int runFrames = -1;
			// Each argument must be one of the two flags. "--frames" takes the next argument as
			// its count, and int.Parse throws if that argument is not a number. Anything else,
			// including "--frames" as the last argument, prints the usage line and exits with 2.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--dedicated") dedicated = true;
				else if (args[i] == "--frames" && i + 1 < args.Length) runFrames = int.Parse(args[++i], CultureInfo.InvariantCulture);
				else
				{
					Console.Error.WriteLine("usage: player [--dedicated] [--frames N]");
					return 2;
				}
			}

			// The dedicated server is switched on by settings.ini in the data folder (Config.loadIniSettings).
			string ini = Path.Combine(Application.dataPath, "settings.ini");
			// This runs before Scene.Build, so a missing file is reported without building
			// anything. The file's contents can only be judged after the build, which happens
			// further down.
			if (dedicated && !File.Exists(ini))
			{
				Console.Error.WriteLine("--dedicated: no settings.ini in " + Application.dataPath + " (dedicated_active=1 switches the dedicated server on)");
				return 2;
			}

			// the installed data folder holds maps/ (CustomMaps lists the local maps there)
			Directory.CreateDirectory(Path.Combine(Application.dataPath, "maps"));

			Scene.Build();
			if (dedicated)
			{
				// Whether the flag is set is asked only after the scene has been built and woken,
				// so a file that exists but does not set dedicated_active=1 is still caught.
				if (!Config.dedicated_server_active)
				{
					Console.Error.WriteLine("--dedicated: " + ini + " does not set dedicated_active=1");
					return 2;
				}
				Console.WriteLine("dedicated server, settings from " + ini);
			}

			// Batch mode, e.g. "--frames 30": no input thread starts, exactly N frames run (0 is
			// allowed), and the screen is printed once.
			if (runFrames >= 0)
			{
				run(runFrames);
				print();
				return 0;
			}

			// Frames run all the time, at the engine's pace; each typed line is taken between frames.
			Thread reader = new Thread(readInput);
			// A background thread does not keep the process alive, so returning from Main ends the
			// program even while ReadLine is still blocked.
			reader.IsBackground = true;
			reader.Start();

			run(defaultFrames);
			print();
			// The loop ends on quitRequested, on "quit", or once standard input has ended and
			// every queued line has been taken.
			while (!Application.quitRequested)
			{
				string line;
				// TryTake does not block. With no line waiting, a single frame runs, so the game
				// keeps ticking at the fixed step while the user types.
				if (!lines.TryTake(out line))
				{
					// IsCompleted becomes true only after CompleteAdding and only once the queue
					// is empty, so lines typed before end of input are still handled.
					if (lines.IsCompleted) break;
					run(1);
					continue;
				}
				line = line.Trim();
				if (line.Length == 0) continue;
				if (line == "quit") break;
				// A failed command has already printed its own hint, so the screen is not printed
				// again.
				if (!command(line)) continue;
				print();
			}
			return 0;
		}

		/// <summary>
		/// This queue is shared by the reader thread, which adds lines, and the main loop, which
		/// takes them between frames. Engine calls therefore stay on the main thread.
		/// </summary>
		static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

		static void readInput()
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			// Marks end of input, so the main loop can stop once the queue has drained.
			lines.CompleteAdding();
		}

		// one typed command; false when nothing was done
		static bool command(string line)
		{
			// Takes the first space-separated word as the command and leaves the rest in line. For
			// example, "click Start game" gives cmd "click" and line "Start game".
			string cmd = word(ref line);
			switch (cmd)
			{
				case "click":
					// The frames still run even when nothing was clicked, and the command counts
					// as done.
					if (!GUIHost.Click(line)) Console.WriteLine("(no enabled button or toggle \"" + line + "\" on screen)");
					run(defaultFrames);
					return true;
				case "type":
				{
					string field = word(ref line);
					GUIHost.Type(field, line);
					run(defaultFrames);
					return true;
				}
				case "slide":
				{
					int index;
					float value;
					// NumberStyles.None accepts only plain digits for the index: no sign and no
					// spaces. "slide 2 0.5" gives index 2 and value 0.5, read with the invariant
					// culture.
					if (!int.TryParse(word(ref line), NumberStyles.None, CultureInfo.InvariantCulture, out index)
						|| !float.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						Console.WriteLine("(slide N VALUE)");
						return false;
					}
					GUIHost.Slide(index, value);
					run(defaultFrames);
					return true;
				}
				case "press":
				case "hold":
				case "release":
				{
					KeyCode key;
					// The key name is matched without regard to case. Enum.TryParse also accepts a
					// number in place of a name.
					if (!Enum.TryParse(line, true, out key))
					{
						Console.WriteLine("(unknown key \"" + line + "\")");
						return false;
					}
					if (cmd == "press") Input.Press(key);
					else Input.SetHeld(key, cmd == "hold");
					run(defaultFrames);
					return true;
				}
				case "mouse":
				{
					float x, y;
					string sx = word(ref line);
					if (!float.TryParse(sx, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
						|| !float.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
					{
						Console.WriteLine("(mouse X Y)");
						return false;
					}
					Input.SetMousePosition(new Vector3(x, y, 0f));
					run(defaultFrames);
					return true;
				}
				case "send":
				{
					// The object name is a single word here, so objects whose names contain spaces
					// can be reached with "ui" but not with "send". The optional argument is the
					// whole rest of the line.
					GameObject go = GameObject.Find(word(ref line));
					string method = word(ref line);
					if (go == null || method.Length == 0)
					{
						Console.WriteLine("(send OBJECT METHOD [ARG]: no active object of that name)");
						return false;
					}
					if (line.Length == 0) go.SendMessage(method);
					else go.SendMessage(method, line);
					run(defaultFrames);
					return true;
				}
				case "ui":
				{
					// Unlike "send", the whole rest of the line is the name, so names with spaces
					// work.
					GameObject go = GameObject.Find(line);
					if (go == null)
					{
						Console.WriteLine("(no active object \"" + line + "\")");
						return false;
					}
					// the pointer comes over it, clicks and moves away
					UIHost.Enter(go);
					// The click happens while the pointer is over the object. Frames run before
					// the exit so the hover and click states take effect, and more frames run
					// after it so the exit is seen too.
					UIHost.Click(go);
					run(defaultFrames);
					UIHost.Exit(go);
					run(defaultFrames);
					return true;
				}
				case "frames":
				{
					int n;
					// NumberStyles.None rejects negative counts. "frames 0" is accepted and runs
					// nothing.
					if (!int.TryParse(line, NumberStyles.None, CultureInfo.InvariantCulture, out n))
					{
						Console.WriteLine("(frames N)");
						return false;
					}
					run(n);
					return true;
				}
				// Does nothing but report success, so the main loop prints the screen again.
				case "screen":
					return true;
				default:
					Console.WriteLine("(commands: click CAPTION | type FIELD TEXT | slide N VALUE | press KEY | hold KEY | release KEY | mouse X Y | send OBJECT METHOD [ARG] | ui OBJECT | frames N | screen | quit)");
					return false;
			}
		}

		/// <summary>
		/// Splits at the first space only and trims leading spaces from the rest. "type name  Bob"
		/// gives "type", then "name" with the rest "Bob". With no space, the whole line is returned
		/// and line becomes empty.
		/// </summary>
		static string word(ref string line)
		{
			int sp = line.IndexOf(' ');
			string w = sp < 0 ? line : line.Substring(0, sp);
			line = sp < 0 ? string.Empty : line.Substring(sp + 1).TrimStart();
			return w;
		}

		/// <summary>
		/// A single clock over the whole run. nextFrame is the earliest time, in seconds on this
		/// clock, at which the next frame may start.
		/// </summary>
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double nextFrame;

		// n frames, each no sooner than the engine's fixed step after the one before
		static void run(int n)
		{
			// Each frame waits until nextFrame and then schedules the next one a step later. With
			// nextFrame 1.00, a step of 0.02 and now 0.99, it sleeps 0.01 and nextFrame becomes
			// 1.02. If the frame is late (now 1.05), there is no sleep and nextFrame becomes 1.07,
			// so lost time is not caught up in a burst.
			for (int i = 0; i < n && !Application.quitRequested; i++)
			{
				double now = clock.Elapsed.TotalSeconds;
				if (now < nextFrame) Thread.Sleep(TimeSpan.FromSeconds(nextFrame - now));
				nextFrame = Math.Max(nextFrame, now) + Time.fixedDeltaTime;
				Engine.RunFrame();
			}
		}

		static void print()
		{
			Game game = Game.instance;
			// Prints the name of the current state's GameObject (for example "Login"), or "-" when
			// there is no Game or no state yet.
			string state = game != null && game.currentState != null ? game.currentState.gameObject.name : "-";
			Console.WriteLine("=== state: " + state + " ===");
			Console.Write(GUIHost.Screen());
			// the uGUI pages on show: their texts, and the buttons `ui NAME` clicks (x: toggled)
			string buttons = string.Empty;
			// Walks every MonoBehaviour found. Enabled, non-empty Text components are printed with
			// their newlines turned into " / ". ToggleButtons are listed with "(x)" when toggled,
			// and interactable uGUI Buttons and RENNOTIA Buttons are listed by object name.
			foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			{
				Text text = mb as Text;
				if (text != null && text.enabled && text.text.Length > 0) Console.WriteLine("[ui text] " + text.text.Replace("\n", " / "));
				ToggleButton toggle = mb as ToggleButton;
				if (toggle != null) buttons += " " + mb.name + (toggle.toggled ? "(x)" : string.Empty);
				if ((mb is UnityEngine.UI.Button && ((UnityEngine.UI.Button)mb).interactable) || mb is RENNOTIA.UI.Button) buttons += " " + mb.name;
			}
			if (buttons.Length > 0) Console.WriteLine("[ui buttons]" + buttons);
			Console.WriteLine("===");
		}
	}
}
