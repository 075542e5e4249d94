/*
 * Describes one performer's source and placement (an image index, a movie file with playback
 * values, or a live camera) and turns it into XML in two shapes. GetElement builds a nested
 * performer element with a child chosen by type, plus the chroma key id and the place data.
 * GetAttributes returns a flat attribute list for the same type and may fill in a missing live
 * camera name from the device manager along the way. CopyFrom keeps the nested place, camera and
 * chroma key objects as owned instances, and Equals rounds movie time and levels to three
 * decimals, as the writers do. The utility methods move placement between place and the performer
 * GameObject's transform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using RenderHeads.Media.AVProLiveCamera;

namespace GaldaNex
{
	[Serializable]
	public class PerformerSettings
	{
		public int index = -1;
		public string name = "";
		public PerformerPlay.PerformerType type;
		public bool flip = false;
		public Place place = new Place();
		public int imageIndex;
		public string moviePath = "";
		public double movieStartTime = 0;
		public float movieVolume = 1;
		public float movieGain = 1;
		public bool moviePrepared = false;
		public double movieLenght = 0;
		public bool hideOnEnd = true;
		/// <summary>
		/// Both movie types, including the DCK variant, take the movie branch in GetAttributes;
		/// GetElement lists the same two cases explicitly, and likewise for the two live camera
		/// types.
		/// </summary>
		public bool TypeIsMovie => type == PerformerPlay.PerformerType.MOVIE || 
		                           type == PerformerPlay.PerformerType.DCK_MOVIE;
		public bool TypeIsLiveCamera => type == PerformerPlay.PerformerType.LIVECAMERA ||
		                                type == PerformerPlay.PerformerType.DCK_LIVECAMERA;


		public VirtualCamera camera = new VirtualCamera();
		public ChromaKeyId chromaKeyId = new ChromaKeyId();
		public PerformerSettings()
		{
		}
		
		/// <summary>
		/// An imageIndex of -1 and a null path or camera mean the field keeps its default, so
		/// imageIndex stays 0 unless a non-negative value is given. A supplied camera is copied
		/// into this instance's own VirtualCamera, so the field never refers to the caller's
		/// object.
		/// </summary>
		public PerformerSettings(PerformerPlay.PerformerType type, 
			int imageIndex = -1, 
			string moviePath = null, 
			VirtualCamera camera = null)
		{
			this.type = type;
			if (imageIndex >= 0) this.imageIndex = imageIndex;
			if (moviePath != null) this.moviePath = moviePath;
			if (camera != null) this.camera.CopyFrom(camera);
		}
		
		/// <summary>
		/// Always writes index, name, type and flip, then adds a child that depends on type. Only
		/// the movie and live camera types also get the chroma key id element. The movie path is
		/// written as stored, unlike GetAttributes, which passes it through IVE_Main.RelativePath.
		/// Place then adds its own data to performerElement.
		/// </summary>
		public XElement GetElement()
		{
			XElement performerElement = new XElement("performer");
			performerElement.Add(new XAttribute("index", index));
			performerElement.Add(new XAttribute("name", name));
			performerElement.Add(new XAttribute("type", type.ToString()));
			performerElement.Add(new XAttribute("flip", flip));

			switch (type)
			{
				case PerformerPlay.PerformerType.IMAGE:
					XElement imageElement = new XElement("image");
					imageElement.Add(new XAttribute("index", imageIndex));
					performerElement.Add(imageElement);
					break;
				case PerformerPlay.PerformerType.MOVIE:
				case PerformerPlay.PerformerType.DCK_MOVIE:
					XElement videoElement = new XElement("movie");
					videoElement.Add(new XAttribute("path", moviePath));
					// Time, volume and gain are rounded to three decimals, the same precision
					// Equals compares at. For example, 12.34567 is written as 12.346.
					videoElement.Add(new XAttribute("startTime", Math.Round(movieStartTime, 3)));
					videoElement.Add(new XAttribute("volume", Math.Round(movieVolume, 3))); 
					videoElement.Add(new XAttribute("gain", Math.Round(movieGain, 3))); 
					videoElement.Add(new XAttribute("hideOnEnd", hideOnEnd)); 
					performerElement.Add(videoElement);
					performerElement.Add(chromaKeyId.GetElement());
					break;
				case PerformerPlay.PerformerType.LIVECAMERA:
				case PerformerPlay.PerformerType.DCK_LIVECAMERA:
					XElement liveCameraElement = new XElement("livecamera");
					liveCameraElement.Add(new XAttribute("name", camera.LiveCameraName));
					liveCameraElement.Add(new XAttribute("index", camera.LiveCameraIndex));
					liveCameraElement.Add(new XAttribute("mode", camera.LiveCameraMode));
					liveCameraElement.Add(new XAttribute("deinterlace", camera.Deinterlace)); 
					liveCameraElement.Add(new XAttribute("description", camera.GetDescriptionFromParameter())); 
					performerElement.Add(liveCameraElement);
					performerElement.Add(chromaKeyId.GetElement());
					break;
			}
			place.GetElement(performerElement, true, true);

			return performerElement;
		}

		public List<XAttribute> GetAttributes()
		{
			List<XAttribute> l = new List<XAttribute>
			{
				new XAttribute("performerType", type.ToString()),
				new XAttribute("flip", flip),
			};
			// Mutates camera: an empty LiveCameraName is replaced by the name of the device at
			// LiveCameraIndex when the manager has one, and stays empty otherwise before it is
			// written.
			if (TypeIsLiveCamera)
			{
				if (string.IsNullOrEmpty(camera.LiveCameraName))
				{
					// Get default value
					AVProLiveCameraDevice avProLiveCameraDevice = Performer.Play.LiveCameraManager.GetDevice(camera.LiveCameraIndex);
					if (avProLiveCameraDevice != null)
						camera.LiveCameraName = avProLiveCameraDevice.Name;
				}
				l.Add(new XAttribute("liveCameraName", camera.LiveCameraName));
				l.Add(new XAttribute("liveCameraIndex", camera.LiveCameraIndex));
				l.Add(new XAttribute("liveCameraMode", camera.LiveCameraMode));
				l.Add(new XAttribute("liveCameraDeinterlace", camera.Deinterlace));
				l.Add(new XAttribute("liveCameraDescription", camera.GetDescriptionFromParameter()));
			}
			else if (TypeIsMovie)
			{
				l.Add(new XAttribute("moviePath", IVE_Main.RelativePath(moviePath)));
				l.Add(new XAttribute("movieStartTime", Math.Round(movieStartTime, 3)));  // round to 3 -> !!!!
				l.Add(new XAttribute("movieVolume", Math.Round(movieVolume, 3)));  // round to 3 -> !!!!
				l.Add(new XAttribute("movieGain", Math.Round(movieGain, 3)));       // round to 3 -> !!!!
				l.Add(new XAttribute("hideOnEnd", hideOnEnd));
			}
			else
				if (type == PerformerPlay.PerformerType.IMAGE)
					l.Add(new XAttribute("imageIndex", imageIndex));
			return l;
		}
		
		/// <summary>
		/// Copies the scalar fields, then pulls the nested chroma key, place and camera values into
		/// this instance's own objects via their CopyFrom, so existing references to those objects
		/// stay valid. A null source is a no-op.
		/// </summary>
		public void CopyFrom(PerformerSettings other)
		{
			if (other == null) return;
			
			index = other.index;
			name = other.name;
			type = other.type;
			flip = other.flip;
			imageIndex = other.imageIndex;
			moviePath = other.moviePath;
			movieStartTime = other.movieStartTime;
			movieVolume = other.movieVolume;
			movieGain = other.movieGain;
			moviePrepared = other.moviePrepared;
			movieLenght = other.movieLenght;
			hideOnEnd = other.hideOnEnd;
			chromaKeyId.CopyFrom(other.chromaKeyId);
			place.CopyFrom(other.place);
			camera.CopyFrom(other.camera);
		}
		
        /// <summary>
        /// Converts the platform separator to the alternate one in both paths before an ordinal,
        /// case-sensitive compare, so on Windows "a\b.mp4" equals "a/b.mp4". Both strings must be
        /// non-null.
        /// </summary>
        public bool MoviePathEquals(string other)
        {
        	string path1 = moviePath.Replace( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string path2 = other.Replace( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return path1.Equals(path2);
        }
        
        /// <summary>
        /// Place is compared only by pos and scale, and moviePrepared and movieLenght are not
        /// compared at all. Movie values are rounded to three decimals first, so 1.2344 and 1.2341
        /// both become 1.234 and match.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (!(obj is PerformerSettings other)) return false;
            // Comparing place and chromaKeyId
            if (!place.pos.Equals(other.place.pos) ||
                !place.scale.Equals(other.place.scale) ||
                !chromaKeyId.Equals(other.chromaKeyId) ||
                !name.Equals(other.name) ||
                index != other.index ||
                type != other.type ||
                flip != other.flip ||
                hideOnEnd != other.hideOnEnd ||
				imageIndex != other.imageIndex ||
				!MoviePathEquals(other.moviePath) ||
				!camera.Equals(other.camera) ||
                Math.Round(movieStartTime, 3) != Math.Round(other.movieStartTime, 3) || 
                Math.Round(movieVolume, 3) != Math.Round(other.movieVolume, 3) || 
                Math.Round(movieGain, 3) != Math.Round( other.movieGain, 3)
            ) return false;

            return true;
        }

        public override int GetHashCode()
        {
	        return base.GetHashCode();
        }

		#region UTILITIES

		/// <summary>
		/// Copies the performer GameObject's transform into place; PerformerFromPlace does the
		/// reverse and writes place back onto that transform.
		/// </summary>
		public void PlaceFromPerformer()
		{
			place.SetFrom(Performer.Go.transform, false);
		}

		public void PerformerFromPlace()
		{
			place.SetTransform(Performer.Go.transform);
		}
		#endregion

	}
}
