// Stand-in of the host's driver: reads the commands of a run (one a line, from standard input or a
// test's text), hands each to the stand-in that answers it, and keeps the queued answers of boxes and
// pickers. Not part of Unity's API: the start and the stand-ins use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace StandIn
{
    /// <summary>Marks a static method <c>void M(string[] args)</c> as the handler of a command verb.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string verb) { Verb = verb; }
        public string Verb { get; }
    }

    /// <summary>
    /// A shown user interface the UI commands act on: UI Toolkit documents, uGUI buttons, editor windows.
    /// Each stand-in that shows controls adds one to <see cref="Host.Surfaces"/>.
    /// </summary>
    public interface ISurface
    {
        /// <summary>Lines of the shown tree (type, name, text or value, hidden/disabled); all of it when name is null.</summary>
        IEnumerable<string> Dump(string name);
        /// <summary>Clicks the shown, enabled element of that name (count 2: a double-click); false when there is none.</summary>
        bool Click(string name, int count);
        /// <summary>Sets the value of the shown, enabled field of that name with its change event; false when there is none.</summary>
        bool Set(string name, string value);
    }

    public static class Host
    {
        public static readonly List<ISurface> Surfaces = new List<ISurface>();

        static Dictionary<string, Action<string[]>> commands;

        /// <summary>Answers queued by <c>answer yes|no|ok|cancel</c>, taken by the next box or dialog.</summary>
        public static readonly Queue<string> Answers = new Queue<string>();

        /// <summary>Paths queued by <c>file PATH</c> (null for a bare <c>file</c>: a cancel), taken by the next picker.</summary>
        public static readonly Queue<string> Files = new Queue<string>();

        /// <summary>Called once a frame, after the scripts' LateUpdate (UI schedules, editor OnGUI, ...).</summary>
        public static event Action AfterFrame;

        /// <summary>The mode the start runs in: player, editor or licence-admin.</summary>
        public static string Mode { get; set; } = "player";

        /// <summary>True while a command runs.</summary>
        public static bool Executing { get; private set; }

        /// <summary>Set when a command failed; the start returns a non-zero code.</summary>
        public static bool HadError { get; set; }

        public static TextWriter Out { get; set; } = Console.Out;

        public static void Print(string line) { Out.WriteLine(line); Out.Flush(); }

        public static void Error(string line) { HadError = true; Print("error: " + line); }

        /// <summary>The next queued answer, or <paramref name="fallback"/> when none is queued.</summary>
        public static string NextAnswer(string fallback) => Answers.Count > 0 ? Answers.Dequeue() : fallback;

        /// <summary>The next queued path; null when the picker is cancelled or nothing is queued.</summary>
        public static string NextFile() => Files.Count > 0 ? Files.Dequeue() : null;

        public static void RaiseAfterFrame() => AfterFrame?.Invoke();

        static void Load()
        {
            if (commands != null) return;
            commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in typeof(Host).Assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (var attribute in method.GetCustomAttributes<CommandAttribute>())
                        commands[attribute.Verb] = args => method.Invoke(null, new object[] { args });
        }

        [Command("answer")]
        static void Answer(string[] args) => Answers.Enqueue(args.Length > 0 ? args[0].ToLowerInvariant() : "cancel");

        [Command("file")]
        static void File(string[] args) => Files.Enqueue(args.Length > 0 ? string.Join(" ", args) : null);

        [Command("click")]
        static void Click(string[] args) => Press(args, 1);

        [Command("dblclick")]
        static void DoubleClick(string[] args) => Press(args, 2);

        static void Press(string[] args, int count)
        {
            var name = string.Join(" ", args);
            if (!Surfaces.ToArray().Any(s => s.Click(name, count)))
                Error($"no shown, enabled element '{name}' to click");
        }

        [Command("set")]
        static void Set(string[] args)
        {
            var name = args.Length > 0 ? args[0] : "";
            var value = string.Join(" ", args.Skip(1));
            if (!Surfaces.ToArray().Any(s => s.Set(name, value)))
                Error($"no shown, enabled field '{name}' to set");
        }

        [Command("dump")]
        static void Dump(string[] args)
        {
            var name = args.Length > 0 ? string.Join(" ", args) : null;
            foreach (var surface in Surfaces.ToArray())
                foreach (var line in surface.Dump(name))
                    Print(line);
        }

        /// <summary>Splits a command line into words; double quotes keep spaces inside a word.</summary>
        public static string[] Split(string line)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear(); any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }

        /// <summary>Runs one command line; false once <c>quit</c> ended the run.</summary>
        public static bool Execute(string line)
        {
            Load();
            var words = Split(line.Trim());
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            if (!commands.TryGetValue(words[0], out var handler))
            {
                Error($"unknown command '{words[0]}'");
                return true;
            }
            try
            {
                Executing = true;
                try
                {
                    handler(words.Skip(1).ToArray());
                }
                finally
                {
                    Executing = false;
                }
                Player.QuitIfRequested();
            }
            catch (QuitException)
            {
                return false;
            }
            catch (TargetInvocationException e) when (e.InnerException is QuitException)
            {
                return false;
            }
            catch (TargetInvocationException e)
            {
                Error($"{words[0]}: {e.InnerException}");
            }
            return true;
        }

        /// <summary>Runs every line of <paramref name="input"/> until its end or <c>quit</c>.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line)) break;
        }
    }

    /// <summary>Thrown by the <c>quit</c> handler once the application has quit, to end the run.</summary>
    public sealed class QuitException : Exception { }
}
