// Stand-in for UnityEngine.Windows.Speech (the Windows speech engine): GrammarRecognizer reads its
// SRGS grammar file; the run's `say PHRASE [KEY=VALUE ...]` command stands for what was heard and
// raises OnPhraseRecognized on every running recognizer, with those semantic meanings. A phrase whose
// words are all in the grammar is heard with High confidence, any other with Low (dropped by a
// recognizer whose minimum confidence is higher).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace UnityEngine.Windows.Speech
{
    public enum ConfidenceLevel { High, Medium, Low, Rejected }

    public struct SemanticMeaning
    {
        public string key;
        public string[] values;
    }

    public struct PhraseRecognizedEventArgs
    {
        public readonly ConfidenceLevel confidence;
        public readonly SemanticMeaning[] semanticMeanings;
        public readonly string text;
        public readonly DateTime phraseStartTime;
        public readonly TimeSpan phraseDuration;

        internal PhraseRecognizedEventArgs(string text, ConfidenceLevel confidence, SemanticMeaning[] semanticMeanings, DateTime phraseStartTime, TimeSpan phraseDuration)
        {
            this.text = text;
            this.confidence = confidence;
            this.semanticMeanings = semanticMeanings;
            this.phraseStartTime = phraseStartTime;
            this.phraseDuration = phraseDuration;
        }
    }

    public abstract class PhraseRecognizer : IDisposable
    {
        public delegate void PhraseRecognizedDelegate(PhraseRecognizedEventArgs args);

        public event PhraseRecognizedDelegate OnPhraseRecognized;

        internal static readonly List<PhraseRecognizer> Running = new List<PhraseRecognizer>();

        protected PhraseRecognizer(ConfidenceLevel minimumConfidence) { MinimumConfidence = minimumConfidence; }

        internal ConfidenceLevel MinimumConfidence { get; }

        public bool IsRunning => Running.Contains(this);

        public void Start()
        {
            if (!IsRunning) Running.Add(this);
        }

        public void Stop() => Running.Remove(this);

        public void Dispose() => Stop();

        internal abstract ConfidenceLevel Hear(string phrase);

        internal void Raise(PhraseRecognizedEventArgs args) => OnPhraseRecognized?.Invoke(args);
    }

    public sealed class GrammarRecognizer : PhraseRecognizer
    {
        readonly HashSet<string> words;

        public GrammarRecognizer(string grammarFilePath, ConfidenceLevel minimumConfidence = ConfidenceLevel.Medium) : base(minimumConfidence)
        {
            GrammarFilePath = grammarFilePath;
            // The spoken words are the text of the grammar's elements, without its <tag> scripts.
            var grammar = XDocument.Load(grammarFilePath);
            words = new HashSet<string>(grammar.Descendants().Where(e => e.Name.LocalName != "tag")
                .SelectMany(e => e.Nodes().OfType<XText>()).SelectMany(t => Words(t.Value)), StringComparer.OrdinalIgnoreCase);
        }

        public string GrammarFilePath { get; }

        internal override ConfidenceLevel Hear(string phrase)
        {
            var heard = Words(phrase).ToArray();
            // Only High or Low ever comes out here, by whether every word is in the grammar;
            // Unity's Windows engine can also report Medium.
            return heard.Length > 0 && heard.All(words.Contains) ? ConfidenceLevel.High : ConfidenceLevel.Low;
        }

        static IEnumerable<string> Words(string text) => text.Split(new[] { ' ', '\t', '\r', '\n', ',', '.', '?', '!' }, StringSplitOptions.RemoveEmptyEntries);

        [Command("say")]
        static void Say(string[] args)
        {
            if (args.Length == 0)
            {
                Host.Error("say: no phrase");
                return;
            }
            var phrase = args[0];
            var meanings = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0], p => p[1])
                .Select(g => new SemanticMeaning { key = g.Key, values = g.ToArray() }).ToArray();
            var running = Running.ToArray();
            if (running.Length == 0)
            {
                Host.Error($"say: no speech recognizer is running to hear '{phrase}'");
                return;
            }
            // The duration is made up at 0.4 seconds a word (three words give 1.2 s), and the
            // start time is set back by it, where Unity reports the measured timing of the speech.
            var duration = TimeSpan.FromSeconds(0.4 * Words(phrase).Count());
            foreach (var recognizer in running)
            {
                var confidence = recognizer.Hear(phrase);
                if (confidence > recognizer.MinimumConfidence) continue;
                recognizer.Raise(new PhraseRecognizedEventArgs(phrase, confidence, meanings.Length > 0 ? meanings : null, DateTime.Now - duration, duration));
            }
        }
    }
}
