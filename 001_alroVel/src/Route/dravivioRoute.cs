/*
 * Holds one route's detail as a synchronizable object: its overview, record times, geometry and
 * video points, splits, records list and owner. The route's Id comes from the overview passed at
 * construction, and OverView and Owner can each be set only once. The records list is the only
 * reported sub-object, and saving it saves the route without synchronizing. UpdateFromObject
 * replaces the point lists from a fetched route and merges the new overview into the existing
 * instance.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Route.RoutePoint;
using alroVel.Route.RouteRecords;
using alroVel.Route.SplitResult;
using alroVel.Synchronization;
using alroVel.User;
using log4net;

namespace alroVel.Route
{
    public class dravivioRoute : dravivioSynchronizationIdObject
    {
        private dravivioRouteOverview overview;

        private TimeSpan overallRecordTime = TimeSpan.Zero;
        private TimeSpan userRecordTime = TimeSpan.Zero;
        private dravivioRouteRecordList recordList;


        private dravivioCollectionNotificator<dravivioRouteGeometryPoint> geometryPoints = new dravivioCollectionNotificator<dravivioRouteGeometryPoint>();
        private dravivioCollectionNotificator<dravivioRouteVideoPoint> videoPoints = new dravivioCollectionNotificator<dravivioRouteVideoPoint>();
        private dravivioRouteSplitResult[] _splits = new dravivioRouteSplitResult[0];
        private dravivioUser _owner;


        public dravivioRoute()
        {
            // Both point collections are created with IsNotifying off, and nothing in this class
            // turns it back on.
            geometryPoints.IsNotifying = false;
            videoPoints.IsNotifying = false;

            recordList = new dravivioRouteRecordList(this);
            // When the records list is saved, the handler saves this route without
            // synchronization, so record changes are stored with the route.
            recordList.onSave += new dravivioStorageAction(recordList_onSave);
        }

        public dravivioRoute(dravivioRouteOverview overview) : this()
        {
            // The synchronization Id mirrors the overview's ID, so a route built this way carries
            // the same id as its overview.
            this.Id = overview.ID;
            this.overview = overview;
        }

        [dravivioSynchronizationMark(false)]
        [XmlElement]
        public dravivioRouteOverview OverView
        {
            get
            {
                return overview;
            }
            set
            {
                // Set-once: assigning while an overview is already present throws, even with the
                // same instance. Later changes must go through UpdateFromObject on the existing
                // overview.
                if (overview != null)
                {
                    throw new InvalidOperationException("Cannot rewrite OverView. Use UpdateFromObject of currect overview instead.");
                }

                overview = value;
            }
        }

        public TimeSpan OverallRecordTime
        {
            get
            {
                return overallRecordTime;
            }
            set
            {
                overallRecordTime = value;
            }
        }

        public TimeSpan UserRecordTime
        {
            get
            {
                return userRecordTime;
            }
            set
            {
                userRecordTime = value;
            }
        }

        [XmlIgnore]
        public bool HasOverallRecord
        {
            get
            {
                // Zero means no record. It is also the initial value and what the factory produces
                // when the API sends no record.
                return overallRecordTime > TimeSpan.Zero;
            }
        }

        
        [XmlIgnore]
        public bool HasUserRecord
        {
            get
            {

                return userRecordTime > TimeSpan.Zero;
            }
        }


        public dravivioCollectionNotificator<dravivioRouteVideoPoint> VideoPoints
        {
            get
            {
                return videoPoints;
            }
        }

        public dravivioCollectionNotificator<dravivioRouteGeometryPoint> GeometryPoints
        {
            get
            {
                return geometryPoints;
            }
        }

        [XmlArray]
        [dravivioSynchronizationMark(false)]
        public dravivioRouteRecordList RecordsList
        {
            get
            {
                return recordList;
            }
        }

        // Left to UpdateFromObject, which keeps them when the detail carries none.
        [dravivioSynchronizationMark(false)]
        public dravivioRouteSplitResult[] Splits
        {
            get
            {
                return _splits;
            }
            set
            {
                Preconditions.CheckNotNull(value, "Splits setter");
                _splits = value;
            }
        }


        [dravivioSynchronizationMark(false)]
        [XmlIgnore]
        public dravivioUser Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                // Owner is set once; a second assignment throws even when the value is the same.
                if (_owner != null)
                {
                    throw new InvalidOperationException("Cannot rewrite Owner.");
                }
                _owner = value;
            }
        }
        [XmlIgnore]
        public override dravivioISynchronizable[] SubSyncObjects { get { return new dravivioISynchronizable[] { recordList }; } }        

        private void recordList_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioRouteDetailSynchronizer(this);
        }

        public override string ToString()
        {
            if (overview != null)
            {
                return overview.Name;
            }

            return base.ToString();
        }

        

        public override void UpdateFromObject(dravivioSynchronizationObject obj)
        {
            // The base merge runs first; the route-specific parts follow only when the source is a
            // dravivioRoute.
            base.UpdateFromObject(obj);

            dravivioRoute newRoute = obj as dravivioRoute;
            if (newRoute != null)
            {
                // Points are replaced wholesale: cleared, then refilled in the source route's
                // order, so none of the old points remain.
                geometryPoints.Clear();
                videoPoints.Clear();

                foreach (dravivioRouteGeometryPoint p in newRoute.GeometryPoints)
                {
                    geometryPoints.Add(p);
                }

                foreach (dravivioRouteVideoPoint p in newRoute.VideoPoints)
                {
                    videoPoints.Add(p);
                }

                // The detail carries no splits: those DownloadRouteSplits gave are kept.
                if (newRoute.Splits.Length > 0)
                    Splits = newRoute.Splits;
                // Merges the new overview into the current instance rather than assigning it,
                // which the set-once setter would reject.
                dravivioUpdateHelper.UpdateFromObject(OverView, newRoute.OverView);
            }            
        }

        public void SetGpsFromGeometryPoints()
        {
            Preconditions.CheckNotNull(OverView);

            // Looks only at the first 100 points and takes the first one whose latitude or
            // longitude is non-zero. For points (0,0), (0,0), (48.1,17.0) it picks the third.
            dravivioRouteGeometryPoint gPoint =
                geometryPoints.Take(100)
                    .Where(p => p.Latitude != 0 || p.Longitude != 0)
                    .FirstOrDefault();

            if (gPoint == null)
            {
                // NaN rather than 0 marks that no usable point was found, which includes an empty
                // geometry list.
                OverView.Latitude = double.NaN;
                OverView.Longitude = double.NaN;
                return;
            }

            OverView.Latitude = gPoint.Latitude;
            OverView.Longitude = gPoint.Longitude;
        }
    }
}
