/*
 * Turns recognized voice phrases into scene, view, carousel, book-page and animation commands.
 * Init loads a grammar file and registers Callback as its handler. Each result that has semantics
 * is flattened into a Recognizer, with one string per semantic key, and RecognizerCommand routes
 * it by which fields are filled. The routes end in calls on IVE_Main.manager,
 * IVE_Gesture.carousel, IVE_Timeline.Instance or the main camera. LastSelectedObject is the only
 * state carried between phrases: framing a scene object sets it, the page-flipping path reads it,
 * and carousel and identification commands clear it.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Windows.Speech;
using GaldaNex;
using Environment = System.Environment;

/// <summary>
/// Voice command dispatcher built on VoiceRecognition; it reacts only to results delivered through
/// the Callback passed to Load in Init.
/// </summary>
public class IVE_Grammar : VoiceRecognition
{
    /// <summary>
    /// Tells RecognizerIdentification what a number or SUCCESSIVO/PRECEDENTE word applies to;
    /// values other than SCENE, VIEW and CAROUSEL do nothing there.
    /// </summary>
    public enum IdType
    {
        SCENE,
        VIEW,
        CAROUSEL,
        OBJECT3D,
        TOOL
    }

    /// <summary>
    /// Id of the scene object the camera was last framed on by RecognizerObject. While it is
    /// non-empty, RecognizerBook flips pages on that object.
    /// </summary>
    public string LastSelectedObject = "";

    /// <summary>
    /// When false, Callback drops every result while the grammar stays loaded.
    /// </summary>
    public bool Enabled = true;

    /// <summary>
    /// Flattened recognition result, with one string per semantic key that stays empty when the key
    /// is absent. Most fields are uppercased to match the upper-case literals used in routing;
    /// OggettoScena, NomeVista and OggettoCarousel keep their case and are passed on as ids or
    /// names.
    /// </summary>
    [Serializable]
    public class Recognizer : RecognizerData
    {
        public string Inquadra = "";
        public string Vista = "";
        public string Identificativo = "";
        public string OggettoScena = "";
        public string NomeVista = "";

        public string AzioneCarousel = "";
        public string Elemento = "";
        public string OggettoCarousel = "";

        public string AzioneAnimazione = "";
        public string IdentificativoAnimazione = "";
        public string OggettoAnimazione = "";
    }

    #region OVERRIDE

    /// <summary>
    /// Replaced by a fresh instance on each recognition, so no field carries over from an earlier
    /// phrase.
    /// </summary>
    public Recognizer rgz;

    /// <summary>
    /// A path that exists is loaded with Callback as handler. Otherwise an empty path is reported
    /// as a missing VoiceCommand tag in the IveSceneManager file, and a non-empty one as a missing
    /// grammar file; both messages show the full path.
    /// </summary>
    public void Init(string grammar)
    {
        if (File.Exists(grammar))
            Load(grammar, Callback);
        else
        {
            if (grammar.Length > 0)
                Engine.Message("Could not find VoiceCommand file " + Environment.NewLine + Path.GetFullPath(grammar));
            else
                Engine.Message("VoiceCommand tag not found in file " + Environment.NewLine + Path.GetFullPath(IVE_Main.IveSceneManager));
        }
    }

    private void Callback(RecognizerData d)
    {
        if (Enabled)
            if (d.hasSemantics)
            {
                rgz = new Recognizer()
                {
                    hasSemantics = d.hasSemantics,
                    utterance = d.utterance,
                    confidence = d.confidence
                };

                // Keys match case-insensitively and unknown keys are skipped. A key with several
                // values concatenates them with no separator: values "a" and "b" under INQUADRA
                // give Inquadra "AB".
                foreach (var semantic in d.semantics)
                {
                    switch (semantic.key.ToUpper())
                    {
                        case "INQUADRA":
                            foreach (var value in semantic.values)
                                rgz.Inquadra += value.ToUpper();
                            break;
                        case "VISTA":
                            foreach (var value in semantic.values)
                                rgz.Vista += value.ToUpper();
                            break;
                        case "IDENTIFICATIVO":
                            foreach (var value in semantic.values)
                                rgz.Identificativo += value.ToUpper();
                            break;
                        // Kept in its original case because RecognizerObject compares it with
                        // object ids exactly.
                        case "OGGETTOSCENA":
                            foreach (var value in semantic.values)
                                rgz.OggettoScena += value;
                            break;
                        case "NOMEVISTA":
                            foreach (var value in semantic.values)
                                rgz.NomeVista += value;
                            break;
                        case "AZIONECAROUSEL":
                            foreach (var value in semantic.values)
                                rgz.AzioneCarousel += value.ToUpper();
                            break;
                        case "ELEMENTO":
                            foreach (var value in semantic.values)
                                rgz.Elemento += value.ToUpper();
                            break;
                        case "OGGETTOCAROUSEL":
                            foreach (var value in semantic.values)
                                rgz.OggettoCarousel += value;
                            break;
                        case "AZIONEANIMAZIONE":
                            foreach (var value in semantic.values)
                                rgz.AzioneAnimazione += value.ToUpper();
                            break;
                        case "IDENTIFICATIVOANIMAZIONE":
                            foreach (var value in semantic.values)
                                rgz.IdentificativoAnimazione += value.ToUpper();
                            break;
                        // Uppercased like the ids Animation compares it with, which it also
                        // uppercases.
                        case "OGGETTOANIMAZIONE":
                            foreach (var value in semantic.values)
                                rgz.OggettoAnimazione += value.ToUpper();
                            break;

                    }
                }
                RecognizerCommand(rgz);
            }
    }

    /// <summary>
    /// Routing is by priority: a filled Inquadra comes first, then an animation id, then Elemento,
    /// then a PAGINA carousel action. With none of these, the phrase is tried as an animation. It
    /// goes to the carousel when that returns false, which includes every reset and any command
    /// that reaches an animator.
    /// </summary>
    private void RecognizerCommand(Recognizer r)
    {
        if (r.Inquadra.Length > 0)
            RecognizerPlace(r);
        else if (r.IdentificativoAnimazione.Length > 0)
            RecognizerAnimation(r);
        else if (r.Elemento.Length > 0)
            RecognizerCarousel(r);
        else if (r.AzioneCarousel == "PAGINA")
            RecognizerBook(r);
        else
        {
            if (!RecognizerAnimation(r))
                RecognizerCarousel(r);
        }
    }

    /// <summary>
    /// SCENA and VISTA apply Identificativo as a scene or view index or step; any other Vista value
    /// frames the camera on the object named by OggettoScena.
    /// </summary>
    private void RecognizerPlace(Recognizer r)
    {
        switch (r.Vista)
        {
            case "SCENA":
                RecognizerIdentification(r.Identificativo, IdType.SCENE);
                break;
            case "VISTA":
                // Sets the view by name first and then applies Identificativo. An Identificativo
                // that is not a handled word only clears LastSelectedObject.
                IVE_Main.manager.SetView(r.NomeVista);
                RecognizerIdentification(r.Identificativo, IdType.VIEW);
                break;
            default:
                RecognizerObject(r.OggettoScena);
                break;

        }
    }

    /// <summary>
    /// Frames the first scene object whose id matches exactly. The camera moves 3 units back along
    /// its current forward and then looks at the object: with forward (0,0,1) and the object at
    /// (0,0,10), the camera goes to (0,0,7). With no match, neither the camera nor
    /// LastSelectedObject changes.
    /// </summary>
    private void RecognizerObject(string id)
    {
        foreach (var item in IVE_Main.manager.GetCurrentScene().object3dList)
        {
            if (item.id == id)
            {
                LastSelectedObject = id;
                Camera.main.transform.position = item.go.transform.position - 3 * Camera.main.transform.forward;
                Camera.main.transform.LookAt(item.go.transform);
                break;
            }
        }
    }

    //vai al prossimo oggetto
    //vai al precedente
    //vai al primo oggetto
    //vai all'ultimo oggetto
    //seleziona il terzo oggetto
    private void RecognizerCarousel(Recognizer r)
    {
        // Once this is cleared, a later PAGINA phrase goes to the carousel instead of flipping the
        // object framed earlier.
        LastSelectedObject = "";

        string Identificativo = r.OggettoCarousel.Length > 0 ? r.OggettoCarousel : r.Identificativo;

        switch (r.AzioneCarousel)
        {
            case "SCROLL":
                RecognizerIdentification(Identificativo, IdType.CAROUSEL);
                break;
            case "ABILITA":
                // Runs with no delay. An empty OggettoCarousel opens the currently chosen object
                // while the carousel is attached.
                StartCoroutine(RecognizerEnable(r.OggettoCarousel));
                break;
            case "DISABILITA":// "chiudi l'oggetto selezionato"
                RecognizerDisable();
                break;
            default:
                // With no action word, only an Elemento of ELEMENTO moves the carousel.
                if(r.Elemento == "ELEMENTO")
                    RecognizerIdentification(Identificativo, IdType.CAROUSEL);
                break;
        }
    }

    //riavvolgi l'animazione 'nome'
    //riproduci l'animazione 'nome'
    //ferma l'animazione 'nome'
    private bool RecognizerAnimation(Recognizer r)
    {
        // An unknown or empty action returns false, so RecognizerCommand falls back to the
        // carousel.
        switch (r.AzioneAnimazione)
        {
            case "ABILITA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.FORWARD);
            case "DISABILITA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.STOP);
            case "RIPRISTINA":
                return Animation(r.OggettoAnimazione, AnimationPlayMode.RESET);
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Looks the name up among the current scene's timelines, splines and animators by uppercased
    /// id, and acts on the first kind found in that order. It returns true only when a timeline or
    /// spline was started or stopped.
    /// </summary>
    private bool Animation(string name, AnimationPlayMode mode)
    {
        Scene scene = IVE_Main.manager.GetCurrentScene();
        Timeline tl = scene.Timelines.Find(x => x.id.ToUpper() == name);
        Spline spline = scene.Splines.Find(x => x.id.ToUpper() == name);
        IVE_AnimatorManager item = scene.animationList.Find(x => x.name.ToUpper() == name);
        if (tl == null && spline == null && item == null)
        {
            return false;
        }
        if(mode == AnimationPlayMode.FORWARD)
        {
            if (tl != null)
            {
                // The timeline starts only if no timeline in the scene is playing; otherwise the
                // command returns false. Splines follow the same rule below.
                foreach (var t in scene.Timelines)
                    if (t.playing)
                        return false;
                IVE_Timeline.Instance.Play(tl);
                return true;
            }
            if (spline != null)
            {
                foreach (var s in scene.Splines)
                    if (s.playing)
                        return false;
                // Plays the spline from 0 over its full duration, as a coroutine on this
                // component.
                StartCoroutine(IVE_Timeline.Instance.PlaySpline(spline, spline.duration, 0f));
                return true;
            }
            if (item != null)
            {
                item.PlayAnimation(mode);
            }
        } else if (mode == AnimationPlayMode.STOP)
        {
            // Stop reports success only for a timeline or spline that was playing; otherwise
            // control falls through to the animator check.
            if (tl != null && tl.playing)
            {
                IVE_Timeline.Instance.Stop(tl, true);
                return true;
            }
            if (spline != null && spline.playing)
            {
                spline.playing = false;
                return true;
            }
            if (item != null)
            {
                item.PlayAnimation(mode);
            }
        } else  if(mode == AnimationPlayMode.RESET)
        {
            if (tl != null)
            {
                // A playing timeline is stopped with true as its second argument; a stopped one is
                // moved to position 0.
                if (tl.playing)
                    IVE_Timeline.Instance.Stop(tl, true);
                else
                    IVE_Timeline.Instance.Timeline(tl, 0);
            }
            else if (spline != null)
            {
                spline.playing = false;
                spline.Position(0);
            }
            else if (item != null)
            {
                item.PlayAnimation(mode);
            }
        }
        return false;
    }

    //mostra la pagina successiva
    //mostra la pagina precedente
    //mostra la pagina 'nome'
    //mostra la pagina numero 'Identificativo'
    private void RecognizerBook(Recognizer r)
    {
        // Page words act on the last framed object, and one with no auto-flip component ends the
        // command. Numbers are one-based, so "3" flips to page index 2. With nothing framed, or
        // any other word, the phrase becomes a carousel identification.
        if (LastSelectedObject.Length > 0)
        {
            var item = IVE_Main.manager.GetCurrentScene().object3dList.Find(x => x.id == LastSelectedObject);
            var flip = IVE_Main.BookUtils.GetAutoFlip(item.go);
            if (flip == null)
                return;
            switch (r.Identificativo)
            {
                case "SUCCESSIVO": flip.FlipRightPage(); return;
                case "PRECEDENTE": flip.FlipLeftPage(); return;
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "7":
                case "8":
                case "9":
                case "10": flip.FlipToPage(int.Parse(r.Identificativo) - 1); return;
                default: break;
            }
        }
        RecognizerIdentification(r.Identificativo, IdType.CAROUSEL);
    }

    /// <summary>
    /// Numbers 1 to 10 become zero-based indices, so "1" selects scene 0. On the carousel, a
    /// detached item is paged like a book; otherwise the wheel moves, with SUCCESSIVO calling
    /// MoveLeft and PRECEDENTE calling MoveRight. Any other word is used as an object name, for the
    /// carousel only.
    /// </summary>
    private void RecognizerIdentification(string Identificativo, IdType Tipo)//seleziona 
    {
        LastSelectedObject = "";

        switch (Identificativo)
        {
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
            case "6":
            case "7":
            case "8":
            case "9":
            case "10":
                switch (Tipo)
                {
                    case IdType.SCENE: IVE_Main.manager.SetScene(int.Parse(Identificativo)-1); break;
                    case IdType.VIEW: IVE_Main.manager.SetView(int.Parse(Identificativo) - 1, true); break;
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            if (IVE_Gesture.carousel.Detached)
                            {
                                var item = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);
                                if (item)
                                    item.FlipToPage(int.Parse(Identificativo)-1);
                            }
                            else
                                IVE_Gesture.carousel.MoveToObject(int.Parse(Identificativo) - 1);
                        }
                        break;
                    default: break;
                }
                break;
            case "SUCCESSIVO":
                switch (Tipo)
                {
                    case IdType.SCENE: IVE_Main.manager.NextScene(); break;
                    case IdType.VIEW: IVE_Main.manager.NextView(); break;
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            if (IVE_Gesture.carousel.Detached)
                            {
                                var item = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);
                                if (item)
                                    item.FlipRightPage();
                            }
                            else
                                IVE_Gesture.carousel.MoveLeft(1);
                        }
                        break;
                    default: break;
                }
                break;
            case "PRECEDENTE":
                switch (Tipo)
                {
                    case IdType.SCENE: IVE_Main.manager.PreviousScene(); break;
                    case IdType.VIEW: IVE_Main.manager.PreviousView(); break;
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            if (IVE_Gesture.carousel.Detached)
                            {
                                var item = IVE_Main.BookUtils.GetAutoFlip(IVE_Gesture.carousel.DetachedItem.gameObject);
                                if (item)
                                    item.FlipLeftPage();
                            }
                            else
                                IVE_Gesture.carousel.MoveRight(1);
                        }
                        break;
                    default: break;
                }
                break;
            default:
                switch (Tipo)
                {
                    case IdType.SCENE:
                    case IdType.VIEW: break;
                    case IdType.CAROUSEL:
                        if (IVE_Gesture.carousel != null)
                        {
                            IVE_Gesture.carousel.MoveToObject(Identificativo);
                        }
                        break;
                    default: break;
                }
                break;
        }
    }

    /// <summary>
    /// Only clears LastSelectedObject; being virtual, subclasses can extend it.
    /// </summary>
    protected virtual void RecognizerTool(Recognizer r)
    {
        LastSelectedObject = "";

    }

    /// <summary>
    /// Clicks the wheel carousel's chosen object through IVE_Main.Click; nothing happens if there
    /// is no wheel carousel.
    /// </summary>
    private void RecognizerDisable() //chiudi l'oggetto selezionato
    {
        var carousel = IVE_Main.manager.GetCurrentWheelCarousel();
        if (carousel == null)
            return;

        IVE_Main.Click(carousel.Scroll.GetChoosenObject());
    }

    /// <summary>
    /// Opens a carousel object through a chain of waits. The target is the named object, or the
    /// chosen object when no name is given and the carousel is attached; with no target the routine
    /// ends. A playing animation on the chosen object is stopped, and if that object was in the
    /// background the routine waits until the carousel reattaches. A detached item is clicked
    /// closed, and the routine ends if it was the target. Otherwise the wheel moves to the target,
    /// waits until it stops, then clicks the target, waiting delay seconds before that click.
    /// </summary>
    public IEnumerator RecognizerEnable(string Identificativo, float delay=0)//apri l'oggetto
    {
        var carousel = IVE_Main.manager.GetCurrentWheelCarousel();
        if (carousel == null)
            yield break;

        GameObject recognizedObject = null;
        if (Identificativo.Length > 0)
            recognizedObject = carousel.Scroll.GetObject(Identificativo);
        else if(carousel.Scroll.Detached == false)
            recognizedObject = carousel.Scroll.GetChoosenObject();
        
        if (recognizedObject == null)
            yield break;


        // The chosen object's IVE_Animation decides below whether a detached item has to be closed
        // first.
        GameObject scrollObject = carousel.Scroll.GetChoosenObject();
        IVE_Animation scrollAnimation = scrollObject.GetComponent<IVE_Animation>();
        if (scrollAnimation.Playing)
        {
            scrollAnimation.Stop();
            if (scrollAnimation.fbStatus == IVE_Animation.ForeBack.Background)
                yield return new WaitWhile(() => { return carousel.Scroll.Detached; });
        }

        if (carousel.Scroll.Detached)
        {
            IVE_Main.Click(scrollObject);

            yield return new WaitWhile(() => { return scrollAnimation.Playing; });

            if (scrollObject == recognizedObject)
                yield break;

            yield return new WaitForSeconds(delay);
        }

        carousel.Scroll.MoveToObject(Identificativo);
        yield return new WaitWhile(() => { return carousel.Scroll.Moving(); });

        yield return new WaitForSeconds(delay);
        IVE_Main.Click(recognizedObject);

        IVE_Animation animation = recognizedObject.GetComponent<IVE_Animation>();
        yield return new WaitWhile(() => { return scrollAnimation.Playing; });
    }

    #endregion
}
