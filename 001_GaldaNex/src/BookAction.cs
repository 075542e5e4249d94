/*
 * Drives an editor for a flippable book object whose pages are images listed in an XML file. A
 * book is created from a template, opened from disk or taken from a scene, and the edited copy is
 * then laid out in front of the camera on a gray background. Shared state ties the steps together:
 * EditedItem and EditedBook hold the working copy, OriginalItem holds the last saved state,
 * originalContents snapshots the page list, and Pages holds the pages around the current paper.
 * Every fixed tick rebuilds Pages, the window labels and the title, until Close restores the
 * camera and disables the component.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BookAction : BaseAction
{
    /// <summary>
    /// Window controller that raises the button and field events wired in Start and receives the
    /// label data built by UpdateLabels.
    /// </summary>
    private BookNewController controller;
    /// <summary>
    /// Book component found on EditedItem's GameObject. Its content list holds two entries per
    /// paper: paper i has front page 2i+1 at index 2i and back page 2i+2 at index 2i+1.
    /// </summary>
    private IVE_BookPro EditedBook = null;
    /// <summary>
    /// Set by SetEnvironment and cleared by Close, so the camera pose is saved once and restored
    /// once per editing session.
    /// </summary>
    private bool EnvironmentIsGray = false;
    private Vector3 cameraPosition;
    private Vector3 cameraRotation;
    /// <summary>
    /// Pages around the current paper, rebuilt by GetFocusPage. Each one holds a page object, its
    /// number, its side and whether it belongs to the current paper.
    /// </summary>
    private List<IVE_Page> Pages = new List<IVE_Page>();
    /// <summary>
    /// Copy of EditedBook.content taken at load and at each save. Changes compares against it to
    /// detect unsaved page edits.
    /// </summary>
    private List<BookUtility.Content> originalContents = new List<BookUtility.Content>();
    /// <summary>
    /// True while a book placed in a scene or carousel is being edited, so Save also pushes the
    /// edits back into those placements.
    /// </summary>
    private bool IsEnvironmentBook = false;

    // Use this for initialization
    protected void Start()
    {
        // Runs the base setup before the controller is fetched and its close button is hidden.
        base.Start();

        controller = UIManager.GetWindowController<BookNewController>();
        controller.WindowController.CloseWindowController.ShowCloseButton(false);
        InitWindowController(controller);

        // in caso di cambio dell'item selezionato nella dropdown AddToScene
        controller.OnAddSceneDropChanged += value =>
        {
            // Any selection other than "None", in any letter case, adds a copy of the saved book
            // to the chosen scene.
            if (value.ToLower() != "None".ToLower())
                AddBookTo(true);
        };

        // in caso di cambio dell'item selezionato nella dropdown AddToCarousel
        controller.OnAddCarouselDropChanged += value =>
        {
            if (value.ToLower() != "None".ToLower())
                AddBookTo(false);
        };

        controller.OnAddBookIdFieldChanged += value =>
        {
            // Renaming keeps the item id and the GameObject name in step, and moves the file name
            // inside the same folder. For example, a path ending in a.xml with the value "b"
            // becomes b.xml in that folder.
            EditedItem.id = EditedItem.go.name = value;
            EditedItem.path = Path.Combine(Path.GetDirectoryName(EditedItem.path), value + ".xml");
        };

        controller.OnPreviousPaperBtn += () =>
        {
            // Paper 0 is the closed-at-front view, so the book cannot step back past it.
            if (EditedBook.CurrentPaper > 0)
            {
                --EditedBook.CurrentPaper;
                EditedBook.UpdatePages();
            }
        };

        controller.OnNextPaperBtn += () =>
        {
            // CurrentPaper may reach papers.Count, the closed-at-back view that GetFocusPage
            // handles as its own case.
            if (EditedBook.CurrentPaper < EditedBook.papers.Count)
            {
                ++EditedBook.CurrentPaper;
                EditedBook.UpdatePages();
            }
        };

        controller.OnAddPaperBtn += AddPaper;

        controller.OnRemovePaperBtn += RemoveCurrentPaper;

        controller.OnAddImageP2Btn += () =>
        {
            // p2Page and p3Page are the numbers of the two visible pages, as found by
            // UpdateLabels.
            AddImage(controller.CurrentData.p2Page);
        };

        controller.OnAddImageP3Btn += () =>
        {
            AddImage(controller.CurrentData.p3Page);
        };

        controller.OnScaleV2Changed += value =>
        {
            EditedItem.Ratio = value;
        };

    }

    public override void Open()
    {
        // Turns on the book voice before the window is filled. Close turns it off again.
        BaseMenu.EnableBookVoice();

        Init();
    }

    private void Init()
    {
        // Pages must be rebuilt first, because UpdateLabels reads them to pick the focused and
        // visible page numbers.
        GetFocusPage();
        BookNewController.Data data = UpdateLabels();

        // Aggiorna le dendine nel controller.
        List<GaldaNex.Scene> scenes = IVE_Main.manager.GetScenes();
        foreach (GaldaNex.Scene scene in scenes)
        {
            data.scenes.Add(scene.id);
            foreach (GaldaNex.Carousel carousel in scene.carouselList)
            {
                // Each carousel entry is written as "carouselId of sceneId". AddBookTo splits on
                // the same separator to recover both ids.
                data.carousels.Add(carousel.id + " of " + scene.id);
            }
        }

        // Book settings       
        data.bookId = EditedItem.id;
        data.scale = EditedItem.Ratio;

        controller.Initialize(data);

        UIManager.ShowWindowBottomRight<BookNewController>();

    }

    /// <summary>
    /// Builds the label data from the current book state and pushes it to the controller. When no
    /// book is loaded it returns a fresh Data without touching the controller.
    /// </summary>
    private BookNewController.Data UpdateLabels()
    {

        if (EditedBook == null)
            return new BookNewController.Data();

        // Both values are shown 1-based. There are papers.Count + 1 flip positions, because
        // CurrentPaper runs from 0 to papers.Count.
        BookNewController.Data data = new BookNewController.Data()
        {
            currentPaper = EditedBook.CurrentPaper + 1,
            numOfPapers = EditedBook.papers.Count + 1
        };

        // pagine focalizzate
        if (EditedBook.CurrentPaper > 0 && EditedBook.papers.Count >= 2)
        {
            // Only the pages flagged as part of the current paper fill these fields. With
            // CurrentPaper 2, front becomes 5 and rear becomes 6.
            data.frontPage = 0;
            data.rearPage = 0;

            foreach (IVE_Page page in Pages)
            {
                if (page.CurrentPaper)
                {
                    if (page.Type == PageType.Front)
                        data.frontPage = page.PageNumber;

                    if (page.Type == PageType.Back)
                        data.rearPage = page.PageNumber;
                }
            }
        }

        // pagine visibili nella vista
        foreach (IVE_Page page in Pages)
        {
            // A negative value means the slot is still free. In list order, the left page fills
            // p2Page first and the right page fills p3Page. In the middle of the book with
            // CurrentPaper 2, that gives 4 and 5.
            if (page.Position != PagePosition.None)
            {
                if (data.p2Page < 0)
                    data.p2Page = page.PageNumber;
                else if (data.p3Page < 0)
                    data.p3Page = page.PageNumber;
            }
        }

        controller.UpdateLabels(data);

        return data;

    }

    private void SetTitle()
    {
        // Updates the prompt text used when asking whether to save this book.
        adc = "Vuoi salvare le modifiche del book " + EditedItem.id + "?";

        // With a path ending in Atlas.xml and unsaved edits, the title becomes "(*)Book Atlas". An
        // empty path gives just "Book".
        string title = (EditedItem.path.Length > 0) ? "Book " + Path.GetFileNameWithoutExtension(EditedItem.path) : "Book";
        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    public void New()
    {
        this.enabled = true;

        // Before a new book replaces the open one, the user is asked about saving and the working
        // copy is destroyed.
        if (IsOpen)
        {
            SaveQuestion(true);
            DeleteBook();
        }

        if (!BookInstance("New Book", "New Book.xml", true))
            return;

        // Overwrites the template's first two content entries with numbered placeholders instead
        // of appending to them.
        SetPaperTextures(0, false);
    }

    /// <summary>
    /// Crea l'apertura del file .xml con le dimensioni e le immagini del Book.
    /// </summary>
    public void OpenBook()
    {
        this.enabled = true;

        if (IsOpen)
        {
            SaveQuestion(true);
            DeleteBook();
        }

        // An empty result means the dialog was cancelled.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open a Book file", null, "xml", false);
        if (paths.Length == 0)
        {
            ExitOpenBook();
            return;
        }

        var xml = Engine.xml.LoadXML(paths[0], false);
        if (xml == null)
        {
            Engine.Message(Engine.xml.Error);
            ExitOpenBook();
            return;
        }

        var id = xml.Attribute("id");
        if (id == null)
        {
            Engine.Message("Could not find id attribute in book file" + Environment.NewLine + paths[0]);
            ExitOpenBook();
            return;
        }
        // The flag is cleared so that, after the check, it is true only when Edit ran for a book
        // already placed in a scene.
        IsEnvironmentBook = false;
        CheckForEnvironmentBook(id.Value, paths[0]);
        if (IsEnvironmentBook)
            return;

        if (!BookInstance(id.Value, paths[0], false))
        {
            ExitOpenBook();
            return;
        }
    }

    /// <summary>
    /// Searches every scene's object list and then each of its carousels for a book with this id
    /// and path. The first match is edited in place instead of loading a separate copy.
    /// </summary>
    public void CheckForEnvironmentBook(string id, string path)
    {
        foreach (GaldaNex.Scene scene in IVE_Main.manager.Scenes)
        {
            foreach (GaldaNex.Item item in scene.object3dList)
            {
                if (item.ItsMe(id, GaldaNex.ItemType.BOOK, path))
                {
                    Edit(item);
                    return;
                }
            }
            foreach (GaldaNex.Carousel carousel in scene.carouselList)
            {
                foreach (GaldaNex.Item item in carousel.itemList)
                {
                    if (item.ItsMe(id, GaldaNex.ItemType.BOOK, path))
                    {
                        Edit(item);
                        return;
                    }
                }
            }
        }
    }

    private void ExitOpenBook()
    {
        if (IsOpen)
            Close();
    }

    /// <summary>
    /// Loads a standalone book into OriginalItem, makes EditedItem its working copy, and shows the
    /// scene and carousel dropdowns. It returns false after showing the loader error when no
    /// GameObject was produced.
    /// </summary>
    private bool BookInstance(string id, string path, bool fromResources)
    {
        IsEnvironmentBook = false;
        OriginalItem = new GaldaNex.Item()
        {
            id = id,
            type = GaldaNex.ItemType.BOOK,
            parentType = GaldaNex.ParentType.OBJECT3D,
            path = path
        };
        OriginalItem.SetRelativePath();
        IVE_Main.IVE_Loader.LoadBook(OriginalItem, fromResources);

        if (OriginalItem.go == null)
        {
            Engine.Message(OriginalItem.error);
            return false;
        }

        EditedItem = new GaldaNex.Item();
        EditedItem.CopyFrom(OriginalItem);

        SetCurrentBook();

        controller.ShowSceneCarouselDrop(true);
        return true;
    }

    /// <summary>
    /// Edits a book that is already placed in a scene. The working copy gets its own instantiated
    /// GameObject, so the placed object stays untouched until SaveEnvironmentBook replaces it.
    /// </summary>
    public void Edit(GaldaNex.Item item)
    {
        IsEnvironmentBook = true;
        this.enabled = true;
        controller.ShowSceneCarouselDrop(false);
        OriginalItem = item;
        EditedItem = new GaldaNex.Item();
        EditedItem.CopyFrom(OriginalItem, false);
        EditedItem.go = GameObject.Instantiate(OriginalItem.go);

        SetCurrentBook();
    }

    /// <summary>
    /// Applies new image paths to a book event's slide set and to the book in the scene. Only
    /// indices covered by both lists that hold a different path are updated and retextured. It then
    /// runs the usual edit, save and close sequence on the event's item.
    /// </summary>
    public void EditSaveAndClose(GaldaNex.Event evt, List<string> newPaths)
    {
        if (evt.Track.Type != GaldaNex.TrackType.Book)
            return;
        IVE_BookPro book = IVE_Main.BookUtils.GetBook(evt.Object3d);
        if (!book)
            return;
        evt.SlideSetEvent.FilePaths = new List<string>(newPaths);
        for (int i = 0; i < book.content.Count; i++)
        {
            if (evt.SlideSetEvent.FilePaths.Count > i && book.content[i].page != evt.SlideSetEvent.FilePaths[i])
            {
                book.content[i].page = evt.SlideSetEvent.FilePaths[i];
                IVE_Main.BookUtils.UpdateTexture(book, i);
            }
        }
        Edit(evt.Item());
        Save();
        Close();
    }

    public void Close()
    {
        // Asks about saving before the working copy is destroyed and the camera is reset.
        SaveQuestion(true);
        if (EnvironmentIsGray)
        {
            Camera.main.transform.position = cameraPosition;
            Camera.main.transform.eulerAngles = cameraRotation;
            Engine.cameraMovement.ResetBackground();
            Engine.postProcessLayer.enabled = true;
            EnvironmentIsGray = false;
        }
        // Returns the original book to its closed front view so it does not stay open at the last
        // page viewed.
        IVE_BookPro book = IVE_Main.BookUtils.GetBook(OriginalItem.go);
        book.CurrentPaper = 0;
        book.UpdatePages();
        DeleteBook();
        // Shows the current scene again after SetEnvironment disabled the manager.
        IVE_Main.manager.GetCurrentScene().Go.SetActive(true);

        BaseMenu.DisableBookVoice();

        UIManager.HideWindow<BookNewController>();
        // Disabling the component stops FixedUpdate from refreshing the window after it is hidden.
        this.enabled = false;
    }

    private void DeleteBook()
    {
        if (EditedItem != null)
            GameObject.DestroyImmediate(EditedItem.go);
    }

    public void Export()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFolderPanel("Select a directory to Export", null, false);

        if (paths.Length == 0)
            return;


        // Any existing folder named after the book id is deleted with all its contents and then
        // recreated empty.
        string folder = Path.Combine(paths[0], EditedItem.id);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        DirectoryInfo info = Directory.CreateDirectory(folder);
        for (int i = 0; i < EditedBook.content.Count; i++)
        {
            BookUtility.Content page = EditedBook.content[i];
            if (page.empty)
                continue;
            // Each image found on disk is copied into the folder, and its content entry is
            // repointed to the copy, so the XML written below refers to the exported files. A
            // missing image is reported, and its entry keeps the old path.
            if (File.Exists(page.page))
            {
                string newFileName = Path.Combine(info.FullName, Path.GetFileName(page.page));
                File.Copy(page.page, newFileName, true);
                page.page = newFileName;
            }
            else
            {
                Engine.Message("Non trovo l'immagine " + Environment.NewLine + page.page);
                continue;
            }
        }
        string exportedFile = Path.Combine(info.FullName, Path.GetFileName(EditedItem.path));
        SaveFile(exportedFile);
        Uri folderUri = new Uri(Directory.GetCurrentDirectory() + "/");
        Uri fileUri = new Uri(exportedFile);
        // Stores the exported file path relative to the working directory, with escaped characters
        // such as %20 turned back into plain text.
        Uri relativePath = folderUri.MakeRelativeUri(fileUri);
        EditedItem.path = Uri.UnescapeDataString(relativePath.OriginalString);
        Engine.Message("Esportato il Book" + Environment.NewLine + exportedFile);
    }

    public void Save()
    {
        SaveFile(IVE_Main.IVE_Loader.GetPath(EditedItem));
        SaveEnvironmentBook();
    }

    /// <summary>
    /// Copies the edited GameObject over every placement of the book. Placements in a scene's
    /// object list stay interactable, and placements inside carousels do not.
    /// </summary>
    private void SaveEnvironmentBook()
    {
        if (!IsEnvironmentBook)
            return;
        List<GaldaNex.Scene> scenes = IVE_Main.manager.Scenes;

        foreach (GaldaNex.Scene scene in scenes)
        {
            foreach (GaldaNex.Item item in scene.object3dList)
            {
                if (item.ItsMe(OriginalItem.id, GaldaNex.ItemType.BOOK, OriginalItem.path))
                {
                    IVE_Main.BookUtils.ReplaceBook(item.go, EditedItem.go);
                    IVE_Main.BookUtils.GetBook(item.go).interactable = true;
                }
            }

            foreach (GaldaNex.Carousel carousel in scene.carouselList)
            {
                for (int i = 0; i < carousel.itemList.Count; i++)
                {
                    GaldaNex.Item item = carousel.itemList[i];
                    if (item.ItsMe(OriginalItem.id, GaldaNex.ItemType.BOOK, OriginalItem.path))
                    {
                        IVE_Main.BookUtils.ReplaceBook(item.go, EditedItem.go);
                        IVE_Main.BookUtils.GetBook(item.go).interactable = false;
                    }
                }
            }
        }
    }

    public void SaveAs()
    {
        string currDirectory = Directory.GetCurrentDirectory();
        Uri fileUri = new Uri(Path.Combine(currDirectory, EditedItem.path));
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save " + fileUri.LocalPath + " as", currDirectory, EditedItem.id + ".xml", "xml");
        // An empty string from the dialog means it was cancelled, and nothing is written.
        if (path != string.Empty)
            SaveFile(path);
    }

    private void SaveFile(string xmlFilePath)
    {
        if (EditedItem == null)
            return;
        if (EditedItem.go == null)
            return;

        EditedItem.path = xmlFilePath;
        // The book id and the GameObject name are taken from the file name, so saving under
        // another name renames the book.
        EditedItem.id = EditedItem.go.name = Path.GetFileNameWithoutExtension(xmlFilePath);
        SaveXmlBookFile(EditedBook, EditedItem);

        // assegna l'ultimo check come ultimo salvataggio
        SetOriginalContents();
        Copy(EditedItem, OriginalItem);
    }

    /// <summary>
    /// Writes the book element with its id and paper count, the scale with three decimals, and one
    /// page element per content entry in page order. Empty pages are written as empty elements.
    /// </summary>
    public void SaveXmlBookFile(IVE_BookPro book, GaldaNex.Item item)
    {
        XDocument doc = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"));

        XElement _book = new XElement("book");
        _book.Add(new XAttribute("id", item.id));
        _book.Add(new XAttribute("papers", book.papers.Count));

        _book.Add(new XElement("scale", item.GetLocalScale().ToString("F3")));

        XElement pages = new XElement("pages");

        string xmlAbsoluteFolder = IVE_Main.IVE_Loader.GetPath(item);
        Uri folderUri = new Uri(xmlAbsoluteFolder);
        foreach (BookUtility.Content content in book.content)
        {
            if (content.empty)
                pages.Add(new XElement("page"));
            else
            {
                Uri fileUri = new Uri(content.page);
                // Image paths are stored relative to the XML file's folder. For example, an image
                // in an img subfolder next to the file is stored as img/name.png.
                string relativePath = Uri.UnescapeDataString(folderUri.MakeRelativeUri(fileUri).OriginalString);
                XElement page = new XElement("page", relativePath);
                pages.Add(page);
            }
        }
        _book.Add(pages);
        doc.Add(_book);
        doc.Save(xmlAbsoluteFolder);
    }

    protected override void SaveChanges(DialogResult button)
    {
        if (button == DialogResult.Yes)
            Save();
    }

    private void AddBookTo(bool addToScene)
    {
        // Only a saved book can be added, so the dropdowns are reset without raising their change
        // events again.
        if (Changes())
        {
            Engine.Message("Bisogna salvare il Book prima di poterlo aggiungere alla Scena o al Carousel");
            controller.AddSceneDrop.SetValueWithoutNotify("None");
            controller.AddCarouselDrop.SetValueWithoutNotify("None");
            return;
        }

        // The scene or carousel receives its own clone, which can be double-clicked and keeps the
        // book's name.
        GaldaNex.Item item = new GaldaNex.Item();
        item.CopyFrom(EditedItem, false);
        item.go = GameObject.Instantiate(EditedItem.go);
        item.go.name = EditedItem.go.name;
        item.go.GetComponent<IVE_Item>().allowDoubleClik = true;

        if (addToScene)
        {
            int sceneIndex = IVE_Main.manager.GetSceneIndexById(controller.AddSceneDrop.value);
            if (sceneIndex >= 0)
                ActionManager.Instance.FitoutSceneItemAction.FinalizeAdd(sceneIndex, item);
        }
        else
        {
            string delimiter = " of ";
            List<string> strings = new List<string>(controller.AddCarouselDrop.value.Split(new string[] { delimiter }, StringSplitOptions.None));

            // The last segment is the scene id, and the rest is joined back together as the
            // carousel id. For example, "Hall of Fame of Main" gives scene "Main" and carousel
            // "Hall of Fame".
            string sceneId = strings[strings.Count - 1];
            GaldaNex.Scene scene = IVE_Main.manager.GetSceneById(sceneId);
            if (scene == null)
            {
                Engine.Message("Could not find Scene " + sceneId);
                return;
            }
            strings.RemoveAt(strings.Count - 1);
            string carouselId = strings.Aggregate((i, j) => i + delimiter + j);

            GaldaNex.Carousel carousel = scene.carouselList.Find(x => x.id == carouselId);
            if (carousel == null)
            {
                Engine.Message("Could not find Carousel " + carouselId + " in Scene " + sceneId);
                return;
            }
            scene.SetCarousel(carousel.id, true);
            StartCoroutine(AddBookToCarousel(item, carousel));
        }
    }

    /// <summary>
    /// Waits for the carousel insertion to finish, then destroys the clone and reports an error if
    /// the item was not added.
    /// </summary>
    private IEnumerator AddBookToCarousel(GaldaNex.Item item, GaldaNex.Carousel carousel)
    {
        yield return StartCoroutine(ActionManager.Instance.FitoutCarouselItemAction.AddItemToCarousel(item, carousel, -1, ""));
        if (!ActionManager.Instance.FitoutCarouselItemAction.ItemAdded)
        {
            GameObject.DestroyImmediate(item.go);
            Engine.Message("Error adding Book to Carousel " + controller.AddCarouselDrop.value);
        }
    }

    private void AddPaper()
    {
        if (EditedItem == null)
            return;
        IVE_BookPro book = IVE_Main.BookUtils.GetBook(EditedItem);
        if (book == null)
            return;
        IVE_Main.BookUtils.AddPaper(book);
        // The new paper is last, so its two placeholder content entries are appended at the end of
        // the list.
        SetPaperTextures(EditedBook.papers.Count - 1);
    }

    private void RemoveCurrentPaper()
    {
        // The last remaining paper cannot be removed.
        if (EditedBook.papers.Count == 1)
            return;
        int currentPaper = EditedBook.CurrentPaper;
        // In the closed-at-back view, CurrentPaper equals the paper count, so the last paper is
        // the one removed.
        if (currentPaper >= EditedBook.papers.Count)
            currentPaper--;
        EditedBook.papers.RemoveAt(currentPaper);
        EditedBook.LeftPageShadow.gameObject.SetActive(false);
        EditedBook.RightPageShadow.gameObject.SetActive(false);
        // The shadow objects are put back under the book itself before the page objects below are
        // destroyed.
        EditedBook.LeftPageShadow.transform.SetParent(EditedBook.transform);
        EditedBook.RightPageShadow.transform.SetParent(EditedBook.transform);
        EditedBook.Shadow.transform.SetParent(EditedBook.transform);
        EditedBook.ShadowLTR.transform.SetParent(EditedBook.transform);
        int paper = 1;
        foreach (IVE_Page page in Pages)
        {
            if (page.CurrentPaper)
            {
                // distruggi la pagina vecchia
                GameObject.Destroy(page.Object);
                // rimuovi la texture della pagina vecchia
                EditedBook.content.RemoveAt(page.PageNumber - paper);
                paper++;
            }
        }
        EditedBook.EndFlippingPaper--;
        EditedBook.CurrentPaper = currentPaper;
        EditedBook.UpdatePages();
        // Renumbers the placeholders on empty pages so page labels stay in sequence after the
        // removal.
        UpdatePages();

    }

    private void AddImage(int pageNumber)
    {
        IVE_Page page = Pages.Find(x => x.PageNumber == pageNumber);
        if (page != null)
        {
            var filters = new SFB.ExtensionFilter[] { new SFB.ExtensionFilter("Image Files", Constants.ImageExt) };
            var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Choose an image", "", filters, false);
            if (paths.Length == 0)
                return;
            AddImage(page, paths[0]);
        }
    }

    private void AddImage(IVE_Page page, string path)
    {
        // The entry is reset before the image is loaded, so a failed load leaves that page as a
        // fresh, unlabelled entry.
        EditedBook.content[page.PageNumber - 1] = new BookUtility.Content();
        Texture2D tex = IVE_Main.IVE_Loader.LoadImage(path);
        if (tex != null)
        {
            page.Object.GetComponent<RawImage>().texture = tex;
            IVE_Main.BookUtils.SetOverlayTexture(page.Object, EditedBook);
            EditedBook.content[page.PageNumber - 1].page = path;
            EditedBook.content[page.PageNumber - 1].empty = false;
            EditedBook.content[page.PageNumber - 1].imageExists = true;
        }
    }

    private void SetEnvironment()
    {
        if (EnvironmentIsGray)
            return;
        IVE_Main.manager.Disable();

        cameraPosition = Camera.main.transform.position;
        cameraRotation = Camera.main.transform.eulerAngles;
        Engine.cameraMovement.SetBackground(Color.gray);
        // Puts the camera at the origin with no rotation, so PlaceOnCameraFront lays the book out
        // in a fixed frame. The saved pose is restored by Close.
        Camera.main.transform.position = Camera.main.transform.eulerAngles = Vector3.zero;
        Engine.postProcessLayer.enabled = false;
        EnvironmentIsGray = true;
    }

    /// <summary>
    /// Makes EditedItem the book being edited. It returns false when the GameObject has no book
    /// component, but the gray environment has already been set by then.
    /// </summary>
    private bool SetCurrentBook()
    {
        SetEnvironment();

        EditedBook = IVE_Main.BookUtils.GetBook(EditedItem.go);
        if (EditedBook == null)
            return false;

        EditedBook.interactable = true;
        // Turns off double-click on the original while its copy is being edited.
        OriginalItem.go.GetComponent<IVE_Item>().allowDoubleClik = false;

        // fai una copia delle pagine al loro stato originale
        SetOriginalContents();



        UpdatePages();

        EditedItem.PlaceOnCameraFront();

        if (!IsOpen)
            Open();

        return true;
    }

    /// <summary>
    /// Each entry is copied into a new Content object, so later edits to the book's entries do not
    /// change the snapshot.
    /// </summary>
    private void SetOriginalContents()
    {
        originalContents = new List<BookUtility.Content>();
        for (int i = 0; i < EditedBook.content.Count; i++)
        {
            BookUtility.Content content = new BookUtility.Content();
            content.CopyFrom(EditedBook.content[i]);
            originalContents.Add(content);
        }
    }

    /// <summary>
    /// Gives every empty page a numbered placeholder. Paper 1, for example, gets pages 3 and 4 at
    /// indices 2 and 3. Pages with images are left as they are.
    /// </summary>
    private void UpdatePages()
    {
        for (int i = 0; i < EditedBook.papers.Count; i++)
        {
            int index = i * 2;
            if (EditedBook.content[index].empty)
                SetPageTexture(EditedBook.papers[i].Front, index + 1, false);
            if (EditedBook.content[index + 1].empty)
                SetPageTexture(EditedBook.papers[i].Back, index + 2, false);
        }
    }

    /// <summary>
    /// When add is true, the two entries are appended, which only gives the right indices for the
    /// last paper. When add is false, the existing entries at 2·paper and 2·paper+1 are
    /// overwritten.
    /// </summary>
    private void SetPaperTextures(int paper, bool add = true)
    {
        SetPageTexture(EditedBook.papers[paper].Front, paper * 2 + 1, add);
        SetPageTexture(EditedBook.papers[paper].Back, paper * 2 + 2, add);
    }

    private void SetPageTexture(GameObject g, int pageNumber, bool add)
    {
        BookUtility.Content c = new BookUtility.Content();
        // The placeholder label is the page number, and it is drawn into the page texture.
        c.page = "Pagina " + pageNumber;
        if (add)
            EditedBook.content.Add(c);
        else
            EditedBook.content[pageNumber - 1] = c;
        g.GetComponent<RawImage>().texture = IVE_Main.BookUtils.GetStringTexture(EditedBook, c.page);
    }

    private void GetFocusPage()
    {
        if (EditedBook == null)
            return;
        Pages = new List<IVE_Page>();
        // The current paper decides which pages are focused. The front and back of the current
        // paper are flagged as current. At either closed end, only one page is visible.
        if (EditedBook.CurrentPaper < 0)
            return;
        if (EditedBook.CurrentPaper == 0)
        {
            // due pagine intere a destra

            //   X\\X\\
            //   X\\X\\
            //   X\\X\\
            //   X\\X\\
            int p1 = 1;
            Pages.Add(new IVE_Page(EditedBook.papers[0].Front, PageType.Front, PagePosition.Right, p1, true));
            Pages.Add(new IVE_Page(EditedBook.papers[0].Back, PageType.Back, PagePosition.None, p1 + 1, true));

            return;
        }
        else if (EditedBook.CurrentPaper == EditedBook.papers.Count)
        {
            // due pagine intere a sinistra

            //   \\X\\X
            //   \\X\\X
            //   \\X\\X
            //   \\X\\X
            int p5 = EditedBook.CurrentPaper * 2 - 1;
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Front, PageType.Front, PagePosition.None, p5, true));
            Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Back, PageType.Back, PagePosition.Left, p5 + 1, true));

            return;
        }

        // Caso generale:
        // Focalizzo le pagine di una carta alla volta

        //   \\X\|X\\  .2 \\|X\\  .8
        //   \\X\|X\\  .4 \\|X\\  .6
        //   \\X\|X\\  .6 \\|X\\  .4
        //   \\X\|X\\  .8 \\|X\\  .2

        int p2 = (EditedBook.CurrentPaper - 1) * 2 + 1;
        Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Front, PageType.Front, PagePosition.None, p2, false));
        Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper - 1].Back, PageType.Back, PagePosition.Left, p2 + 1, false));
        Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper].Front, PageType.Front, PagePosition.Right, p2 + 2, true));
        Pages.Add(new IVE_Page(EditedBook.papers[EditedBook.CurrentPaper].Back, PageType.Back, PagePosition.None, p2 + 3, true));
    }

    /// <summary>
    /// Copies identity, path, description, ratio and placement from one item to another. Callers
    /// pass existing items.
    /// </summary>
    private void Copy(GaldaNex.Item from, GaldaNex.Item to)
    {
        if (to == null)
            to = new GaldaNex.Item();

        if (from == null)
            from = new GaldaNex.Item();

        to.id = from.id;
        to.path = from.path;
        to.description = from.description;
        to.Ratio = from.Ratio;
        to.place.CopyFrom(from.place);
    }

    protected override bool Changes()
    {
        // With no book loaded, there is never anything to save.
        if (EditedItem == null || OriginalItem == null || EditedBook == null) { return false; }
        // Only the scale's x and y are compared, within a tolerance.
        if (!EditedItem.id.Equals(OriginalItem.id) || !EditedItem.path.Equals(OriginalItem.path) || !EditedItem.description.Equals(OriginalItem.description) ||
            !BelneTec.Utils.FloatEquals(EditedItem.place.scale.x, OriginalItem.place.scale.x) || (!BelneTec.Utils.FloatEquals(EditedItem.place.scale.y, OriginalItem.place.scale.y))
            ) { return true; }

        // Adding or removing papers changes the count. Otherwise each entry is compared with its
        // snapshot using Content's own Equals.
        if (EditedBook.content.Count != originalContents.Count) { return true; }

        for (int i = 0; i < EditedBook.content.Count; i++)
        {
            if (!EditedBook.content[i].Equals(originalContents[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Runs only while CanUpdate allows it, and rebuilds the focus pages, the labels and the title
    /// on every fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!CanUpdate)
            return;

        GetFocusPage();
        UpdateLabels();
        SetTitle();
    }
}

[System.Serializable]
public class IVE_Page
{
    public GameObject Object { get; protected set; }
    public int PageNumber { get; protected set; }
    public PageType Type { get; protected set; }
    public PagePosition Position { get; protected set; }
    public bool CurrentPaper { get; protected set; }

    public IVE_Page(GameObject @object, PageType type, PagePosition position, int number, bool currentPaper)
    {
        Object = @object;
        Type = type;
        Position = position;
        PageNumber = number;
        CurrentPaper = currentPaper;
    }
}
