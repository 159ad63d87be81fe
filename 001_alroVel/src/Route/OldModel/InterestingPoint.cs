/*
 * Describes a named point of interest on an old-model track at a distance along it, with a
 * description, media file names and an image loaded in memory. The setters of the visible and
 * media properties raise the base change notification. EditPath and EditSoundPath are stored
 * without one. The constructors chain from (distance, name, isMeantime) down to the base distance
 * constructor, and Clone copies fields directly, so it raises nothing.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace alroVel.Route.OldModel
{
    public sealed class InterestingPoint : TrackPoint, ICloneable
    {
        public const int MAX_IMAGES_SIZE = 1024*1024*10; // 10MB
        string name;
        string description;
        bool isMeantime;
        string image, sound, video;
        Image imageLoaded;
        string editPath;
        string editSoundPath;

        public string Name
        {
            get { return name; }
            set { name = value; CallChange(); }
        }

        /// <summary>
        /// Unlike the other setters, EditPath and EditSoundPath raise no change notification.
        /// </summary>
        [XmlElement]
        public string EditPath
        {
            get { return editPath; }
            set { editPath = value; }
        }
        [XmlElement]
        public string EditSoundPath
        {
            get { return editSoundPath; }
            set { editSoundPath = value; }
        }

        /// <summary>
        /// The in-memory image is not serialized. Only the Image file name is written.
        /// </summary>
        [XmlIgnore]
        public Image LoadedImage
        {
            get { return imageLoaded; }
            set { imageLoaded = value; CallChange(); }
        }

        public string Description
        {
            get { return description; }
            set { description = value; CallChange(); }
        }

        [XmlAttribute]
        public bool IsMeantime
        {
            get { return isMeantime; }
            set { isMeantime = value; CallChange(); }
        }

        public string Image
        {
            get { return image; }
            set { image = value; CallChange(); }
        }
        public string Sound
        {
            get { return sound; }
            set { sound = value; CallChange(); }
        }
        public string Video
        {
            get { return video; }
            set { video = value; CallChange(); }
        }

        public InterestingPoint()
        { }

        /// <summary>
        /// Chains through the (distance, name) and (distance) constructors, so isMeantime is set
        /// last.
        /// </summary>
        public InterestingPoint(double distance, string name, bool isMeantime) : this(distance, name)
        {
            this.isMeantime = isMeantime;
        }

        public InterestingPoint(double distance, string name) : this(distance)
        {
            this.name = name;
        }

        public InterestingPoint(double distance) : base(distance)
        {
        }
        
        /// <summary>
        /// LoadedImage, EditPath and EditSoundPath are not copied and stay null on the clone.
        /// </summary>
        public override object Clone()
        {
            return new InterestingPoint(this.distance)
            {
                latitude = latitude,
                longitude = longitude,
                name = name,
                description = description,
                isMeantime = isMeantime,
                image = image,
                sound = sound,
                video = video,
            };
        }
    }
}
