using System.IO;
using TMPro;
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// One stand of an InfoStand chart (the "InfoStand" prefab): a bar whose height shows the
    /// score between StandFormat.MinValue and the maximum, the score text above it, the title
    /// below it and an optional image. Its children are "Barra", "Punteggio", "Titolo" and
    /// "Immagine".
    /// </summary>
    public class InfoStand : MonoBehaviour
    {
        public StandFormat StandFormat = new StandFormat();
        public Font Font = new Font();
        public SubType SubType = new SubType();
        public Vector3 Offset = Vector3.zero;
        public bool LookAtCamera;
        public bool AutoUpdate;

        /// <summary>
        /// The text the score is read from by SetValue.
        /// </summary>
        public string ScoreText = "0";

        public TextMeshPro TitoloText { get; protected set; }
        public TextMeshPro PunteggioText { get; protected set; }
        public float Value { get; protected set; }

        private Transform bar;
        private Renderer barRenderer;
        private Renderer image;
        private float score;
        private string title = "";
        private float height;

        /// <summary>
        /// Kept by the stand itself, so a stand whose game object is gone still answers to its
        /// title.
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                title = value;
                if (TitoloText)
                    TitoloText.text = value;
            }
        }

        /// <summary>
        /// Setting the score sets the value shown; the bar follows at the next SetHeight.
        /// </summary>
        public float Score
        {
            get => score;
            set
            {
                score = value;
                Value = value;
            }
        }

        public Color Color
        {
            get => barRenderer ? barRenderer.material.color : Color.white;
            set
            {
                if (barRenderer)
                    barRenderer.material.color = value;
            }
        }

        /// <summary>
        /// Finds the parts of the prefab; the stand starts empty.
        /// </summary>
        public void Init()
        {
            bar = transform.Find("Barra");
            barRenderer = bar ? bar.GetComponent<Renderer>() : null;
            TitoloText = transform.Find("Titolo")?.GetComponent<TextMeshPro>();
            PunteggioText = transform.Find("Punteggio")?.GetComponent<TextMeshPro>();
            image = transform.Find("Immagine")?.GetComponent<Renderer>();
            SetImage("");
        }

        /// <summary>
        /// Reads the score from ScoreText; text that is not a number keeps the current score.
        /// </summary>
        public void SetValue()
        {
            if (float.TryParse(ScoreText, out float value))
                Score = value;
            UpdateText(Value);
        }

        /// <summary>
        /// Back to the start of the animation: the bar at the minimum value.
        /// </summary>
        public void Reset()
        {
            SetHeight(StandFormat.MinValue, StandFormat.MaxValue);
        }

        /// <summary>
        /// The bar grows from the minimum (no height) to maxValue (full height); the score text
        /// shows value and stands on top of the bar.
        /// </summary>
        public void SetHeight(float value, float maxValue)
        {
            float range = maxValue - StandFormat.MinValue;
            height = range > 0 ? Mathf.Clamp01((value - StandFormat.MinValue) / range) : 0;
            if (bar)
            {
                bar.localScale = new Vector3(bar.localScale.x, height, bar.localScale.z);
                bar.localPosition = new Vector3(bar.localPosition.x, height / 2, bar.localPosition.z);
            }
            if (PunteggioText)
                PunteggioText.transform.localPosition = new Vector3(0, height + .2f, 0);
            UpdateText(value);
        }

        /// <summary>
        /// Eccentricity flattens the bar's section: 0 keeps it round, 1 makes it almost flat.
        /// </summary>
        public void SetEccentricity()
        {
            if (!bar) return;
            float depth = Mathf.Max(.05f, Mathf.Sqrt(1 - StandFormat.Eccentricity * StandFormat.Eccentricity));
            bar.localScale = new Vector3(bar.localScale.x, bar.localScale.y, depth);
        }

        /// <summary>
        /// The image of the stand from a file; an empty or missing link hides it.
        /// </summary>
        public void SetImage(string link)
        {
            if (!image) return;
            if (string.IsNullOrEmpty(link) || !File.Exists(link))
            {
                image.gameObject.SetActive(false);
                return;
            }
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(link));
            image.material.mainTexture = texture;
            image.gameObject.SetActive(true);
        }

        public void UpdateFont()
        {
            Utils.TMPstyle(TitoloText, Font);
            Utils.TMPstyle(PunteggioText, Font);
        }

        private void UpdateText(float value)
        {
            if (!PunteggioText) return;
            PunteggioText.text = value.ToString("F" + StandFormat.Accuracy) + (StandFormat.Percentage ? "%" : "");
        }

        private void Update()
        {
            if (AutoUpdate)
                SetHeight(Value, StandFormat.MaxValue);
            if (LookAtCamera && Camera.main)
            {
                Vector3 direction = transform.position - Camera.main.transform.position;
                direction.y = 0;
                if (direction.sqrMagnitude > 0)
                    transform.rotation = Quaternion.LookRotation(direction);
            }
        }
    }
}
