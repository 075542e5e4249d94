/*
 * Sets up Windows speech recognition for an SRGS grammar file and forwards each recognized phrase
 * to a callback supplied by the caller. Load first runs a one-time check: a microphone must exist,
 * and a batch script taken from Resources must report Italian as installed and in use. Load then
 * validates the grammar XML, stops every cached recognizer, and starts the one cached for the
 * requested full path, creating it on first use. Recognizers are kept in a static list shared by
 * all instances, keyed by full path, until Forget disposes them. LoadGrammar also flattens the
 * grammar into Phrase objects so callers can see which words and tags each root alternative can
 * produce.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Windows.Speech;
using Environment = System.Environment;
using Process = System.Diagnostics.Process;
using Thread = System.Threading.Thread;

public class VoiceRecognition: MonoBehaviour  {
    public List<string> Installedlanguages { get; protected set; } = new List<string>();
    public string RecognizedLanguage { get; protected set; } = "";

    public string LanguagesStatus { get; protected set; }

    /// <summary>
    /// Set by GetLanguages when any line before the end-of-list marker contains "ital". Nothing
    /// here sets it back to false.
    /// </summary>
    public bool ItalianIstalled { get; protected set; }

    /// <summary>
    /// True only after the latest Load started a recognizer. It is reset to false at the start of
    /// each Load, so a failed Load leaves it false.
    /// </summary>
    public bool Working { get; protected set; }

    /// <summary>
    /// One alternative of the root rule. rules holds the referenced rule ids in order. items and
    /// tags are parallel to it, so items[i] and tags[i] hold the spoken texts and tag values of
    /// rules[i], with items[i][k] matching tags[i][k].
    /// </summary>
    public class Phrase {
        public List<string> rules = new List<string>();
        public List<List<string>> items = new List<List<string>>();
        public List<List<string>> tags = new List<List<string>>();
    }

    /// <summary>
    /// Snapshot handed to the callback. confidence stays Rejected and semantics stays empty unless
    /// OnPhraseRecognized fills them.
    /// </summary>
    public class RecognizerData {
        public bool hasSemantics;
        public string utterance = "";
        public ConfidenceLevel confidence = ConfidenceLevel.Rejected;
        public List<SemanticMeaning> semantics = new List<SemanticMeaning>();
    }

    public delegate void RecognizerCallback(RecognizerData d);
	private RecognizerCallback callback;

    public class Grammar {
        public string Path;
        public GrammarRecognizer Recognizer;
        public List<Phrase> Phrases; 
    }

    /// <summary>
    /// Cache of recognizers, one per full grammar path, shared by every instance because it is
    /// static. Load reuses an entry instead of reading the file again, and only Forget removes one.
    /// </summary>
    static readonly List<Grammar> Grammars = new List<Grammar>();
    /// <summary>
    /// Load sets this to a new list copied from the cached one, so adding or removing entries does
    /// not change the cache; the Phrase objects themselves are shared.
    /// </summary>
    public static List<Phrase> Phrases { get; protected set; } = new List<Phrase>();
    public static string GrammarPath { get; protected set; } = "";

	/// <summary>
	/// Runs the environment checks once per instance. Initialized is set only when both checks
	/// pass, so a failed check is repeated on the next Load.
	/// </summary>
	private void Init() {
		if (Initialized) return;
		if (UnityEngine.Microphone.devices.Length == 0) {
			Error("Nessun Microfono Collegato!");
			return;
		}
		GetLanguages();
		if (LanguagesStatus != "OK") {
			Error(LanguagesStatus);
			return;
		}
		Initialized = true;
	}
	private bool Initialized = false;
    /// <summary>
    /// Load returns before touching any running recognizer when the environment checks, the file
    /// lookup or validation fail. After the stop loop, an exception while creating or starting
    /// leaves no recognizer running and Working false.
    /// </summary>
    public void Load(string grammarPath, RecognizerCallback callback) {
        Working = false;
	    Init();
		if (!Initialized) return;
		// Normalizing to a full path makes the cache lookup and Forget match the same file whether
		// it was given as a relative or an absolute path.
		grammarPath = Path.GetFullPath(grammarPath);
        
        if (!File.Exists(grammarPath)) {
            Error("Non trovo il file " + grammarPath);
            return;
        }
    // 1. VALIDAZIONE DELLA GRAMMATICA PRIMA DI CARICARLA
    if (!ValidateGrammar(grammarPath, out string validationError))
    {
        // Se è invalida, stampiamo l'errore e usciamo senza rompere Unity
        Debug.LogError($"[Voice] Grammatica NON valida: i comandi vocali non funzioneranno.{Environment.NewLine}{validationError}");
        return;
    }

    this.callback = callback;
    // 2. Arrestiamo e scolleghiamo correttamente i riconoscitori esistenti
    foreach (var g in Grammars) {
        if (g.Recognizer != null) {
            if (g.Recognizer.IsRunning)
                g.Recognizer.Stop();
            g.Recognizer.OnPhraseRecognized -= OnPhraseRecognized;
        }
    }

        // Because entries are reused, a file rewritten on disk is not read again until Forget
        // removes its entry.
        Grammar grammar = Grammars.Find(x => x.Path == grammarPath);
        try
        {
            if (grammar == null)
            {

                // The recognizer accepts results down to Low confidence. LoadGrammar reads the
                // same file to build the phrase list.
                grammar = new Grammar
                {
                    Path = grammarPath,
                    Phrases = LoadGrammar(grammarPath),
                    Recognizer = new GrammarRecognizer(grammarPath, ConfidenceLevel.Low)
                };

                Grammars.Add(grammar);
            }

            GrammarPath = grammar.Path;
            Phrases = new List<Phrase>(grammar.Phrases);

            grammar.Recognizer.OnPhraseRecognized += OnPhraseRecognized;

            grammar.Recognizer.Start();
            Working = true;
            Debug.Log($"[Voice] Recognizer avviato. Stato: {grammar.Recognizer.IsRunning}");


        }
        catch (Exception ex)
        {
            // Errors here are only logged, and Working stays false.
            Debug.LogError("VoiceRecognition Load error: " + ex.Message);
        }


    }

    /// <summary>
    /// Drops the recognizer kept for the grammar file, so that the next Load reads the file again
    /// (once it has been written anew).
    /// </summary>
    public static void Forget(string grammarPath) {
        grammarPath = Path.GetFullPath(grammarPath);
        // FindAll returns a separate list, so removing from Grammars inside the loop does not
        // disturb the enumeration.
        foreach (var g in Grammars.FindAll(x => x.Path == grammarPath)) {
            g.Recognizer?.Dispose();
            Grammars.Remove(g);
        }
    }

/// <summary>
/// Returns false with a message in error at the first check that fails, in this order: file
/// present, well-formed XML, SRGS grammar root, rule ids, local rule references, item content, rule
/// content.
/// </summary>
private bool ValidateGrammar(string path, out string error)
{
    error = "";
    if (!File.Exists(path)) { error = $"File non trovato: {path}"; return false; }

    XmlDocument doc = new XmlDocument();
    // With no resolver, external entities and DTDs referenced by the file are not fetched while
    // loading.
    doc.XmlResolver = null;
    try { doc.Load(path); } 
    catch (Exception e) { error = $"XML non valido: {e.Message}"; return false; }

    XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
    // Elements must be in the SRGS namespace. A grammar without that namespace fails the root
    // check even if its root element is named grammar.
    ns.AddNamespace("srgs", "http://www.w3.org/2001/06/grammar");

    // Verifica che esista la radice <grammar>
    if (doc.SelectSingleNode("/srgs:grammar", ns) == null) {
        error = "Nodo <grammar> mancante."; return false;
    }

    // 1. Raccolta ID delle regole e controllo duplicati/mancanti
    XmlNodeList rules = doc.SelectNodes("//srgs:rule", ns);
    HashSet<string> ruleIds = new HashSet<string>();
    foreach (XmlNode r in rules) {
        string id = r.Attributes?["id"]?.Value;
        if (string.IsNullOrEmpty(id)) { error = "Trovata una <rule> senza attributo id."; return false; }
        // HashSet.Add returns false for an id already seen, which flags the duplicate.
        if (!ruleIds.Add(id)) { error = $"Regola duplicata: {id}"; return false; }
    }

    // 2. Verifica ruleref (che puntino a regole esistenti)
    XmlNodeList refs = doc.SelectNodes("//srgs:ruleref", ns);
    foreach (XmlNode rf in refs) {
        string uri = rf.Attributes?["uri"]?.Value;
        if (string.IsNullOrEmpty(uri)) { error = "<ruleref> senza attributo uri."; return false; }
        // Only local references starting with # are checked against the collected ids. Any other
        // uri passes without a lookup.
        if (uri.StartsWith("#")) {
            string id = uri.Substring(1);
            if (!ruleIds.Contains(id)) { error = $"ruleref verso regola inesistente: {id}"; return false; }
        }
    }

    // 3. Evita item vuoti non marcati come opzionali
    XmlNodeList items = doc.SelectNodes("//srgs:item", ns);
    foreach (XmlNode it in items) {
        bool hasContent = false;
        foreach (XmlNode child in it.ChildNodes) {
            // Content means non-blank direct text or a ruleref child. A nested item or a tag on
            // its own does not count.
            if (child.NodeType == XmlNodeType.Text && !string.IsNullOrWhiteSpace(child.InnerText)) hasContent = true;
            if (child.Name == "ruleref") hasContent = true;
        }
        string repeat = it.Attributes?["repeat"]?.Value;
        // Any repeat attribute, whatever its value, lets an empty item through.
        if (!hasContent && repeat == null) {
            error = "Trovato <item> vuoto senza repeat=\"0-1\".";
            return false;
        }
    }
    
    // 4. Verifica che ogni regola abbia almeno un item non vuoto o un textelement
    foreach (XmlNode r in rules) {
        XmlNodeList itemsInRule = r.SelectNodes("//srgs:item", ns);
        bool hasMeaningfulContent = false;
        foreach (XmlNode item in itemsInRule)
        {
            // Se l'item ha un attributo repeat="0-1" o ha del testo, lo consideriamo valido
            if (item.Attributes?["repeat"]?.Value != null) { hasMeaningfulContent = true; break; }
            if (!string.IsNullOrWhiteSpace(item.InnerText)) { hasMeaningfulContent = true; break; }
            if (item.SelectSingleNode("ruleref") != null) { hasMeaningfulContent = true; break; }
        }
        
        if (!hasMeaningfulContent) {
            string rId = r.Attributes["id"].Value;
            error = $"La regola '{rId}' non contiene item pronunciabili.";
            return false;
        }
    }

    return true;
}
	/// <summary>
	/// Logs the message, and also shows it through Engine.Message once Engine.HasStarted is true.
	/// </summary>
	private void Error(string msg)
	{
		UnityEngine.Debug.Log(msg);
		if (Engine.HasStarted) Engine.Message(msg);
	}


	// https://stackoverflow.com/questions/20452824/capture-text-from-command-in-c-sharp-console
	private void GetLanguages() {
        LanguagesStatus = "";

		string winFolder = Path.GetFullPath(Path.Combine(Application.dataPath, "..", "VoiceCommandFiles"));
		if (!Directory.Exists(winFolder)) {
			Directory.CreateDirectory(winFolder);
		}
		string batFile = "Languages.bat";
		string batPath = Path.Combine(winFolder, batFile);

        TextAsset batRes = (TextAsset)Resources.Load("Languages", typeof(TextAsset));
        if (batRes == null) {
            LanguagesStatus="Cannot Load Languages from Resources";
            return;
        }
        // The script is rewritten on every call, so the copy on disk matches the resource.
        System.IO.File.WriteAllBytes( batPath,batRes.bytes);

		Process process = new Process();
		// IMPORTANTE: Usa /c per eseguire e poi chiudere
		process.StartInfo.FileName = "cmd.exe";
		// Percorso del batch tra virgolette
        process.StartInfo.Arguments = "/c \"\"" + batPath + "\"\"";

		// UseShellExecute must be false for standard output and error redirection to work.
		process.StartInfo.UseShellExecute = false;
		// Reindirizziamo output ed errori standard per leggerli
		process.StartInfo.RedirectStandardOutput = true;
		process.StartInfo.RedirectStandardError = true;
		process.StartInfo.CreateNoWindow = true;
		process.StartInfo.WorkingDirectory = winFolder;
        string output = null;
        int exitCode;
        try {
			process.Start();
			output = process.StandardOutput.ReadToEnd();
			string errorOutput = process.StandardError.ReadToEnd();
			process.WaitForExit();
			exitCode = process.ExitCode;
			// Opzionale: Log degli errori del cmd
			if (!string.IsNullOrEmpty(errorOutput)) UnityEngine.Debug.LogError("Errore dal BAT: " + errorOutput);
		}
		catch (Exception ex) {
            LanguagesStatus= "Process Error: " + ex.Message;
 			return;
        } 
        finally {
			// Runs on every exit path, also when Start threw.
	        process.Dispose();
	    }
   		// A non-zero exit code stops before any parsing, leaving the language fields as they were.
   		if(exitCode!=0) {
            LanguagesStatus="Languages Process exit code = "+exitCode;
            return;
        }

		// --- ANALISI RISULTATI ---
		bool readingLanguages = true;
        // Splitting on all three line-end forms and dropping empty entries handles any newline
        // style in the output.
        string[] lines = output.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

   		foreach (string l in lines)
		{
			// Matching uses the lower-cased line, while the list keeps the trimmed original text.
			string line = l.Trim().ToLower();
			if (string.IsNullOrEmpty(line)) continue;

			// 1. Controllo fine lista lingue e dettagli aggiuntivi
			if (line.Contains("end of installed")) {
				// Lines after the marker are no longer added to the list, but the
				// recognized-language check below still runs on them.
				readingLanguages = false;
				continue; // Passa alla prossima riga
        	}

			// 2. Se siamo ancora nella sezione delle lingue installate
			if (readingLanguages) {
				// Any line containing "ital" counts, for example a display name with Italian or
				// Italiano in it.
				if (line.Contains("ital")) {
					ItalianIstalled = true;
				}
				// Aggiungi alla lista (usando l'originale per non perdere maiuscole/minuscole)
				Installedlanguages.Add(l.Trim());
			}

			// 3. Controllo lingua attualmente in uso (può esserci anche dopo la lista)
			if (line.Contains("recognizedlanguage")) {
				// Rimuoviamo spazi e duppaunti extra: "RECOGNIZEDLANGUAGE : en-us"
				var parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
				// Example: "recognizedlanguage : it-it" splits into recognizedlanguage and it-it,
				// so RecognizedLanguage becomes IT-IT.
				if (parts.Length > 0) {
					// Prendiamo l'ultimo elemento della riga split
					RecognizedLanguage = parts.Last().ToUpper(); 
				}
			}
		}


		// Italian must be installed. If a current language was reported it must end in IT, so
		// EN-US fails and IT-IT passes. When no language is reported, the status is still OK.
		if (!ItalianIstalled) {
			LanguagesStatus = "Italian language not installed (found: " + string.Join(", ", Installedlanguages) + ")";
		} else if (!string.IsNullOrEmpty(RecognizedLanguage)  && !RecognizedLanguage.EndsWith("IT")) {
			LanguagesStatus= "Please choose Italian language as Speech Language (Current: "+RecognizedLanguage+")";
        } else LanguagesStatus="OK";
		// --- DEBUG FINALE IN CONSOLE UNITY ---
		UnityEngine.Debug.Log($"[Voice] Status: {LanguagesStatus} | Lang: {RecognizedLanguage} | Italian: {ItalianIstalled}");
	}




	// Load Actions

	private void OnPhraseRecognized(PhraseRecognizedEventArgs args) {
		// Called by the active GrammarRecognizer for each result. Rejected results are only
		// flagged in the log and still reach the callback.
		UnityEngine.Debug.Log($"[Voice] Riconosciuto: {args.text} con confidenza {args.confidence}");
		if (args.confidence == ConfidenceLevel.Rejected) {
			UnityEngine.Debug.LogWarning("[Voice] Frase captata ma RIFIUTATA");
		}
		// Semantic Interpretation

		if (args.semanticMeanings != null) {
            foreach(var s in args.semanticMeanings)
                UnityEngine.Debug.Log($"Semantica trovata - Chiave: {s.key}, Valore: {string.Join("/", s.values)}");
        }

		// hasSemantics only records that the array was present, so it can be true with zero
		// meanings.
		RecognizerData data = new RecognizerData {
			utterance = args.text,
			confidence = args.confidence,
			hasSemantics = args.semanticMeanings != null
		};

		if (data.hasSemantics) {
			foreach (var meaning in args.semanticMeanings)
				data.semantics.Add(meaning);
		}

		// callback is the one passed to the latest Load that got past validation.
		callback?.Invoke(data);
	}

    /// <summary>
    /// Builds one Phrase for each root-rule alternative that contains rulerefs, then fills in the
    /// words and tags of each referenced rule from that rule's items.
    /// </summary>
    private List<Phrase> LoadGrammar(string grammarFile)
    {
        List<Phrase> phrs = new List<Phrase>();

        // Reads from the file path only, with includes resolved. A null result or a missing root
        // attribute yields an empty list.
        XElement n = Engine.xml.LoadXML(grammarFile, false);
        if (n == null) return phrs;

        // Trova quale regola è il root

        XAttribute rootAttrib = n.Attribute("root");
        if (rootAttrib == null) return phrs;

        XNamespace ns = n.Name.Namespace;

        // If the root rule is absent or has no one-of child, the exception is caught by the try
        // block in Load and nothing starts.
        XElement rootRule = n.Elements(ns + "rule").Where(x =>
            x.Attribute("id").Value == rootAttrib.Value).FirstOrDefault();

        var items = rootRule.Element(ns+"one-of").Elements(ns + "item");
        foreach (var item in items)
        {
            var refs = item.Descendants().Where(x => 
                    x.Name.LocalName == "ruleref");
            // Alternatives without a ruleref are skipped, so plain-text alternatives produce no
            // Phrase.
            if (refs.Count() == 0) continue;

            Phrase ph =  new Phrase();

            foreach(var r in refs)
            {
                var uri = r.Attribute("uri");
                if (uri == null) continue;
                {
                    // Removing # turns a local reference such as #obj into the rule id obj. The
                    // three lists grow together to keep their indices aligned.
                    string refrule = uri.Value.Replace("#", "");
                    ph.rules.Add(refrule);
                    ph.items.Add(new List<string>());
                    ph.tags.Add(new List<string>());
                }
            }

            phrs.Add(ph);

        }

        // Every non-root rule is scanned, including rules no phrase references; the items of those
        // rules match no slot.
        foreach (XElement rule in n.Elements(ns + "rule").Where(x =>
            x.Attribute("id").Value != rootAttrib.Value))
        {
            string ruleName = rule.Attribute("id").Value;
            var ruleItems = rule.Descendants().Where(x => x.Name.LocalName == "item");

            foreach (XElement item in ruleItems)
            {
                // Cerca sottoelementi <tag>
                var valueTag = item.Descendants().Where(x => x.Name.LocalName == "tag").FirstOrDefault();

                string tag;
                if (valueTag != null)
                {
                    tag = valueTag.Value.Trim();
                    valueTag.Remove();
                }
                else
                {
                    tag = "";
                }

                foreach (var phr in phrs)
                {
                    // FindIndex gives the first slot holding this rule, so a phrase that
                    // references the same rule twice fills only its first slot.
                    int idx = phr.rules.FindIndex((x) => x == ruleName);
                    if (idx >= 0)
                    {
                        phr.items[idx].Add(item.Value);
                        phr.tags[idx].Add(tag);
                    }
                }
            }
        }


        return phrs;

    }


    private void FixedUpdate() {
   }
}
