/*
 * Holds one old-model track as read from its XML file: descriptive metadata, server ids, and lists
 * of altitude, interesting and video points. The constructor creates the lists and the getters
 * expose them with no setters. Properties that are not serialized build file paths from Dir, which
 * is normalized to end in a directory separator. VideoDir, ImagesDir, SoundsDir and TrackFilePath
 * stay null until Dir is set. The Video getter hides the video name for stream-only tracks while
 * streaming is disallowed, and VideoPath, VideoSize and the editor's video lookup all build on
 * that.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using alroVel.IO;

namespace alroVel.Route.OldModel
{
    public class Track
    {
        public const double MAXIMUM_ALLOWED_SLOPE = 25f;
        /// <summary>
        /// These folder names end in a backslash and are joined directly after Dir. For example,
        /// Dir "tracks\a\" gives VideoDir "tracks\a\Video\".
        /// </summary>
        public const string VIDEO_DIR = @"Video\";
        public const string IMAGE_DIR = @"Images\";
        public const string SOUND_DIR = @"Sounds\";
        public const string TRACK_FILE = "track.xml";
        public const int TRACK_VIDEO_SYNC_SPEED_LIMIT = 100;

       List<AltitudePoint> altitudePoints;
       string name;
       string description;
       string location;
       TrackAction action;
       TrackDifficulty difficulty;
       TrackMode mode;
       TrackNetInfo netInfo;
       List<InterestingPoint> interestingPoints;
       List<VideoPoint> videoPoints;
       string video;
       string dir;
       bool stream;
       bool eTrack;
       int countryCode;
       String kraj;
       String mesto;
       String checkHash;
       long origVideoSize;
       string editVideoPath; // not serialize member, set from track editor


       /// <summary>
       /// Not serialized. It starts true from its field initializer, so Video is hidden only after
       /// it is set false.
       /// </summary>
       [XmlIgnore]
       public bool VideoStreamAllowed
       {
           get { return videoStreamAllowed; }
           set { videoStreamAllowed = value; }
       }

       [XmlElement]
       public string CheckValue
       {
           get { return checkHash; }
           set { checkHash = value; }
       }

       public override string ToString()
       {
           return Name;
       }

       [XmlIgnore]
       public string VideoEditFile
       {
           get { return editVideoPath; }
           set { editVideoPath = value; }
       }

       [XmlElement(IsNullable=true)]
       public string Name
       {
           get
           {
               return name;
           }

           // No notifications are raised in this class, so the equality checks in these setters
           // only skip writing the same value.
           set
           {
               if (name == value)
                   return;
               name = value;
           }
       }

       [XmlElement(IsNullable = true)]
       public string Description
       {
           get
           {
               return description;
           }

           set
           {
               if (description == value)
                   return;
               description = value;
           }
       }

       /// <summary>
       /// Starts as DateTime.Now at construction and is replaced when the XML contains a Date.
       /// </summary>
       [XmlElement]
       public DateTime Date
       {
           get { return date; }
           set
           {
               if (date == value)
                   return;
               date = value;
           }
       }

       [XmlElement]
       public string Location
       {
           get
           {
               return location;
           }

           set
           {
               if (location == value)
                   return;
               location = value;
           }
       }
       [XmlElement]
       public TrackAction Action
       {
           get
           {
               return action;
           }

           set
           {
               if (action == value)
                   return;
               action = value;
           }
       }
       [XmlElement]
       public TrackDifficulty Difficulty
       {
           get
           {
               return difficulty;
           }

           set
           {
               if (difficulty == value)
                   return;
               difficulty = value;
           }
       }
       [XmlElement]
       public string Video
       {
           get
           {
               // Returns null for a stream-only track while streaming is disallowed. XmlSerializer
               // reads this getter when saving, so in that state no Video element is written.
               if (stream && !videoStreamAllowed)
                   return null;
               return video;
           }

           set
           {
               video = value;
           }
       }
       [XmlElement]
       public int CountryCode
       {
           get
           {
               return countryCode;
           }
           set
           {
               if (countryCode == value)
                   return;
               countryCode = value;
           }
       }

       [XmlElement]
       public string Kraj
       {
           get
           {
               return kraj;
           }
           set
           {
               if (kraj == value)
                   return;
               kraj = value;
           }
       }

       [XmlElement]
       public string Mesto
       {
           get
           {
               return mesto;
           }
           set
           {
               if (mesto == value)
                   return;
               mesto = value;
           }
       }
       /// <summary>
       /// Defaults to -1. A negative value means the track is new and local (IsLocalNew), and the
       /// editor manager then gives its route a negative local id.
       /// </summary>
       [XmlElement]
       public int GID
       {
           get { return gid; }
           set
           {
               if (gid == value)
                   return;
               gid = value;
           }
       }
       [XmlIgnore]
       public bool IsLocalNew { get { return gid < 0;  } }
       [XmlElement]
       public int UserOwnerGID
       {
           get { return userOwnerGID; }
           set
           {
               if (userOwnerGID == value)
                   return;
               userOwnerGID = value;
           }
       }
       [XmlElement]
       public int PhaseID
       {
           get { return phaseID; }
           set { phaseID = value; }
       }
       [XmlElement]
       public long OriginalVideoSize
       {
           get { return origVideoSize; }
           set { origVideoSize = value; }
       }
       [XmlElement]
       public bool ErgoTrack
       {
           get { return eTrack; }
           set { eTrack = value; }
       }

       /// <summary>
       /// XmlSerializer treats this as the PhaseIDSpecified flag, so PhaseID is written only when
       /// it is 0 or more. Setting it false resets the id to -1. Setting it true lifts a negative
       /// id to 0 and keeps a non-negative one.
       /// </summary>
       [XmlIgnore]
       public bool PhaseIDSpecified
       {
           get { return phaseID >= 0; }
           set
           {
               if (!value)
               {
                   phaseID = -1;
                   return;
               }
               if (phaseID < 0)
                   phaseID = 0;
           }
       }
       [XmlElement]
       public TrackMode Mode
       {
           get { return mode; }
           set { mode = value; }
       }
       [XmlElement]
       public int Verze
       {
           get { return verze; }
           set { verze = value; }
       }

       [XmlElement]
       public bool StreamOnly
       {
           get { return stream; }
           set { stream = value; }
       }

       [XmlIgnore]
       public long VideoSize {
	       get {
               // Checks the raw field rather than Video. When the name is hidden, VideoPath ends
               // at the video folder, File.Exists is false for a folder, and the result is -1 as
               // well.
               if(string.IsNullOrEmpty(video))
                   return -1;
               if (!File.Exists(VideoPath))
                   return -1;
               FileInfo finfo = new FileInfo(VideoPath);
               return finfo.Length;
	       }
       }

       /// <summary>
       /// Ids default to -1, which means unset. PhaseIDSpecified treats -1 as absent.
       /// </summary>
       DateTime date = DateTime.Now;
       int verze = 1;
       int gid = -1;
       int userOwnerGID = -1;
       int phaseID = -1;
       bool videoStreamAllowed = true;

       /// <summary>
       /// These lists have getters only. On load, XmlSerializer adds items to the list the
       /// constructor created.
       /// </summary>
       [XmlArray()]
       public List<AltitudePoint> AltitudePoints
       {
           get
           {
               return altitudePoints;
           }
       }

       [XmlArray()]
       public List<InterestingPoint> InterestingPoints
       {
           get
           {
               return interestingPoints;
           }
       }

       [XmlArray()]
       public List<VideoPoint> VideoPoints
       {
           get
           {
               return videoPoints;
           }
       }

       [XmlIgnore]
       public string VideoPath
       {
           get
           {
               // A path set by the editor takes priority. Otherwise the path is VideoDir plus
               // Video. When Dir is null, null concatenates as empty, so only the bare video name
               // remains.
               if (string.IsNullOrEmpty(editVideoPath))
                return VideoDir + Video;
               return editVideoPath;
           }
       }

       [XmlIgnore]
       public string VideoSnapShotPath
       {
           get
           {
               return VideoDir + "snapshot.jpg";
           }
       }

       [XmlIgnore]
       public string Dir
       {
           get
           {
               return dir;
           }
           set
           {
               // Appends the platform separator, for example "tracks\a" becomes "tracks\a\" on
               // Windows. A null value is stored unchanged.
               if (value != null && !value.EndsWith(Path.DirectorySeparatorChar.ToString()))
                value = value + Path.DirectorySeparatorChar;
               dir = value;
           }
       }

       [XmlIgnore]
       public string VideoDir
       {
           get
           {
               if (dir == null)
                   return null;
               return dir + VIDEO_DIR;
           }
       }

       [XmlIgnore]
       public string ImagesDir
       {
           get
           {
               if (dir == null)
                   return null;
               return dir + IMAGE_DIR;
           }
       }

       [XmlIgnore]
       public string SoundsDir
       {
           get
           {
               if (dir == null)
                   return null;
               return dir + SOUND_DIR;

           }
       }

       [XmlIgnore]
       public string TrackFilePath
       {
           get
           {
               if (dir == null)
                   return null;
               return dir + TRACK_FILE;
           }
       }

       /// <summary>
       /// Creating the lists here means they are never null after construction, and XmlSerializer
       /// fills them in place.
       /// </summary>
       public Track()
       {
            altitudePoints = new List<AltitudePoint>();
            interestingPoints = new List<InterestingPoint>();
            videoPoints = new List<VideoPoint>();
       }

       [XmlIgnore]
       public TrackNetInfo NetInfo
       {
           get { return netInfo; }
           set { netInfo = value; }
       }
    }
}
