/*
 * Builds and drives a window for adding charts. It fills the chart-type dropdown with the
 * DataSetType names plus "Carousel", and fills the carousel dropdown with the current scene's
 * carousel ids, refreshing that list on each scene change. The add button either creates a new
 * named cluster in front of the camera and writes it to the data table, or puts the selected
 * carousel id in the chart options; the remove button takes that id out. Carousel changes rewrite
 * the scene's chart XML element, save the scene and rerun chart initialization.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using GaldaNex;
using BelneTec;   // vecchio chart
using static IVE_MainChart;   // nuovo chart
using Environment = System.Environment;

public class ChartAddAction : BaseAction
{
	private ChartAddController controller = null;

	/// <summary>
	/// Handlers are registered once here, and the scene-change subscription keeps the carousel
	/// dropdown in step with whichever scene is loaded.
	/// </summary>
	private void Start()
	{
		base.Start();
		controller = UIManager.GetWindowController<ChartAddController>() as ChartAddController;
		InitWindowController(controller);

		// The chart type is read at click time, so "Carousel" is routed away before AddDataTable
		// would pass it to Enum.Parse, which would fail since it is not a DataSetType name.
		controller.OnAddChartBtn += new Action(() => {
			if ((string)controller.ChartTypeDrop.value == "Carousel")
				StartCoroutine(AddCarousel());
			else
				StartCoroutine(AddDataTable());
		});
		// RemoveCarousel ignores the click unless the type dropdown is set to "Carousel".
		controller.OnRemoveChartBtn += new Action(RemoveCarousel);

		ManagerBase.OnSceneChanged += new Action<Scene>(OnChangeScene);
	}

	public override void Open()
	{
		this.enabled = true;
		InitList();
		UIManager.ShowAndInitializeWindow<ChartAddController, bool>(false, false);
	}

	private void InitList()
	{
		// riempio il dropdown dei chart
		var List = Enum.GetNames(typeof(BelneTec.DataSetType)).ToList();
		List.Add("Carousel");    // aggiungo il carousel
		controller.ChartTypeDrop.choices.Clear();
		foreach (string s in List)
			controller.ChartTypeDrop.choices.Add(s);
		// The InfoStand default is set without notifying, so no change handlers run while the list
		// is rebuilt.
		controller.ChartTypeDrop.SetValueWithoutNotify(BelneTec.DataSetType.InfoStand.ToString());

		// riempio il dropdown dei carousel
		OnChangeScene(IVE_Main.manager.GetCurrentScene());
	}

	private void OnChangeScene(Scene s)
	{
		controller.SelectCarouselDrop.choices.Clear();
		foreach (Carousel c in s.carouselList)
			controller.SelectCarouselDrop.choices.Add(c.id);

		// seleziono il primo elemento
		if (controller.SelectCarouselDrop.choices.Count > 0)
			controller.SelectCarouselDrop.index = 0;

	}

	private IEnumerator AddDataTable()
	{
		Engine.canvas.text = "Operazione in corso ..." + Environment.NewLine + "... Attendere prego.";
		// Yielding one frame lets the wait text render before the work starts.
		yield return null;

		BelneTec.Cluster Item = new BelneTec.Cluster();
		// The name is trimmed and uppercased, for example " sales " becomes "SALES"; the check
		// below uppercases existing names too, so "Sales" and "SALES" count as duplicates.
		Item.Name = ((string)controller.ChartNameField.value).Trim().ToUpper();

		// controlli
		if (Item.Name.Length == 0)
		{
			Engine.canvas.text = "";
			Engine.Message("Specificare il nome del grafico");
			yield break;
		}

		BelneTec.ChartData _ChartData = IVE_MainChart.ChartDataManager.GetChartData();

		if (_ChartData != null && _ChartData.Cluster.Find(x => x.Name.ToUpper() == Item.Name) != null)
		{
			Engine.canvas.text = "";
			Engine.Message("Esiste gia' un grafico di nome " + Item.Name);
			yield break;
		}

		Item.Title = Item.Name;
		Item.Type = (BelneTec.DataSetType)Enum.Parse(typeof(BelneTec.DataSetType), (string)controller.ChartTypeDrop.value);
		// The cluster is placed 6 units ahead of the camera and turned to the camera's yaw.
		Item.Position = Camera.main.transform.position + Camera.main.transform.forward * 6f;
		// mi giro verso la videocamera
		Item.Rotation.y = Camera.main.transform.rotation.eulerAngles.y;

		// metto almeno un punto altrimenti nella nuova versione da errore
		if (Item.Type == BelneTec.DataSetType.InfoStand)
		{
			BelneTec.StandPoint _StandPoint = new BelneTec.StandPoint();
			_StandPoint.Title = Item.Type.ToString();
			Item.Point.Add(_StandPoint);
		}

		// creo la tabella excel
		if (_ChartData == null || _ChartData.Cluster.Count == 0)
			BelneTec.Utils.CreateDataTable(Item);
		else
			BelneTec.Utils.SaveCluster(_ChartData.Option.DataTable, -1, Item, true);

		// controllo errori
		if (BelneTec.Utils.Error.Length > 0)
		{
			Item.Point.Clear();
			Engine.canvas.text = "";
			Engine.Message(BelneTec.Utils.Error);
			yield break;
		}

		// inizializzo il chart
		yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

		// attivo il cluster
		ActionManager.Instance.MenuBarAction.ShowCluster(Item.Name);

		Engine.canvas.text = "";
		Engine.Message("Creato il nuovo grafico " + Item.Name);
	}


	private IEnumerator AddCarousel()
	{
		// No wait text is shown here; SaveCarousel sets it only after its checks pass.
		if (IVE_MainChart.ChartDataManager.GetChartData() == null)
		{
			Engine.Message("Non e' possibile aggiungere un Carousel quando non vi e' alcun grafico nella scena.");
			yield break;
		}
		StartCoroutine(SaveCarousel(true));
	}


	private void RemoveCarousel()
	{
		if ((string)controller.ChartTypeDrop.value != "Carousel")
			return;
		StartCoroutine(SaveCarousel(false));
	}

	private IEnumerator SaveCarousel(bool adding)
	{
		BelneTec.ChartData ChartData = IVE_MainChart.ChartDataManager.GetChartData();
		if (ChartData == null)
			yield break;

		if ((string)controller.SelectCarouselDrop.value == null)
		{
			Engine.Message("Bisogna selezionare o creare un Carousel per poterlo aggiungere o rimuovere nell'elenco dei Chart.");
			yield break;
		}

		// Adding rejects an id that is already listed and removing rejects one that is missing, so
		// Carousels never gets a duplicate through this code.
		if (adding)
		{
			// aggiungo il carousel all'elenco dei Chart
			if (ChartData.Option.Carousels.Contains((string)controller.SelectCarouselDrop.value))
			{
				Engine.Message("Esiste gia' un Carousel di nome " + (string)controller.SelectCarouselDrop.value + " nell'elenco dei Chart.");
				yield break;
			}
			ChartData.Option.Carousels.Add((string)controller.SelectCarouselDrop.value);
		}
		else

		{
			// rimuovo il carousel dall'elenco dei Chart
			if (!ChartData.Option.Carousels.Contains((string)controller.SelectCarouselDrop.value))
			{
				Engine.Message("Non esiste un Carousel di nome " + (string)controller.SelectCarouselDrop.value + " nell'elenco dei Chart.");
				yield break;
			}
			ChartData.Option.Carousels.Remove((string)controller.SelectCarouselDrop.value);
		}

		// salvo la configurazione della scena
		Engine.canvas.text = "Operazione in corso ..." + Environment.NewLine + "... Attendere prego.";
		yield return null;
		XElement chartSceneElement = IVE_Main.manager.GetCurrentSceneElement();

		// metto il chart dopo l'<environment> (sia dove gia' esiste il chart sia se bisogna crearlo)
		if (chartSceneElement.Element("chart") != null)
			chartSceneElement.Element("chart").Remove();
		XElement environment = chartSceneElement.Element("environment");
		if (environment != null)
			environment.AddAfterSelf(ChartData.Option.GetElement());
		else
			chartSceneElement.AddFirst(ChartData.Option.GetElement());
		
		// salvo la scena
		IVE_Main.manager.Save();
		yield return null;

		// re-inizializzo il chart
		yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

		// visualizzo il carousel se viene appena aggiunto a questa scena		
		if (adding)
			IVE_MainChart.ChartDataManager.FadeObjectsImmediate((string)controller.SelectCarouselDrop.value);

		Engine.canvas.text = "";
		if (adding)
			Engine.Message("Aggiunto il Carousel " + (string)controller.SelectCarouselDrop.value + " all'elenco dei Chart");
		else
			Engine.Message("Rimosso il Carousel " + (string)controller.SelectCarouselDrop.value + " dall'elenco dei Chart");
	}
}
