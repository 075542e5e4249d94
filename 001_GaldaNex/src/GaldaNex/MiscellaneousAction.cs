/*
 * Edits, keeps and applies the installation-wide settings of the Miscellaneous window. The
 * window's pending values sit in EditedData, while vSync, the fixed time step, camera speeds and
 * the logo take effect the moment they are edited. Current merges those live values back into a
 * copy, Changes compares that copy with IVE_Main.MiscellaneousData, and Update uses the result to
 * mark the title. Open calls Reset, which copies the kept values into the window and undoes any
 * live effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// Settings/Miscellaneous: logo, mouse sensitivity, live cameras left out of the lists and other
    /// options. The window shows its edits live (logo, camera speeds, vSync, time step); Apply keeps
    /// them in IVE_Main.MiscellaneousData and writes it, Reset goes back to the kept values.
    /// </summary>
    public class MiscellaneousAction : BaseAction
    {
        /// <summary>
        /// Settings of this installation, not of an environment: they are read at start-up before
        /// and without any environment and written when the UI size changes, so they live in
        /// PlayerPrefs (as JSON under <see cref="PrefsKey"/>), beside the render rate of ForceRenderRate.
        /// </summary>
        [Serializable]
        public class Data
        {
            public const string PrefsKey = "Miscellaneous";

            // Logo
            public string LogoName = "";
            public bool ShowLogo = false;
            public float LogoTransparancy = 1f;
            public Vector2 LogoPosition = Vector2.zero;
            public int LogoSize = 200;

            // Sensibilità del mouse
            public float CameraZoomSpeed = 1f;
            public Vector2 CameraPanSpeed = new Vector2(0.5f, 0.5f);
            public Vector2 CameraRotateSpeed = new Vector2(1f, 1f);

            // Live camera escluse
            public List<string> excludedLiveCameras = new List<string>();

            // Altro
            public bool OnCloseResetTimeline = false;
            public bool VerticalSync = false;
            public float FixedTimestep = 0.02f;
            /// <summary>
            /// ApplyChanges carries this value over from the kept data, so this window never
            /// changes it.
            /// </summary>
            public int UI_Size = 3;

            public Data()
            {
            }

            /// <summary>
            /// Reads the kept values; without any (first start) the defaults stay.
            /// </summary>
            public void Read()
            {
                if (!PlayerPrefs.HasKey(PrefsKey))
                    return;
                try
                {
                    // FromJsonOverwrite only fills the fields present in the JSON, so any field
                    // missing from the saved text keeps its current value; an exception is logged
                    // and reading goes on.
                    JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PrefsKey), this);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Impostazioni Miscellaneous non leggibili: " + e.Message);
                }
                // Later code calls Remove, Contains and ToArray on the list, so it must never be
                // null whatever the JSON held.
                if (excludedLiveCameras == null)
                    excludedLiveCameras = new List<string>();
            }

            public void Write()
            {
                PlayerPrefs.SetString(PrefsKey, JsonUtility.ToJson(this));
                // Save writes the preferences to storage at once instead of waiting for the
                // application to quit.
                PlayerPrefs.Save();
            }

            public void CopyFrom(Data other)
            {
                // The JSON round trip copies every serialized field; the list is then replaced by
                // a fresh copy, so an Add or Remove on one Data leaves the other unchanged.
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(other), this);
                excludedLiveCameras = new List<string>(other.excludedLiveCameras);
            }

            public override bool Equals(object obj)
            {
                // Compares the serialized text of every field, including UI_Size and the camera
                // list in order; for example, the lists A,B and B,A make two Data unequal.
                return obj is Data other && JsonUtility.ToJson(this) == JsonUtility.ToJson(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same JSON that Equals compares, so equal Data always share a hash.
                return JsonUtility.ToJson(this).GetHashCode();
            }
        }

        MiscellaneousController controller;
        /// <summary>
        /// Holds the window's pending values; Reset replaces it with a copy of the kept data.
        /// </summary>
        Data EditedData = new Data();

        protected void Start()
        {
            base.Start();
            adc = "Vuoi salvare le modifiche delle impostazioni Miscellaneous?";

            controller = UIManager.GetWindowController<MiscellaneousController>();
            InitWindowController(controller);

            controller.OnResetButton += Reset;
            controller.OnApplyButton += ApplyChanges;
            controller.OnOriginalStateButton += () => ActionManager.Instance.ResetToOriginalState();
            controller.OnAddCameraButton += AddCamera;
            controller.OnRemoveCameraList += name =>
            {
                // Remove drops only the first matching name; the carousel is sent the whole list
                // again after every edit.
                EditedData.excludedLiveCameras.Remove(name);
                controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
            };
            controller.OnCloseResetTimeline += value => EditedData.OnCloseResetTimeline = value;
            controller.OnVerticalSync += value =>
            {
                EditedData.VerticalSync = value;
                // vSync and the fixed time step take effect at once, so Reset must restore them if
                // the edit is not applied.
                QualitySettings.vSyncCount = value ? 1 : 0;
            };
            controller.OnFixedTimestep += value =>
            {
                EditedData.FixedTimestep = value;
                Time.fixedDeltaTime = value;
            };
        }

        public override void Open()
        {
            // Enabling the component lets Update refresh the title while the window is open.
            enabled = true;
            // Reloads the kept values on every open, which drops any edits left unapplied.
            Reset();
            UIManager.ShowWindow<MiscellaneousController>();
        }

        /// <summary>
        /// Back to the kept values, on the window and on what it changes live.
        /// </summary>
        protected override void Reset()
        {
            // A separate copy keeps window edits out of IVE_Main.MiscellaneousData until Apply.
            EditedData = new Data();
            EditedData.CopyFrom(IVE_Main.MiscellaneousData);

            // Undoes the live effects of earlier edits that were never applied.
            Engine.cameraMovement.ZoomSpeed = EditedData.CameraZoomSpeed;
            Engine.cameraMovement.PanSpeed = EditedData.CameraPanSpeed;
            Engine.cameraMovement.RotateSpeed = EditedData.CameraRotateSpeed;
            QualitySettings.vSyncCount = EditedData.VerticalSync ? 1 : 0;
            Time.fixedDeltaTime = EditedData.FixedTimestep;

            controller.Initialize(EditedData);
            controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
            SetTitle();

            Resetting = false;
        }

        /// <summary>
        /// The edited values, with the ones the window sets live on the logo and the camera.
        /// </summary>
        Data Current()
        {
            Data data = new Data();
            data.CopyFrom(EditedData);
            LogoController logo = LogoController.Instance;
            if (logo != null)
            {
                data.LogoName = logo.LogoFile;
                data.ShowLogo = logo.Visible;
                data.LogoTransparancy = logo.Transparency;
                data.LogoPosition = logo.Position;
                // With no logo file, the size stays the edited one, for example the default 200.
                if (!string.IsNullOrEmpty(logo.LogoFile))
                    data.LogoSize = logo.Size;
            }
            data.CameraZoomSpeed = Engine.cameraMovement.ZoomSpeed;
            data.CameraPanSpeed = Engine.cameraMovement.PanSpeed;
            data.CameraRotateSpeed = Engine.cameraMovement.RotateSpeed;
            return data;
        }

        protected override bool Changes()
        {
            // Before initialization there is nothing to compare, so the title stays unmarked.
            if (!Initialized)
                return false;
            return !Current().Equals(IVE_Main.MiscellaneousData);
        }

        protected override void ApplyChanges()
        {
            // Current includes the live logo and camera values, so these are kept as well.
            Data data = Current();
            // La dimensione dell'interfaccia è del menu Settings/User Interface
            data.UI_Size = IVE_Main.MiscellaneousData.UI_Size;
            IVE_Main.MiscellaneousData.CopyFrom(data);
            // Persists the kept data to PlayerPrefs as JSON.
            IVE_Main.MiscellaneousData.Write();

            // Refills the existing list in place rather than replacing it, so any code holding
            // this list object sees the new exclusions.
            IVE_Main.ExcludeLiveCamera.Clear();
            IVE_Main.ExcludeLiveCamera.AddRange(data.excludedLiveCameras);

            // EditedData now matches the kept data, so Changes returns false and the title loses
            // its mark.
            EditedData.CopyFrom(data);
            SetTitle();
            Saving = false;
        }

        /// <summary>
        /// Asks which live camera to leave out, among the devices not yet left out.
        /// </summary>
        void AddCamera()
        {
            List<string> devices = new List<string>();
            // With no camera manager, the list stays empty and the user only gets a message.
            if (RenderHeads.Media.AVProLiveCamera.AVProLiveCameraManager.Instance != null)
            {
                var manager = RenderHeads.Media.AVProLiveCamera.AVProLiveCameraManager.Instance;
                for (int i = 0; i < manager.NumDevices; i++)
                {
                    string name = manager.GetDevice(i).Name;
                    if (!EditedData.excludedLiveCameras.Contains(name))
                        devices.Add(name);
                }
            }
            // The early return also keeps devices[0] below from being read on an empty list.
            if (devices.Count == 0)
            {
                Engine.Message("Non ci sono altre live camera da escludere");
                return;
            }

            UIManager.CreateDialog<DialogResponse>()
                .WithTitle("Escludi live camera")
                .WithContentComponent<UnityEngine.UIElements.DropdownField, string>("camera_drop", "dialog-dropdown",
                    (response, element) => response.TextFieldValue = (element as UnityEngine.UIElements.DropdownField).value,
                    drop =>
                    {
                        drop.choices = devices;
                        drop.value = devices[0];
                    }, null)
                .WithSuccessButton("ok_btn", "dialog-button", "OK")
                .WithFailureButton("cancel_btn", "dialog-button", "Cancel")
                .WithCloseCallback((response, ok) =>
                {
                    // Cancel or an empty choice leaves the list unchanged.
                    if (!ok || string.IsNullOrEmpty(response.TextFieldValue))
                        return;
                    EditedData.excludedLiveCameras.Add(response.TextFieldValue);
                    controller.SetCarouselListElements(EditedData.excludedLiveCameras.ToArray());
                })
                .BuildAndShow();
        }

        void SetTitle()
        {
            // Changes serializes two Data objects to JSON on each call.
            controller.WindowController.SetTitleWindow(Changes() ? "(*)Miscellaneous" : "Miscellaneous");
        }

        void Update()
        {
            // Checked every frame, so live edits to the logo or camera also mark the title.
            if (CanUpdate)
                SetTitle();
        }
    }
}
