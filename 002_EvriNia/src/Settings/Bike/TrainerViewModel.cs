/*
 * Drives the trainer selection dialog through brand, model and resistance level, then swaps in a
 * sensor or trainer selection view inside the same InfoWindow. The setters keep the three Show
 * flags exclusive, each clearing the other two and resetting a selection index to -1. SelectBrand
 * loads the brand's types with one entry per name. SelectTrainer then either opens the selection
 * or lists resistance levels when several types share a name. OpenSelectTrainer stores the chosen
 * type and sub view model, which SensorsMode, SelectedTrainerSensor and SelectedSensors read after
 * the dialog closes. SetManager and InfoWindow must be set before a model is picked.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.Device.WinBLE;
using alroVel.User;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike {
	public class TrainerViewModel : ViewModelBase
	{
		public TrainerViewModel(dravivioTrainerManager trainerManager)
		{
			this.trainerManager = trainerManager;
			// false sorts before true, so "Other" goes last, featured brands come first, then by
			// name; for example, Other, A (not featured) and B (featured) sort as B, A, Other.
			this.Brands = trainerManager.GetBrands()
				.OrderBy(b => b.Name == "Other")
					.ThenBy(b => !b.Featured)
					.ThenBy(b => b.Name)
				.ToArray();
		}

		public IInfoWindow InfoWindow { private get; set; }

		public IEnumerable<dravivioTrainerBrand> Brands { get; private set; }
		public dravivioTrainerType[] Trainers { get; private set; }
		public IEnumerable<dravivioTrainerType> TrainersResistanceLevels { get; private set; }

		public string SelectTrainerText
		{
			// Runs of two or more whitespace characters become one space, as when a null brand
			// name leaves a gap in the format text.
			get { return trimmer.Replace(String.Format(Resources.txtSelectTheTrainer, selectedBrandName), " "); }
		}

		public bool ShowBrands
		{
			get { return _showBrands; }
			set
			{
				// Turning this on clears the other flags; their false assignments don't cascade,
				// because only true values clear anything.
				if(value) {
					this.ShowTrainers = this.ShowResistanceLevels = false;
					this.SelectedResistanceLevel = -1;
				}
				_showBrands = value;
				this.NotifyOfPropertyChange( () => this.ShowBrands);
			}
		}
		public bool ShowTrainers
		{
			get { return _showTrainers; }
			set
			{
				if(value) {
					this.ShowBrands = this.ShowResistanceLevels = false;
					this.SelectedBrand = -1;
				}
				_showTrainers = value;
				this.NotifyOfPropertyChange(() => this.ShowTrainers);
			}
		}
		public bool ShowResistanceLevels
		{
			get { return _showResistanceLevels; }
			set
			{
				if(value) {
					this.ShowBrands = this.ShowTrainers = false;
					this.SelectedTrainer = -1;
				}
				_showResistanceLevels = value;
				this.NotifyOfPropertyChange(() => this.ShowResistanceLevels);
			}
		}
		public bool BrandSelected
		{
			get { return _brandSelected; }
			set
			{
				_brandSelected = value;
				this.NotifyOfPropertyChange(() => this.BrandSelected);
			}
		}

		public int SelectedTrainer {
			get { return _selectedTrainer; }
			set
			{
				_selectedTrainer = value;
				this.NotifyOfPropertyChange(()=>this.SelectedTrainer);
			}
		}

		public int SelectedBrand {
			get { return _selectedBrand; }
			set
			{
				_selectedBrand = value;
				this.NotifyOfPropertyChange(()=>this.SelectedBrand);
			}
		}

		public int SelectedResistanceLevel {
			get { return _selectedResistanceLevel; }
			set
			{
				_selectedResistanceLevel = value;
				this.NotifyOfPropertyChange(()=>this.SelectedResistanceLevel);
			}
		}

		public bool SensorsMode
		{
			// True whenever the sub view model isn't a SelectTrainerViewModel, including when none
			// exists yet, so the getters below check null first.
			get { return this.selectViewModel as SelectTrainerViewModel == null; }
		}

		public dravivioTrainerType SelectedTrainerType
		{
			get { return selectTrainerType; }
		}

		public dravivioDeviceInfo SelectedTrainerSensor
		{
			get
			{
				if(selectViewModel == null)
					return null;
				if(this.SensorsMode)
					return null;

				return (this.selectViewModel as SelectTrainerViewModel).SelectedTrainer;
			}
		}
		public dravivioDeviceInfo[] SelectedSensors
		{
			get
			{
				if(selectViewModel == null)
					return null;
				if(!this.SensorsMode)
					return null;

				var vm = this.selectViewModel as SelectSensorsViewModel;
				// The sensor result is copied into an array.
				return vm.GetResult().ToArray();
			}
		}

		public void SetManager(dravivioDeviceMainManager manager)
		{
			this.manager = manager;
		}

		public void SelectBrand(dravivioTrainerBrand brand)
		{
			if(brand == null)
				return;
			this.selectedBrandName = brand.Name;
			this.allTrainers = this.trainerManager.GetTrainerTypesByBrand(brand.Name);
			// One type per name is kept, since several resistance levels share a name; MOCK types
			// sort last, then by name.
			this.Trainers = allTrainers
				.GroupBy(t => t.Name)
				.Select(g => g.First())
				.OrderBy(t => t.TrainerClass == dravivioTrainerTypeClass.MOCK)
				.ThenBy(t => t.Name)
				.ToArray();
			// A brand whose only model carries the brand's own name skips the model list; for
			// example, brand "X" with a single type "X" goes straight to SelectTrainer.
			if(this.Trainers.Length == 1 && this.Trainers[0].Name == selectedBrandName) {
				this.SelectTrainer(this.Trainers[0]);
				this.ShowTrainers = false;
				this.BrandSelected = false;
			} else {
				// Trainers and SelectTrainerText have no notifying setters, so they are announced
				// here.
				this.NotifyOfPropertyChange("Trainers");
				this.NotifyOfPropertyChange("SelectTrainerText");
				this.ShowTrainers = true;
				this.BrandSelected = true;
			}
		}

		public void SelectTrainer(dravivioTrainerType trainer)
		{
			if(trainer == null)
				return;

			// This reads the full list from SelectBrand, duplicates included, in resistance order.
			var sameNameTrainers = allTrainers.Where(t => t.Name == trainer.Name)
				.OrderBy(t=>t.ResistanceLevel)
				.ToArray();

			// An empty match is possible only for a type outside the current brand's list.
			if(sameNameTrainers.Length == 0) {
				dravivioLogger.GetLogger(this).Error($"Not found trainer by name: {trainer.Name}");
				return;

			} else if(sameNameTrainers.Length == 1) {
				this.OpenSelectTrainer(trainer);
			} else
			{
				this.TrainersResistanceLevels = sameNameTrainers;
				this.NotifyOfPropertyChange(() => this.TrainersResistanceLevels);
				this.ShowResistanceLevels = true;
			}
		}

		public void SelectResistanceLevel(dravivioTrainerType trainer)
		{
			if(trainer == null)
				return;
			this.OpenSelectTrainer(trainer);
		}

		protected override void DoLoad()
		{
			base.DoLoad();

			// -1 leaves every list without a selected row.
			this.SelectedBrand = this.SelectedTrainer = this.SelectedResistanceLevel = -1;
		}

		private void OpenSelectTrainer(dravivioTrainerType trainer)
		{
			UserControl userControl;
			// CYCLUS2_GENERAL skips the selection views: the dialog closes, the trainer is created
			// with fresh Cyclus2 device info, and its detail dialog opens, with no type stored.
			if(trainer.TrainerClass == dravivioTrainerTypeClass.CYCLUS2_GENERAL) {
				this.InfoWindow.Close();

				var deviceInfo = alroVel.Device.IP.Cyclus2.dravivioDeviceInfoCyclus2.CreateNewDevice();
				var device = this.manager.CreateTrainer(deviceInfo, trainer);

				var viewModel = IoC.Get<SensorDetailViewModel>();
				viewModel.WithTrainer(device);
				SensorDetailView.ShowInDialog(viewModel);
				return;

			} else if(dravivioTrainerTypeClass.IsSensorsBasedTrainerClass(trainer.TrainerClass)) {
				userControl = new SelectSensorsView();
				// The view model bound to the new view becomes the source the Selected getters
				// read.
				this.selectViewModel = (ViewModelBase)VTBind.GetBindModel(userControl);
				(this.selectViewModel as SelectSensorsViewModel).SetData(manager);
				(this.selectViewModel as SelectSensorsViewModel).GoBackAllowed = true;
			} else {
				userControl = new SelectTrainerView();
				this.selectViewModel = (ViewModelBase)VTBind.GetBindModel(userControl);
				(this.selectViewModel as SelectTrainerViewModel).SetData(manager, trainer);
			}

			// Back shows this brand and model list again, with no trainer type chosen.
			((Main.ICanGoBack)this.selectViewModel).GoBackAction = new Main.GoBackAction(this.InfoWindow.MainContent, c => { this.InfoWindow.MainContent = c; this.selectTrainerType = null; });
			// The back action captured the old content first, so back restores the list; the type
			// is stored last, which ConnectTrainer checks.
			this.InfoWindow.MainContent = userControl;
			this.selectTrainerType = trainer;
		}

		/// <summary>
		/// This matches runs of two or more whitespace characters.
		/// </summary>
		static readonly Regex trimmer = new Regex("\\s\\s+", RegexOptions.Compiled);
		/// <summary>
		/// The brand list is the first step shown.
		/// </summary>
		private bool _showBrands = true;
		private bool _showTrainers;
		private bool _showResistanceLevels;
		private bool _brandSelected;
		private int _selectedTrainer;
		private int _selectedBrand;
		private int _selectedResistanceLevel;

		private dravivioTrainerManager trainerManager;
		private string selectedBrandName;
		private dravivioTrainerType[] allTrainers;
		private dravivioDeviceMainManager manager;
		private ViewModelBase selectViewModel;
		private dravivioTrainerType selectTrainerType;
	}
}
