/*
 * Holds seven peak values and four surge counts for a view, filled from a SetPeakSurgesMessage
 * delivered through the Caliburn.Micro event aggregator. Subscribe registers the instance and then
 * publishes RequestContentMessage("peak"). Because of that order the handler is already registered
 * when a reply arrives. Handle copies the message contents into the properties by fixed index, and
 * each setter raises a change notification so bound views refresh. Unsubscribe detaches the
 * instance from the aggregator.
 */
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using EvriNia.Activities.Messages;

namespace EvriNia.Activities {
    public class PeakSurgesViewModel : ViewAware,
        IHandle<SetPeakSurgesMessage> {

        /// <summary>
        /// Peak1 to Peak7 each back one displayed value. The setters raise a notification on every
        /// assignment, even when the new value equals the old one.
        /// </summary>
        private double _peak1;
        public double Peak1 {
            get {
                return _peak1;
            }

            set {
                _peak1 = value;
                NotifyOfPropertyChange(() => Peak1);
            }
        }

        private double _peak2;
        public double Peak2 {
            get {
                return _peak2;
            }

            set {
                _peak2 = value;
                NotifyOfPropertyChange(() => Peak2);
            }
        }

        private double _peak3;
        public double Peak3 {
            get {
                return _peak3;
            }

            set {
                _peak3 = value;
                NotifyOfPropertyChange(() => Peak3);
            }
        }

        private double _peak4;
        public double Peak4 {
            get {
                return _peak4;
            }

            set {
                _peak4 = value;
                NotifyOfPropertyChange(() => Peak4);
            }
        }

        private double _peak5;
        public double Peak5 {
            get {
                return _peak5;
            }

            set {
                _peak5 = value;
                NotifyOfPropertyChange(() => Peak5);
            }
        }

        private double _peak6;
        public double Peak6 {
            get {
                return _peak6;
            }

            set {
                _peak6 = value;
                NotifyOfPropertyChange(() => Peak6);
            }
        }

        private double _peak7;
        public double Peak7 {
            get {
                return _peak7;
            }

            set {
                _peak7 = value;
                NotifyOfPropertyChange(() => Peak7);
            }
        }

        /// <summary>
        /// Surge1 to Surge4 are doubles, although Handle fills them from each entry's SurgesCount.
        /// </summary>
        private double _surge1;
        public double Surge1 {
            get {
                return _surge1;
            }

            set {
                _surge1 = value;
                NotifyOfPropertyChange(() => Surge1);
            }
        }

        private double _surge2;
        public double Surge2 {
            get {
                return _surge2;
            }

            set {
                _surge2 = value;
                NotifyOfPropertyChange(() => Surge2);
            }
        }

        private double _surge3;
        public double Surge3 {
            get {
                return _surge3;
            }

            set {
                _surge3 = value;
                NotifyOfPropertyChange(() => Surge3);
            }
        }

        private double _surge4;
        public double Surge4 {
            get {
                return _surge4;
            }

            set {
                _surge4 = value;
                NotifyOfPropertyChange(() => Surge4);
            }
        }

        /// <summary>
        /// Resolved once in the constructor and shared by Subscribe and Unsubscribe, so both act on
        /// the same aggregator instance.
        /// </summary>
        private readonly IEventAggregator messenger;

        /// <summary>
        /// IoC.Get needs the container to be configured before this view model is created.
        /// </summary>
        public PeakSurgesViewModel() {
            messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Subscribing must come before the request is published. If the order were reversed, a
        /// SetPeakSurgesMessage sent in reply could arrive before this instance is registered to
        /// handle it.
        /// </summary>
        public void Subscribe() {
            messenger.Subscribe(this);
            messenger.PublishOnUIThread(new RequestContentMessage("peak"));
        }

        /// <summary>
        /// After this call the instance no longer receives SetPeakSurgesMessage replies. A later
        /// Subscribe registers it again and requests fresh content.
        /// </summary>
        public void Unsubscribe() {
            messenger.Unsubscribe(this);
        }

        /// <summary>
        /// Reads fixed positions, so it relies on PeakValues having at least seven entries and
        /// Surges at least four. Entries beyond those counts are ignored. The peaks are assigned
        /// before the surges, so a short Surges list fails only after all seven peaks are already
        /// updated.
        /// </summary>
        public void Handle(SetPeakSurgesMessage message) {
            Peak1 = message.PeakValues[0].PeakValue;
            Peak2 = message.PeakValues[1].PeakValue;
            Peak3 = message.PeakValues[2].PeakValue;
            Peak4 = message.PeakValues[3].PeakValue;
            Peak5 = message.PeakValues[4].PeakValue;
            Peak6 = message.PeakValues[5].PeakValue;
            Peak7 = message.PeakValues[6].PeakValue;

            Surge1 = message.Surges[0].SurgesCount;
            Surge2 = message.Surges[1].SurgesCount;
            Surge3 = message.Surges[2].SurgesCount;
            Surge4 = message.Surges[3].SurgesCount;
        }
    }
}
