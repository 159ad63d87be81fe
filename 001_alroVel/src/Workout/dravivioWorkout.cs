/*
 * Holds one workout: its catalog and video metadata as change-notifying properties, an ordered
 * collection of segments and a list of instructions. The constructor subscribes to the segment
 * collection, so adding or removing a segment, or changing a segment's Duration or Value,
 * recomputes Duration as the sum of the segment durations. Premium, Certificated and Certification
 * all read and write one certification level field. UpdateFromObject merges another workout into
 * this instance position by position, which lets the cache keep a single object per id and refresh
 * it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Synchronization;

namespace alroVel.Workout
{
    public class dravivioWorkout : dravivioSynchronizationIdObject
    {
        #region Fields

        /// <summary>
        /// The factory uses these as exclusive bounds on the API's type id. An id is accepted only
        /// when it lies strictly between them, so 0 to 3 pass, while -1 or 4 cause the workout to
        /// be rejected.
        /// </summary>
        public const int dravivioWorkoutTypeMinID = -1;
        public const int dravivioWorkoutTypeMaxID = 4;

        private int _userId;
        private string _userName;
        private dravivioWorkoutQualityType _quality;
        private dravivioWorkoutType _type;
        private dravivioWorkoutSharingType _sharing;
        private string _name;
        private string _description;
        private int _rating;
        private int _ratingCount;
        private string _relatedContent;
        private string _downloadLink;
        private string _preview;
        private float _tss;
        private float _if;
        private float _np;
        private float _difficulity;
        private float _duration;
        private dravivioWorkoutVideoPartnerType _videoPartner;
        private string _vdieoBrand;
        private string _videoFileName;
        private string _previewProfile;
        private bool _streamRequired;
        private int _certLevel;
        private string _videoURL;
        private bool _isFavourite;
        private bool _synchronizeVideo;
        private string _promoPictureUrl;

        /// <summary>
        /// Segments in playback order. The add, change and remove events of this collection drive
        /// Duration through the handlers wired in the constructor.
        /// </summary>
        private dravivioCollectionNotificator<dravivioWorkoutSegment> segments = new dravivioCollectionNotificator<dravivioWorkoutSegment>();

        /// <summary>
        /// No handler watches this list, so adding or removing instructions never affects Duration.
        /// </summary>
        private List<dravivioWorkoutInstruction> instructions = new List<dravivioWorkoutInstruction>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Because the handlers are wired here, every workout keeps Duration in step with its
        /// segments, however the workout was created.
        /// </summary>
        public dravivioWorkout()
        {
            this.segments.ItemAdded += segmentsAddedOrRemoved;
            this.segments.ItemChanged += segments_ItemChanged;
            this.segments.ItemRemoved += segmentsAddedOrRemoved;
        }

        private void segmentsAddedOrRemoved(object sender, EventArgs e)
        {
            this.RecalculateValues();
        }

        /// <summary>
        /// Only Duration and Value changes trigger a recompute. Edits to other segment properties,
        /// such as text, leave Duration as it is.
        /// </summary>
        private void segments_ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Duration" && e.PropertyName != "Value")
            {
                return;
            }

            this.RecalculateValues();
        }

        /// <summary>
        /// Overwrites any Duration set earlier, so a duration assigned before segments arrive is
        /// replaced by the segment total. Example: segments of 60 and 120 seconds give Duration
        /// 180; with no segments left the sum is 0.
        /// </summary>
        private void RecalculateValues()
        {
            this.Duration = this.segments.Sum(obj => obj.Duration);
        }

        /// <summary>
        /// Returns the highest and lowest segment Value and a duration-weighted average. Example:
        /// (value 100, 60 s) and (value 200, 120 s) give max 200, min 100 and avg (6000 + 24000) /
        /// 180 = 166.7. With no segments, Max throws InvalidOperationException; if every duration
        /// is 0 the average is 0 / 0 in float arithmetic and comes out NaN.
        /// </summary>
        public void GetResistanceValues(out float max, out float min, out float avg)
        {
            max = this.segments.Max(s => s.Value);
            min = this.segments.Min(s => s.Value);
            avg = this.segments.Sum(s => s.Value * s.Duration) / this.segments.Sum(s => s.Duration);
        }

        #endregion Constructors

        #region Properties

        public dravivioCollectionNotificator<dravivioWorkoutSegment> Segments
        {
            get
            {
                return this.segments;
            }
        }

        /// <summary>
        /// A workout counts as having video when RelatedContent or VideoURL holds at least two
        /// characters; a one-character value is treated as absent.
        /// </summary>
        public bool HasVideo
        {
            get
            {
                if (!string.IsNullOrEmpty(this._relatedContent) && this._relatedContent.Length > 1)
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(this._videoURL) && this._videoURL.Length > 1)
                {
                    return true;
                }

                return false;
            }
        }

        public List<dravivioWorkoutInstruction> Instructions
        {
            get
            {
                return this.instructions;
            }
        }

        public string VideoFileName
        {
            get
            {
                return this._videoFileName;
            }

            set
            {
                this._videoFileName = value;
                OnPropertyChanged("VideoFileName");
            }
        }

        public string PromoPictureUrl
        {
            get
            {
                return this._promoPictureUrl;
            }

            set
            {
                this._promoPictureUrl = value;
                OnPropertyChanged("PromoPictureUrl");
            }
        }

        public string VideoBrand
        {
            get
            {
                return this._vdieoBrand;
            }

            set
            {
                this._vdieoBrand = value;
                OnPropertyChanged("VideoBrand");
            }
        }

        /// <summary>
        /// Derived from the certification level, so XmlIgnore keeps it out of serialized data,
        /// where Certification carries the level. Setting true stores the premium level; setting
        /// false changes nothing and cannot clear a level.
        /// </summary>
        [XmlIgnore]
        public bool Premium
        {
            get
            {
                return this._certLevel == (int)dravivioWorkoutCertification.premium;
            }

            set
            {
                if (value)
                {
                    this._certLevel = (int)dravivioWorkoutCertification.premium;
                }
            }
        }

        /// <summary>
        /// 0 - default new video
        /// 1 - poor video quality (intervals scanners)
        /// 2 - verified video
        /// 3 - certified video
        /// </summary>
        public int Certification
        {
            get
            {
                return this._certLevel;
            }

            // Unlike most setters in this class, this one raises no change notification, and
            // neither do the Premium or Certificated setters.
            set
            {
                this._certLevel = value;
            }
        }

        /// <summary>
        /// Follows the same pattern as Premium, but for the certified level: false is ignored
        /// rather than resetting the level. Whichever of Premium, Certificated or Certification is
        /// written last wins, because all three share one field.
        /// </summary>
        [XmlIgnore]
        public bool Certificated
        {
            get
            {
                return this._certLevel == (int)dravivioWorkoutCertification.certified;
            }

            set
            {
                if (value)
                {
                    this._certLevel = (int)dravivioWorkoutCertification.certified;
                }
            }
        }

        public dravivioWorkoutVideoPartnerType VideoPartner
        {
            get
            {
                return this._videoPartner;
            }

            set
            {
                this._videoPartner = value;
                OnPropertyChanged("VideoPartner");
            }
        }

        public bool StreamRequired
        {
            get
            {
                return this._streamRequired;
            }

            set
            {
                this._streamRequired = value;
                OnPropertyChanged("StreamRequired");
            }
        }

        /// <summary>
        /// Holds seconds, as DurationTimeSpan shows. RecalculateValues also rewrites it whenever
        /// the segments change.
        /// </summary>
        public float Duration
        {
            get
            {
                return this._duration;
            }

            set
            {
                this._duration = value;

                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Reads Duration as seconds, so 90 becomes 00:01:30.
        /// </summary>
        public TimeSpan DurationTimeSpan
        {
            get
            {
                return TimeSpan.FromSeconds(this._duration);
            }
        }

        public float Difficulity
        {
            get
            {
                return this._difficulity;
            }

            set
            {
                this._difficulity = value;
                OnPropertyChanged("Difficulity");
            }
        }

        public float NormalizedPower
        {
            get
            {
                return this._np;
            }
            set
            {
                this._np = value;
                OnPropertyChanged("NormalizedPower");
            }
        }

        public float IF
        {
            get
            {
                return this._if;
            }
            set
            {
                this._if = value;
                OnPropertyChanged("IF");
            }
        }

        public float TSS
        {
            get
            {
                return this._tss;
            }

            set
            {
                this._tss = value;
                OnPropertyChanged("TSS");
            }
        }

        public string PreviewVideoURL
        {
            get
            {
                return this._preview;
            }

            set
            {
                this._preview = value;
                OnPropertyChanged("PreviewVideoURL");
            }
        }

        public string PreviewProfileURL
        {
            get
            {
                return this._previewProfile;
            }

            set
            {
                this._previewProfile = value;
                OnPropertyChanged("PreviewProfileURL");
            }
        }

        public string DownloadLink
        {
            get
            {
                return this._downloadLink;
            }

            set
            {
                this._downloadLink = value;
                OnPropertyChanged("DownloadLink");
            }
        }

        public string RelatedContent
        {
            get
            {
                return this._relatedContent;
            }

            set
            {
                this._relatedContent = value;
                OnPropertyChanged("RelatedContent");
            }
        }

        public int RatingCount
        {
            get
            {
                return this._ratingCount;
            }

            set
            {
                this._ratingCount = value;
                OnPropertyChanged("RatingCount");
            }
        }

        /// <summary>
        /// True only for ratings 1 through 5; 0 and anything outside that range count as unrated.
        /// Being derived, it is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public bool IsRated
        {
            get
            {
                return !(this._rating <= 0 || this._rating > 5);
            }
        }

        /// <summary>
        /// 0-5 star rating
        /// </summary>
        public int Rating
        {
            get
            {
                return this._rating;
            }

            set
            {
                this._rating = value;
                OnPropertyChanged("Rating");
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this._description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Tests for null only, so an empty string still counts as a description.
        /// </summary>
        public bool HasDescription
        {
            get
            {
                return this._description != null;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
                OnPropertyChanged("Name");
            }
        }

        public dravivioWorkoutSharingType Sharing
        {
            get
            {
                return this._sharing;
            }

            set
            {
                this._sharing = value;
                OnPropertyChanged("Sharing");
            }
        }

        public dravivioWorkoutType Type
        {
            get
            {
                return this._type;
            }

            set
            {
                this._type = value;
                this.OnPropertyChanged("Type");
            }
        }

        public dravivioWorkoutQualityType Quality
        {
            get
            {
                return this._quality;
            }

            set
            {
                this._quality = value;
                this.OnPropertyChanged("Quality");
            }
        }

        public string UserName
        {
            get
            {
                return this._userName;
            }

            set
            {
                this._userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string VideoURL
        {
            get
            {
                return this._videoURL;
            }

            set
            {
                this._videoURL = value;
                OnPropertyChanged("VideoURL");
            }
        }

        public int UserId
        {
            get
            {
                return this._userId;
            }

            set
            {
                this._userId = value;
                OnPropertyChanged("UserId");
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Copies the base synchronization data first. When obj is a workout, it then aligns both
        /// lists by index in three steps: update the items both lists share, append the source's
        /// extra items, and drop this list's surplus. Example: with 5 local segments and 3
        /// incoming, indexes 0 to 2 are updated and index 3 is removed twice, leaving 3. Any other
        /// obj receives only the base update.
        /// </summary>
        public override void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            base.UpdateFromObject(obj);
            var workout = obj as dravivioWorkout;
            if (workout != null)
            {
                //segments:
                int i = 0;
                for (; i < this.segments.Count && i < workout.segments.Count; ++i)
                {
                    this.segments[i].UpdateFromObject(workout.segments[i]);
                }
                for (; i < workout.segments.Count; ++i)
                {
                    this.segments.Add(workout.segments[i]);
                }
                // Removing at i repeatedly works because each removal shifts the next surplus item
                // down into position i, until the counts match.
                while (i < this.segments.Count)
                {
                    this.segments.RemoveAt(i);
                }
                //instructions:

                i = 0;
                // Instructions follow the same index alignment. Being a plain List, this list
                // raises no notifications while it changes.
                for (; i < instructions.Count && i < workout.Instructions.Count; ++i)
                {
                    instructions[i].UpdateFromObject(workout.Instructions[i]);
                }
                for (; i < workout.Instructions.Count; ++i)
                {
                    Instructions.Add(workout.Instructions[i]);
                }
                while (i < Instructions.Count)
                {
                    Instructions.RemoveAt(i);
                }
            }
        }

        public bool IsFavourite
        {
            get
            {
                return this._isFavourite;
            }

            set
            {
                this._isFavourite = value;
                OnPropertyChanged("IsFavourite");
            }
        }

        public bool SynchronizeVideo
        {
            get
            {
                return this._synchronizeVideo;
            }

            set
            {
                this._synchronizeVideo = value;
                OnPropertyChanged("SynchronizeVideo");
            }
        }

        /// <summary>
        /// Returns Name, which stays null until a name is set.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        #endregion Methods
    }
}
