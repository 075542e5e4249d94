using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// A viewpoint of a scene: the pose and field of view of the camera, and the carousels shown
    /// from it (the first one becomes the current carousel). Saved as a view element of the scene's
    /// Views element.
    /// </summary>
    [Serializable]
    public class ViewBase
    {
        [Serializable]
        public class ViewCamera
        {
            public Vector3 pos = Vector3.zero;
            public Vector3 rot = Vector3.zero;
            public float fov = 60f;

            public void SetFrom(Camera camera)
            {
                pos = camera.transform.position;
                rot = camera.transform.eulerAngles;
                fov = camera.fieldOfView;
            }

            public void ApplyTo(Camera camera)
            {
                if (camera == null)
                {
                    return;
                }
                camera.transform.position = pos;
                camera.transform.eulerAngles = rot;
                camera.fieldOfView = fov;
            }
        }

        public string id = "";
        public ViewCamera camera = new ViewCamera();
        public List<string> carousels = new List<string>();
        /// <summary>
        /// Point of view object under the scene's View group; it follows the camera pose.
        /// </summary>
        public GameObject Go;

        public Scene CurrentScene => IVE_Main.manager.GetCurrentScene();

        public ViewBase()
        {
        }

        public ViewBase(string name, Transform parent)
        {
            id = name;
            Go = new GameObject(name);
            if (parent != null)
            {
                Go.transform.SetParent(parent);
            }
        }

        /// <summary>
        /// Reads the camera and carousels of a view element.
        /// </summary>
        public void SetFromElement(XElement element)
        {
            id = (string)element.Attribute("id") ?? id;
            var e = element.Element("camera");
            if (e != null)
            {
                var place = new Place();
                place.SetFromElement(e);
                camera.pos = place.pos;
                camera.rot = place.rot;
                var a = e.Attribute("fov");
                if (a != null) camera.fov = SettingManager.ConvertToFloat(a.Value);
            }
            carousels.Clear();
            foreach (var c in element.Elements("carousel"))
            {
                var a = c.Attribute("id");
                if (a != null) carousels.Add(a.Value);
            }
            UpdateGo();
        }

        private void UpdateGo()
        {
            if (Go != null)
            {
                Go.transform.position = camera.pos;
                Go.transform.eulerAngles = camera.rot;
            }
        }

        /// <summary>
        /// Moves the main camera to the view and makes the view's first carousel the current one;
        /// with carouselAttach the detached item of the current carousel is attached first.
        /// </summary>
        public void Show(bool carouselAttach)
        {
            camera.ApplyTo(Camera.main);
            UpdateGo();
            var scene = CurrentScene;
            if (scene == null)
            {
                return;
            }
            // The view's first carousel, unless the view shows the current one (Scene.ViewCarousel
            // shows the view of the carousel just chosen).
            if (carousels.Count > 0 && !carousels.Contains(scene.GetCurrentCarousel()?.id))
            {
                scene.SetCarousel(carousels[0], carouselAttach);
            }
            else if (carouselAttach)
            {
                scene.CarouselAttach();
            }
        }

        public XElement GetElement()
        {
            XElement element = new XElement("view");
            element.Add(new XAttribute("id", id));
            XElement cameraElement = new XElement("camera");
            var place = new Place { pos = camera.pos, rot = camera.rot };
            place.GetElement(cameraElement, true, false);
            cameraElement.Add(new XAttribute("fov", camera.fov.ToString("0.###", CultureInfo.InvariantCulture)));
            element.Add(cameraElement);
            foreach (var carousel in carousels)
            {
                element.Add(new XElement("carousel", new XAttribute("id", carousel)));
            }
            return element;
        }
    }
}
