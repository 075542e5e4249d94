/*<summary>
|* Purpose: This Script is the controller of AudioMeter window.
|*          The purpose of this class/window is respect "-24 LKFS" standard
|*          https://www.aes.org/technical/documentDownloads.cfm?docID=458
|*</summary>
|*/

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Audio;

public class AudioMeterController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    public override UIDocument Document => document;

    public override string Name => "AudioMeterWindow";

    [SerializeField] private WindowController windowController;

    public override WindowController WindowController => windowController;

    /// <summary>
    /// One entry per row built by Init, each wrapping its own copy of a loudness container; emptied
    /// by Clear.
    /// </summary>
    public List<AudioMeterData> audioMeterData = new List<AudioMeterData>();
    /// <summary>
    /// Deep copies of the scene's containers taken by Initialize. Reset and the revert-on-close
    /// path rebuild from them, and Update compares rows against them to detect unsaved changes.
    /// </summary>
    public List<GaldaNex.LoudnessContainer> Original = new List<GaldaNex.LoudnessContainer>();

    /// <summary>
    /// Resolved on every access through the recording manager's master group, so it always follows
    /// that group's current mixer.
    /// </summary>
    private AudioMixer AudioMixer { get { return RecordingManager.Instance.MasterGroup.audioMixer; } }

    private ScrollView Middle_Container;
    private Button Apply;
    private Button Reset;
    private Button NormalizeBtn;
    private Button LoudnessAnalisys;
    private Button ClearAnalisys;
    private Slider OverallGain;

    private GaldaNex.Scene CurrentScene;
    /// <summary>
    /// Scene overall gain at the last Initialize, restored on reset or revert and compared each
    /// frame by Update.
    /// </summary>
    private float OriginalOverallGain;
    /// <summary>
    /// Recomputed every frame by Update; true when rows and gain match the snapshot. The hide
    /// handler reads it to decide whether to ask about saving.
    /// </summary>
    private bool equals;

    protected void Start()
    {
        base.Start();

        Middle_Container = Document.rootVisualElement.Q<ScrollView>("Middle_Container");

        Apply = Middle_Container.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>(evt => OnApply());

        Reset = Middle_Container.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>(evt =>
        {
            // The gain is restored before Init because Init pushes CurrentScene.OverallGain onto
            // the slider and the mixer.
            CurrentScene.OverallGain = OriginalOverallGain; 
            Init(Original);
        });

        NormalizeBtn = Middle_Container.Q<Button>("normalize");
        NormalizeBtn.RegisterCallback<ClickEvent>(evt => Normalize());

        LoudnessAnalisys = Middle_Container.Q<Button>("loudnessAnalisys");
        LoudnessAnalisys.RegisterCallback<ClickEvent>(evt =>
        {
            WindowsMessageBox.Wait("Analisi in corso...", "Loudness Analysis");
            // Analysis runs synchronously for each row, hidden ones included. Results land in the
            // row's own copy, so the scene is unchanged until Apply.
            foreach (AudioMeterData amd in audioMeterData)
            {
                GaldaNex.Loudness loudness = Loudness.GetParameters(amd.Data.Loudness.Url);
                amd.Data.Loudness.CopyFrom(loudness);
                amd.Analysed.value = true;                 
            }
            // Silent rows are only hidden and stay in audioMeterData. The message is empty when
            // none were hidden.
            List<string> list = HideSilent();
            string msg = "";
            if (list.Count > 0) {
                msg = "I seguenti file sono stati rimossi perché silenziosi:" + System.Environment.NewLine + string.Join(System.Environment.NewLine, list);
            }
            WindowsMessageBox.Show(msg, "Analisi Completa", WindowsMessageBox.Type.IconInformation);
        });

        ClearAnalisys = Middle_Container.Q<Button>("clearAnalisys");
        ClearAnalisys.RegisterCallback<ClickEvent>(evt => StartCoroutine(OnClearAnalisys()));

        OverallGain = Middle_Container.Q<Slider>("OverallVolume");
        OverallGain.RegisterValueChangedCallback(evt => OnOverallVolume(evt.newValue));

        // With unsaved changes the user either applies or reverts. In both cases every row's
        // playing video and audio are stopped afterwards.
        WindowController.CloseWindowController.OnHideWindow += () =>
        {
            if (!equals)
            {
                System.Windows.Forms.DialogResult res = WindowsMessageBox.Request("Vuoi salvare le modifiche apportate agli audio?", "Richiesta");
                if(res == System.Windows.Forms.DialogResult.Yes)
                {
                    OnApply();
                }
                else
                {
                    CurrentScene.OverallGain = OriginalOverallGain;
                    Init(Original);
                }
            }

            // spengo tutti i video
            foreach (AudioMeterData data in audioMeterData)
            {
                if(data.VideoPlayer != null)
                {
                    if (data.VideoPlayer.isPlaying) data.VideoPlayer.Stop();
                }

                if(data.AudioSource != null)
                {
                    if (data.AudioSource.isPlaying) data.AudioSource.Stop();
                }
            }
        };
    }

    private IEnumerator OnClearAnalisys()
    {
        // The stored analysis is removed from the scene, and the rows are rebuilt a frame later.
        // Original is not refreshed, so rows that now differ from the last snapshot mark the
        // window as modified.
        CurrentScene.DeleteLoudnessAnalisys();
        yield return null; // come minimo attendo un frame
        Init(CurrentScene.GetLoudness(false));
    }

    private void OnOverallVolume(float v)
    {
        // Rounds to three decimals, for example -3.14159 becomes -3.142. It is written back
        // without notify so this callback is not re-entered, then set on the mixer's
        // "OverallVolume" parameter.
        v = (float)System.Math.Round(v, 3);
        OverallGain.SetValueWithoutNotify(v);
        AudioMixer.SetFloat("OverallVolume", v);
    }

    private void OnApply()
    {
        // The saved gain is read back from the mixer, so it is the rounded value OnOverallVolume
        // last set.
        AudioMixer.GetFloat("OverallVolume", out CurrentScene.OverallGain);
        foreach (AudioMeterData data in audioMeterData)
        {
            // Rows are matched to scene containers by URL, and each match receives a copy of the
            // row's data.
            CurrentScene.LoudnessContainer.Find(x => x.Loudness.Url == data.Data.Loudness.Url).CopyFrom(data.Data);
        }

        CurrentScene.UpdateItemLoudness();
        CurrentScene.UpdateSceneLoudnessElements();
        IVE_Main.manager.Save();

        // Re-running Initialize snapshots the saved state, which clears the modified marker; it
        // also repeats the conflicting-window check.
        Initialize(false);
    }

    public override void Initialize(bool a)
    {
        // On a conflict nothing is loaded: the coroutine waits until this window is open and then
        // hides it.
        if (!CheckOtherWindows())
        {
            StartCoroutine(CloseOnOpen());
            return;
        }
        Original.Clear();
        CurrentScene = IVE_Main.manager.GetCurrentScene();
        //recupero l'audio meter corrente dalla scene
        List<GaldaNex.LoudnessContainer> loudness = CurrentScene.GetLoudness(true);
        // Each container is copied into a new one, so later edits to rows or to the scene leave
        // the snapshot unchanged.
        foreach (GaldaNex.LoudnessContainer loud in loudness)
        {
            GaldaNex.LoudnessContainer lo = new GaldaNex.LoudnessContainer();
            lo.CopyFrom(loud);
            Original.Add(lo);
        }
        OriginalOverallGain = CurrentScene.OverallGain;
        Init(Original);
    }

    /// <summary>
    /// Rebuilds every row from the given list; each row holds its own copy of a container, so
    /// edits leave the list passed in unchanged.
    /// </summary>
    private void Init(List<GaldaNex.LoudnessContainer> container)
    {
        Clear();
        OnOverallVolume(CurrentScene.OverallGain);

        VisualTreeAsset row = Resources.Load<VisualTreeAsset>("UXML_AudioMeterRow");

        foreach(GaldaNex.LoudnessContainer data in container)
        {
            VisualElement instance = row.Instantiate();
            Middle_Container.Add(instance);
            audioMeterData.Add(new AudioMeterData(data, instance));
        }
    }

    /// <summary>
    /// Checks the Timeline, Performer and Scene Item windows in that order. The first one found
    /// open shows its message and returns false.
    /// </summary>
    private bool CheckOtherWindows()
    {
        var pr = UIManager.GetWindowController<TimelineController>();
        if (pr != null && pr.WindowController.IsOpen())
        {
            WindowsMessageBox.Show("Chiudere prima la Timeline per evitare conflitti con l'analisi dei livelli audio.", "Audio Meter", WindowsMessageBox.Type.IconInformation);
            return false;
        }

        var pw = UIManager.GetWindowController<FitoutPerformerController>();
        if (pw != null && pw.WindowController.IsOpen())
        {
            WindowsMessageBox.Show("Chiudere prima la Performer Window per evitare conflitti con l'analisi dei livelli audio.", "Audio Meter", WindowsMessageBox.Type.IconInformation);
            return false;
        }

        var iw = UIManager.GetWindowController<FitoutEditItemController>();
        if (iw != null && iw.WindowController.IsOpen())
        {
            WindowsMessageBox.Show("Chiudere prima la Scene Item Window per evitare conflitti con l'analisi dei livelli audio.", "Audio Meter", WindowsMessageBox.Type.IconInformation);
            return false;
        }

        return true;
    }

    private IEnumerator CloseOnOpen()
    {
        yield return new WaitUntil(() => WindowController.IsOpen());
        WindowController.Hide();
    }

    private void Normalize()
    {
        List<string> files = new List<string>();
        List<AudioMeterData> newData = new List<AudioMeterData>();

        // Only analysed, non-silent rows take part. Each gain is the mean integrated loudness
        // minus the row's own: rows at -20 and -30 have mean -25 and get gains +5 and -5.
        float sum = 0f;
        for (int i = 0; i < audioMeterData.Count; i++)
        {
            if (audioMeterData[i].Analysed.value && !audioMeterData[i].Data.Loudness.IsSilent)
            {
                files.Add(audioMeterData[i].Data.Loudness.Url);
                newData.Add(audioMeterData[i]);
                sum += audioMeterData[i].Data.Loudness.Integrated;
            }
        }

        // When no row qualifies, nothing is changed.
        if(newData.Count == 0)
        {
            WindowsMessageBox.Show("La normalizzazione non può essere eseguita perché non ci sono audio analizzati o tutte le tracce audio sono mute."
                , "Informazione", WindowsMessageBox.Type.IconInformation);
            return;
        }

        float meanLevel = sum / (float)newData.Count;
        for (int i = 0; i < newData.Count; i++)
        {
            // la gain finale (Volume finale = Gain + Attenuation)
            float gain = meanLevel - newData[i].Data.Loudness.Integrated;
            // recupero il gruppo e calcolo l'attenuation
            var tmp = RecordingManager.Instance.GetGroup(gain);
            AudioMixerGroup group = tmp.Item1;
            float attenuation = tmp.Item2;
            // imposto i valori
            newData[i].SetAudioMixer(group);
            newData[i].Volume.value = attenuation;
            //aggiungo i dati
            newData[i].Data.Loudness.Gain = gain;
        }

        // A mean of -20 gives -5 and a mean of -30 gives +5. Assigning value instead of
        // SetValueWithoutNotify fires the slider callback, which rounds the value and writes it to
        // the mixer.
        OverallGain.value = -25f - meanLevel;

        WindowsMessageBox.Show("Eseguita la normalizzazione dei seguenti files:" + System.Environment.NewLine + string.Join(System.Environment.NewLine, files)
                , "Normalizzazione Completa", WindowsMessageBox.Type.IconInformation);
    }

    private void Clear()
    {
        // Each row runs its own Clear before the list is emptied.
        for(int i = 0; i < audioMeterData.Count; i++)
        {
            audioMeterData[i].Clear();
        }
        audioMeterData.Clear();
    }

    /// <summary>
    /// Rows are hidden only visually and stay in audioMeterData, so Update and OnApply still
    /// include them, while Normalize skips them through IsSilent.
    /// </summary>
    private List<string> HideSilent()
    {
        List<string> res = new List<string>();

        for (int i = 0; i < audioMeterData.Count; i++)
        {
            if (audioMeterData[i].Data.Loudness.IsSilent)
            {
                res.Add(audioMeterData[i].Data.Loudness.Url);
                audioMeterData[i].Row.style.display = DisplayStyle.None;
            }
        }

        return res;
    }

    private void Update()
    {
        equals = true;

        foreach (AudioMeterData amd in audioMeterData)
        {
            if(amd.AudioMeter != null)
            {
                // Adds 80 to each channel's dB reading, so -80 dB shows 0 and 0 dB shows 80.
                amd.Left.value = amd.AudioMeter.LeftDB + 80f;
                amd.Right.value = amd.AudioMeter.RightDB + 80f;
            }

            // A row counts as changed when it differs from the original with the same URL; a row
            // whose URL has no original is not compared here, but a count mismatch below still
            // flags it.
            GaldaNex.LoudnessContainer original = Original.Find(x => x.Loudness.Url == amd.Data.Loudness.Url);
            if (original != null && !amd.Data.Equals(original)) equals = false;
        }

        if (Original.Count != audioMeterData.Count) equals = false;

        // The gains are compared after rounding to three decimals, matching the rounding in
        // OnOverallVolume.
        if (System.Math.Round(OriginalOverallGain, 3) != System.Math.Round(OverallGain.value, 3)) equals = false;

        // A leading asterisk in the title marks unsaved changes.
        string title = equals ? "Audio Meter" : "*Audio Meter";
        WindowController.SetTitleWindow(title);
    }
}
