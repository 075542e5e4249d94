using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// Play settings of a movie item or of a MoviePlay event: start time, play on awake, loop,
    /// gain and volume, and the object the movie can be shown on instead of its own quad.
    /// </summary>
    [Serializable]
    public class Movie : ApplyOn
    {
        public double movieStartTime;
        public bool playOnAwake = true;
        public bool loop = true;
        public float gain;
        public float volume = 1f;
        /// <summary>
        /// Set for the movies of timeline events, which have no play on awake and loop but may
        /// remove the movie from the object when the event ends.
        /// </summary>
        public bool IsEvent;
        public bool RemoveApplyOnEventEnd;
        public IVE_Movie Ive_Movie;

        /// <summary>
        /// While the movie is to be shown on another object, its own quad stays hidden.
        /// </summary>
        public bool ToBeApplied => applyOnObject && !string.IsNullOrEmpty(objectToApplyPath);

        protected override Texture ApplyTexture => Ive_Movie && Ive_Movie.MoviePlayer ? Ive_Movie.MoviePlayer.texture : null;

        /// <summary>
        /// Binds the movie player and finds the object to play on.
        /// </summary>
        /// <returns>True when the movie is to be shown on an object that was found</returns>
        public bool CreateMovieOnObject(Scene scene, IVE_Movie iveMovie)
        {
            Ive_Movie = iveMovie;
            if (!applyOnObject)
            {
                return false;
            }
            return FindObject(scene, iveMovie && iveMovie.Item != null ? iveMovie.Item.id : null);
        }

        public bool CreateMovieOnObject(Scene scene, GameObject movieObject)
        {
            return CreateMovieOnObject(scene, movieObject ? movieObject.GetComponent<IVE_Movie>() : null);
        }

        /// <summary>
        /// Shows the movie on the object when it is to be applied, otherwise gives the object its
        /// own material back.
        /// </summary>
        public void Reset()
        {
            if (applyOnObject && ObjectRenderer)
            {
                ApplyOnObject();
            }
            else
            {
                RemoveFromObject();
            }
        }

        /// <summary>
        /// Moves the movie onto another object.
        /// </summary>
        /// <returns>True when the object changed</returns>
        public bool ChangeObjectToApply(GameObject obj, string path)
        {
            if (obj == null || (objectToApply == obj && objectToApplyPath == path))
            {
                return false;
            }
            var renderer = obj.GetComponent<Renderer>();
            if (!renderer)
            {
                return false;
            }
            RemoveFromObject();
            objectToApplyPath = path;
            applyOnObject = true;
            materialIndex = 0;
            Initialize(obj, renderer);
            ApplyOnObject();
            return true;
        }

        public void UnSetObjectToPlayOn()
        {
            RemoveFromObject();
            applyOnObject = false;
            objectToApplyPath = "";
            objectToApply = objectToApplyRoot = null;
            ObjectRenderer = null;
        }

        public void Volume(float value)
        {
            volume = value;
            if (Ive_Movie)
            {
                Ive_Movie.SetVolume(value);
            }
        }

        public void Loop(bool value)
        {
            loop = value;
            if (Ive_Movie && Ive_Movie.MoviePlayer)
            {
                Ive_Movie.MoviePlayer.isLooping = value;
            }
        }

        public List<XAttribute> GetAttributes()
        {
            var attributes = new List<XAttribute>
            {
                new XAttribute("movieStartTime", Math.Round(movieStartTime, 3).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("gain", Math.Round(gain, 3).ToString(CultureInfo.InvariantCulture)),
                new XAttribute("volume", Math.Round(volume, 3).ToString(CultureInfo.InvariantCulture)),
            };
            if (IsEvent)
            {
                attributes.Add(new XAttribute("removeApplyOnEventEnd", RemoveApplyOnEventEnd));
            }
            else
            {
                attributes.Add(new XAttribute("playOnAwake", playOnAwake));
                attributes.Add(new XAttribute("loop", loop));
            }
            attributes.AddRange(GetApplyOnAttributes());
            return attributes;
        }

        public override void SetFromElement(XElement element)
        {
            base.SetFromElement(element);
            var a = element.Attribute("movieStartTime");
            if (a != null) movieStartTime = SettingManager.ConvertToFloat(a.Value);
            a = element.Attribute("gain");
            if (a != null) gain = SettingManager.ConvertToFloat(a.Value);
            a = element.Attribute("volume");
            if (a != null) volume = SettingManager.ConvertToFloat(a.Value);
            a = element.Attribute("playOnAwake");
            if (a != null) playOnAwake = SettingManager.ConvertToBool(a.Value);
            a = element.Attribute("loop");
            if (a != null) loop = SettingManager.ConvertToBool(a.Value);
            a = element.Attribute("removeApplyOnEventEnd");
            if (a != null) RemoveApplyOnEventEnd = SettingManager.ConvertToBool(a.Value);
        }

        public void CopyFrom(Movie other)
        {
            if (other == null)
            {
                return;
            }
            CopyApplyOnFrom(other);
            movieStartTime = other.movieStartTime;
            playOnAwake = other.playOnAwake;
            loop = other.loop;
            gain = other.gain;
            volume = other.volume;
            IsEvent = other.IsEvent;
            RemoveApplyOnEventEnd = other.RemoveApplyOnEventEnd;
            Ive_Movie = other.Ive_Movie;
        }

        public override bool Equals(object obj)
        {
            Movie other = obj as Movie;
            if (other == null)
            {
                return false;
            }
            return ApplyOnEquals(other) && Math.Round(movieStartTime, 3) == Math.Round(other.movieStartTime, 3) &&
                playOnAwake == other.playOnAwake && loop == other.loop && gain == other.gain && volume == other.volume &&
                RemoveApplyOnEventEnd == other.RemoveApplyOnEventEnd;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
