/*
 * Builds and runs the ride screen for a profile training. The constructor picks a plain or race
 * model or an online-race model and binds it, then removes the panels this ride cannot use (video
 * box, map/video switch, start panels) and creates the altitude charts and partner panels. On each
 * window resize, handlers move the detail altitude chart between sidebar and center, shrink
 * partner charts, and decide whether the secondary view and mini graph fit. View mode changes from
 * the base class or a video-setting message go through UpdateViewMode, which moves the map browser
 * and the video box between the primary and secondary views.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using CefSharp;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using System.Windows.Interop;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Helper;
using EvriNia.OnlineRaces;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Training;


namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaktionslogik für TrainingView.xaml
    /// </summary>
    public partial class ProfileTrainingView : TrainingViewBase,
        IHandle<TrainingMessage>,
        IHandle<ShowRouteVideoChangeMessage>
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="ProfileTrainingView" />.
        /// </summary>
        /// <param name="member"></param>
        public ProfileTrainingView(
            dravivioTrainingProfileLocalUser member,
            VideoTypeSelection videoTypeSelection,
            bool onlineRace = false,
            bool primaryWindow = true,
            bool realPartnersRide = false, List<dravivioTrainingProfileLocalUser> realPartnersNoScreen = null)
            : base(member)
        {
            this.primaryWindow = primaryWindow;
            trainerSupportGear = member.User.DeviceManager.Trainer.SupportGearing;
            _training = member.ProfileTraining;
            // Partner charts are used only when at least one partner without an own screen is
            // given; a null or empty list keeps the single detail chart.
            multipleAltCharts = realPartnersNoScreen != null && realPartnersNoScreen.Count > 0;
            // Video needs a selected video type, and a secondary window gets it only for a local
            // video or when multi-ride streaming is enabled in the settings.
            hasVideo = videoTypeSelection.IsSelected() && (videoTypeSelection.IsLocal() || primaryWindow || RideSettings.Default.EnableMultiRideStream);
            hasGps = _training.Route.OverView.HasGps;

            if (!onlineRace)
            {
                // The plain or race model takes the window and partner flags; the online-race
                // model below takes neither.
                model = new ProfileTrainingViewModel(
                    member,
                    map,    // allocated in base class constructor before calling child constructor
                    hasVideo,
					primaryWindow,
                    realPartnersRide);


            }
            else
            {
                model = new OnlineRaceTrainingViewModel(
                    member,
                    map,    // allocated in base class constructor before calling child constructor
                    hasVideo);
            }

            this.BindModel(model);

            InitializeComponent();

            // Without GPS data the browser is not initialized.
            if (hasGps)
            {
                InitBrowser();
            }

            if (hasVideo)
            {
                dravivioRouteVideoManager media = IoC.Get<dravivioRouteVideoManager>();

                videoPlayerController = new TrainingVideoPlayerController(videoPlayer, member, media, videoTypeSelection);
                model.VideoPlayer = videoPlayer; // Fix: Pausieren beim Wechsel von View

                // With manual load and unload behaviour, the element being loaded or unloaded does
                // not start or stop playback by itself.
                videoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Manual;
                videoPlayer.UnloadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Manual;
            }

            else
            {
                // Without video the video box is taken out of the layout.
                videoPlayerBox.RemoveFromParent();
            }

            if (hasVideo && hasGps)
            {
                // With both map and video, the secondary view holds the browser and the video box
                // and swaps them as the view mode changes (see UpdateViewMode).
                secondaryView.SetSwappableContent(browser, videoPlayerBox);
            }
            else
            {
                // The map/video switch serves only a ride that has both.
                ViewSwitch.RemoveFromParent();
            }
           
			// A partner ride on the main window hides the warm-up option in both start panels.
			if (realPartnersRide && primaryWindow)
			{
				StartTrainingView.DataContext = new StartTrainingViewModel {ShowWarmup = false};
				StartRaceView.DataContext = new StartRaceViewModel { ShowWarmup = false};
			}
			else
			{
				StartTrainingView.DataContext = new StartTrainingViewModel();
				StartRaceView.DataContext = new StartRaceViewModel();
			}
			// A race starts from the countdown panel (an online race from neither), a plain ride from the start panel.
			if (!model.IsRace || model.HideStartRacePanel)
				StartRaceView.RemoveFromParent();
			if (model.IsRace)
				StartTrainingView.RemoveFromParent();

			PartnersPanel.DataContext = new PartnersPanelViewModel(member, _training);
			// The route is rated during the ride (the rating goes up with the activity).
			RouteRate.Content = new RouteRateViewModel(member);


            // Outside race mode the split panel gets a model with no training and no member.
            if (_training.RaceMode)
            {
                Split.DataContext = new SplitViewModel(_training, member);
            }
            else
            {
                Split.DataContext = new SplitViewModel(null, null);
            }
            
            // Needs _training, which is set at the top of the constructor.
            SetAltitudeCharts(member, _training, realPartnersNoScreen);

            ((SponsorshipViewModel)SponsorshipView
                .GetBindModel())
                .SetData(dravivioTrainingType.Route, _training.Route.Id);

            // Handlers are attached last, so the first resize runs with all panels and charts
            // already created.
            SizeChanged += ProfileTrainingView_SizeChanged;
            MouseMove += ProfileTrainingView_MouseMove;
        }

        #endregion

        #region UI Events

        #region  Window

        /// <summary>
        /// Order matters: the secondary view is decided before the mini graph, which returns early
        /// while the secondary view is visible.
        /// </summary>
        private void ProfileTrainingView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeAltitudeChartDetail();
            ResizeMultipleAltCharts();
            ShowSecondaryViewByWindowHeight();
            ShowMiniGraphByWindowHeight();
        }

        private void ResizeAltitudeChartDetail()
        {
            if (_altitudeChartDetail == null)
            {
                return;
            }

            // Window height the detail chart needs before it moves to the sidebar: 1000 when the
            // trainer supports gearing, otherwise 900.
            var heightNeeded = trainerSupportGear
                ? 1000
                : 900;

            // E.g. with gearing, a window 1080 high puts the chart in the sidebar and one 950 high
            // keeps it in the center; the other wrapper is cleared first because a WPF element can
            // have only one parent.
            if (ActualHeight > heightNeeded)
            {
                if (SideBarAltChartWrapper.Content == _altitudeChartDetail)
                {
                    return;
                }

                CenterAltChartWrapper.Content = null;
                SideBarAltChartWrapper.Content = _altitudeChartDetail;
            }
            else
            {
                if (CenterAltChartWrapper.Content == _altitudeChartDetail)
                {
                    return;
                }

                SideBarAltChartWrapper.Content = null;
                CenterAltChartWrapper.Content = _altitudeChartDetail;
            }
        }

        private void ResizeMultipleAltCharts()
        {
            var chartCount = MultipleAltChartsBar.Children.Count;
            

            // Compact sizes are used when two or more charts do not fit, each counted at 210 wide
            // plus 920 for the rest of the screen; e.g. 3 charts need 1550, so a window 1400 wide
            // makes them 200×80.
            var needsLargeSize = chartCount > 1 && ActualWidth < chartCount * 210 + 920;
            // Charts are resized only when this state flips.
            if (_multipleAltChartsCompact == needsLargeSize)
            {
                return;
            }

            ResizeMultipleAltCharts(needsLargeSize);
            _multipleAltChartsCompact = needsLargeSize;
        }

        private const double CURSOR_IDLE_TIME = 20;
        private DateTime lastChange = DateTime.Now;
        private bool settingsShowVideo = true;

        private void ProfileTrainingView_MouseMove(object sender, MouseEventArgs e)
        {
			base.OnMouseMove(e);
            
        }

        #endregion

        #endregion

        #region AltitudeChart
                
        /// <summary>
        /// Holds the plain or race model or the online-race model, chosen in the constructor.
        /// </summary>
        private readonly ProfileTrainingViewModel model;

        /// <summary>
        /// Null when the ride has no video; SetVideoPlayerEnabled checks for that.
        /// </summary>
        private readonly TrainingVideoPlayerController videoPlayerController;

        private dravivioTrainingProfile _training;

        /// <summary>
        /// Set only in single-chart mode; with partner charts it stays null and
        /// ResizeAltitudeChartDetail does nothing.
        /// </summary>
        private Control _altitudeChartDetail;
        /// <summary>
        /// Starts false, so the charts start at 300×100 until a resize finds that they do not fit.
        /// </summary>
        private bool _multipleAltChartsCompact = false;

        private void ResizeMultipleAltCharts(bool compact)
        {

            foreach (object ui in MultipleAltChartsBar.Children )
            {
				var altControl = ui as FrameworkElement;
				altControl.Width = compact ? 200 : 300;
				altControl.Height = compact ? 80 : 100;
            }
        }
        private void SetAltitudeCharts(dravivioTrainingProfileLocalUser member, dravivioTrainingProfile training, List<dravivioTrainingProfileLocalUser> realPartners)
        {
            AltitudeChart.DataContext = new AltitudeChartViewModel(training, member);

            if (!multipleAltCharts)
            {
                _altitudeChartDetail = CreateAltitudeChartDetail(member, false);
            }
            else
            {
                // The bar is cleared so the local member's chart comes first, then one chart per
                // partner with a 10-pixel left gap, each with its own disconnect warning.
                MultipleAltChartsBar.Children.Clear();

                MultipleAltChartsBar.Children.Add(CreateAltitudeChartDetail(member, true));

                foreach (var realPartner in realPartners)
                {
                    var altChartDetail = CreateAltitudeChartDetail(realPartner, true);
					DisconnectWarningContainer.Children.Add(CreateDisconnectWariningDetail(realPartner));
                    altChartDetail.Margin = new Thickness(10, 0, 0, 0);
                    
                    MultipleAltChartsBar.Children.Add(altChartDetail);
                }

                // Applies the current size state to the new charts, since the parameterless
                // ResizeMultipleAltCharts resizes only when the state changes.
                ResizeMultipleAltCharts(_multipleAltChartsCompact);
            }
        }

        #endregion

        #region Browser

        private bool multipleAltCharts;
        private readonly bool hasVideo;
        private readonly bool hasGps;
        private readonly bool primaryWindow;
        

        private void SetVideoPlayerEnabled()
        {
            if (videoPlayerController != null)
            {
                // With the route-video setting on, video stays enabled in any mode; with it off,
                // video is enabled only while video is the chosen mode.
                videoPlayerController.VideoEnabled = settingsShowVideo || currentViewMode == TrainingViewMode.Video;
            }
        }

        #region SecondaryPanel

        private bool trainerSupportGear;

        private void ShowSecondaryViewByWindowHeight()
        {
            // Nothing to decide without swappable content, with the setting off, or when the graph
            // panel setting is on but no mini graph exists.
            if (!secondaryView.HasSwappableContent
                || !RideSettings.Default.ShowSecondaryView
                || (model.GraphMini == null && RideSettings.Default.GraphPanel))
            {
                return;
            }

            // show secondary view by default, if not explicitly set to hide...
            double secondaryViewBarHeight = !model.ShowSecondaryView
                ? secondaryView.Height + secondaryView.Margin.Top + secondaryView.Margin.Bottom
                : 0;

            // calculate space for secondary view....
            bool showSecondaryView = (ActualHeight - (RightPanel.ActualHeight + secondaryViewBarHeight)) > 180;
            
            // The bar height with margins is added only while the view is hidden, and at least 180
            // pixels must remain; e.g. window 900, panel 600, bar 100: 900 − 700 = 200 > 180, so
            // the view is shown.
            model.ShowSecondaryView = showSecondaryView;
            // Forces a layout pass so that later checks read updated sizes.
            RightPanel.UpdateLayout();
        }

        #endregion

        #region GraphMini

        private void ShowMiniGraphByWindowHeight()
        {
            // The mini graph is considered only with the graph panel setting on and the secondary
            // view not visible, so the two never compete for the same space.
            if (!RideSettings.Default.GraphPanel
                || secondaryView.IsVisible)
            {
                return;
            }

            // default height, if something wents wrong: show minigraph
            double minigraphHeight = model.GraphMini != null ? 0 : 220;

            // calculate space for minigraph...
            bool showMiniGraph = (ActualHeight - (RightPanel.ActualHeight + minigraphHeight)) > 180;
            
            // A missing mini graph is counted as 220 high; e.g. window 900, panel 450: 900 − 670 =
            // 230 > 180, so it is shown.
            model.SetGraphMiniVisibility(showMiniGraph);
            RightPanel.UpdateLayout();
        }

        #endregion

        #region ViewContent
        private void SetPrimaryView(TrainingViewMode viewMode)
        {
            FrameworkElement controlToShow;

            switch (viewMode)
            {
                case TrainingViewMode.Video:
                    // In video mode the primary window, or any window with video, shows the video
                    // box; a secondary window without video shows the map.
                    controlToShow = primaryWindow || hasVideo ? (FrameworkElement)videoPlayerBox : browser;
                    break;

                case TrainingViewMode.Map:
                    controlToShow = browser;
                    break;

                default:
                    controlToShow = null;
                    break;
            }

            // If the control is already shown, nothing changes; otherwise it is detached from its
            // current parent, such as the secondary view, before it is placed here.
            if (primaryView.Content == controlToShow)
            {
                return;
            }

            controlToShow.RemoveFromParent();
            primaryView.Content = controlToShow;
        }

        #endregion

        

        #region WebBrowser

        /// <summary>
        /// Calls the named zoom function in the page and casts its result to int; any failure,
        /// including a null or non-integer result, returns 0.
        /// </summary>
        protected override async Task<int> map_OnEvaluateZoomScript(string scriptName)
        {
            try
            {
                var result = await browser.EvaluateScriptAsync(String.Format("{0}();", scriptName));
                return (int)result.Result;
            }
            catch (Exception)
            {
                return 0; //Default
            }
        }

        protected override void map_SourceChanged(string url)
        {
            browser.Address = url;
        }

        protected override void map_OnInvokeScript(string scriptName, object[] arguments = null)
        {
            // Dispatcher.Invoke runs the call synchronously on the UI thread, and nothing runs
            // before the browser's underlying WebBrowser exists; a call without arguments invokes
            // the function with none, otherwise GoogleMaps.FormatScript builds the call.
            Dispatcher.Invoke(() => 
            {
                if (browser.WebBrowser == null)
                    return;

                lock (browser)
                {
                    if (arguments == null)
                    {
                        browser.ExecuteScriptAsync(String.Format("{0}();", scriptName));
                    }
                    else
                    {
                        browser.ExecuteScriptAsync(GoogleMaps.FormatScript(scriptName, arguments));
                    }
                }
            });
        }

        #endregion

        #region Handle<TrainingMessage>

        public void Handle(TrainingMessage message)
        {
            switch (message.MessageType)
            {
                // On closing, cool-down finished is published unless the window was closed from
                // the dialog, the view mode is saved for the next ride, and the subscription and
                // map handlers are released so the closed view gets no further messages or script
                // calls.
                case MessageType.WindowClosing:
                    if (!model.ClosedFromDialog)
                    {
                        this.messenger.PublishOnUIThread(new CoolDownFinishedMessage(true));
                    }

                    RideSettings.Default.ProfileTrainingViewMode = this.currentViewMode;
                    this.messenger.Unsubscribe(this);
                    this.videoPlayer.Close();
                    this.AltitudeChart.DataContext = null;
                    this.map.OnInvokeScript -= map_OnInvokeScript;
                    this.map.SourceChanged -= map_SourceChanged;
                    break;

                case MessageType.ResumeTraining:
                    map.SetLastUserZoom();
                    break;
            }
        }




        #endregion

        #region Overrides of TrainingViewBase
        /// <summary>
        /// The primary view and the video state come first; without swappable content the secondary
        /// view is turned off, otherwise it switches to the matching mode and its visibility is
        /// checked again against the window height.
        /// </summary>
        protected override void UpdateViewMode()
        {
            SetPrimaryView(this.currentViewMode);
            SetVideoPlayerEnabled();
            
            if (!secondaryView.HasSwappableContent)
            {
                model.ShowSecondaryView = false;
                return;
            }

            secondaryView.SetViewMode(this.currentViewMode);
            ShowSecondaryViewByWindowHeight();
        }

        #endregion

        public void Handle(ShowRouteVideoChangeMessage message)
        {
            // Reapplying the view mode right away turns the video player on or off to match the
            // new setting.
            settingsShowVideo = message.ShowVideo;
            UpdateViewMode();
        }

        private Control CreateAltitudeChartDetail(dravivioTrainingProfileLocalUser trainingMember, bool showUserName)
        {
            // showUserName is true only for the multi-chart bar; the last flag is true for
            // partners, found by reference comparison with the base class's member.
            return new AltitudeChartDetailView
            {
                ChartOpacity = UIHelper.GetResource<double>("VTDefaultTransparentOpacity"),
                DataContext = new AltitudeChartDetailViewModel(_training.Route, trainingMember, showUserName, !ReferenceEquals(trainingMember, member))
            };
        }

		private Control CreateDisconnectWariningDetail(dravivioTrainingProfileLocalUser trainingMember)
		{
			var view = new ResistanceControlDisconnectControlView();

			// Uses the view's own data context as the model and sets the partner it should watch.
			var model = (view.DataContext as ResistanceControlDisconnectControlViewModel);
			model.SetMember(trainingMember);
			return view;
		}

        #endregion
    }
}
