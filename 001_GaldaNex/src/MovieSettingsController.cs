/*
 * Hosts the movie settings window on a UI document. Start builds the MovieController from the
 * "MovieDocument" template before the base Start runs. Initialize and Dispose pass straight to
 * that controller, so they depend on Start having run first.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class MovieSettingsController : UIBaseController<GaldaNex.Movie> {
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    public override string Name => "MovieSettings";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    public MovieController MovieController { get; private set; }
    void Start() {
        var movieDcoument = Document.rootVisualElement.Q<TemplateContainer>("MovieDocument");
        MovieController = new MovieController(movieDcoument);
        base.Start();
    }

    public override void Initialize(GaldaNex.Movie data) {
        MovieController.Initialize(data);
        // The panel is shown only after its values are loaded.
        MovieController.Show();
    }

    public override void Dispose() {
        MovieController.Dispose();
        base.Dispose();
    }
}
