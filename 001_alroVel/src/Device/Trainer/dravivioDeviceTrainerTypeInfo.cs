/*
 * Holds a static catalog of known trainer types, where each entry pairs a type value with a
 * display name, a category and the connection interfaces it can use. The static constructor builds
 * the catalog once, before any static member is used. TrainerTypes then hands the catalog out in
 * its declared order, and GetInfo finds one entry by its type value. Instance properties can only
 * be set within this class, so the values an entry reports are fixed once its constructor returns,
 * apart from the contents of the Interfaces array, which is shared with whoever passed it in.
 */
using System.Linq;

namespace alroVel.Device.Trainer
{
	public class dravivioDeviceTrainerTypeInfo
	{
		/// <summary>
		/// Main constructor, used by table entries that name a category explicitly. It stores its
		/// arguments without validation, so nothing here checks that trainerType is unique or that
		/// name is non-null; uniqueness only matters to GetInfo, which returns the earliest
		/// matching entry.
		/// </summary>
		public dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType trainerType, string name, dravivioDeviceTrainerTypeCategory category, dravivioDeviceConnectionInterface[] interfaces, dravivioAttribute[] attributes)
		{
			// Each of these values is kept exactly as passed and is only readable afterwards
			// through the properties, whose setters are private.
			this.TrainerType = trainerType;
			this.Name = name;
			this.Category = category;
			// A null interfaces argument becomes an empty array, so Interfaces is never null for
			// an instance built by these constructors and callers can loop over it without a null
			// check. A non-null array is stored by reference, so the caller and this instance
			// share it and later changes to its elements show through Interfaces.
			this.Interfaces = interfaces ?? new dravivioDeviceConnectionInterface[0];
		}

		/// <summary>
		/// Shorter overload for entries with no explicit category. It chains to the main
		/// constructor with Category set to Other and passes every other argument through
		/// unchanged, so the null-to-empty rule for interfaces applies here too. In the table
		/// below, Popular and Mock appear only on entries that call the five-argument form.
		/// </summary>
		public dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType trainerType, string name, dravivioDeviceConnectionInterface[] interfaces, dravivioAttribute[] attributes)
			: this(trainerType, name, dravivioDeviceTrainerTypeCategory.Other, interfaces, attributes)
		{

		}


		/// <summary>
		/// Backing store for the catalog, assigned once by the static constructor and never
		/// reassigned in this class. Entry order matters in two ways: TrainerTypes exposes entries
		/// in exactly this order, and GetInfo returns the first entry whose type matches. If two
		/// entries ever shared a type value, the earlier one would always win and the later one
		/// could only be reached by walking TrainerTypes.
		/// </summary>
		private static dravivioDeviceTrainerTypeInfo[] _types;
		/// <summary>
		/// The runtime runs a static constructor once, before the first access to any static member
		/// of the class. As a result, TrainerTypes and GetInfo always see a fully built table. If
		/// building any entry threw, the class would fail to initialize, and every later use of its
		/// static members would throw TypeInitializationException instead of retrying.
		/// </summary>
		static dravivioDeviceTrainerTypeInfo()
		{
			// Entries built through the four-argument constructor get category Other. The others
			// pass Popular, except the simulator entry at the end, which passes Mock and lists
			// Unspecified as its only interface. Interfaces in use are ANT, WinBLE, USB, seen only
			// on the KETTLER entry, and IP, seen only on the Cyclus2 entry. A new trainer type is
			// added by appending an entry here, and its position decides where it appears in
			// TrainerTypes.
			_types = new dravivioDeviceTrainerTypeInfo[]
			{
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.ANT_FE_C, "General ANT+ FE-C Trainer", new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT }, new dravivioAttribute[] { dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.ANT_FE_C_BCOOL, "BKOOL Trainer over ANT+ FE-C", new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT }, new dravivioAttribute[] { dravivioAttribute.Power}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.ANT_FE_C_ELITE, "ELITE Trainer over ANT+ FE-C", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT }, new dravivioAttribute[] { dravivioAttribute.Power}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.ANT_FE_C_BRARELIO, "BRARELIO Smart Trainer", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[] { dravivioAttribute.Power}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_Real_Trainer, "ELITE Real Trainer", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] {dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[] { dravivioAttribute.Power}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.KETTLER, "KETTLER Trainer", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.USB, dravivioDeviceConnectionInterface.WinBLE  }, new dravivioAttribute[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.HeartRate}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Cyclus2, "Cyclus2", new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.IP  }, new dravivioAttribute[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.HeartRate, dravivioAttribute.Cadence}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.SRM_TRAINER, "SRM Trainer", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[1], new dravivioAttribute[] { dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.HeartRate}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Ascent_Fluid, "Ascent Fluid", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Ascent_Magnetic_3_3, "Ascent Magnetic 3/3", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Beta_Air_Flow_Turbo_Trainer, "Beta Air Flow Turbo Trainer", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Blackbourne_trackStand_3_3, "Blackbourne trackStand 3/3", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_JetFluid, "TalroDor JetFluid", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_MAG_L1, "TalroDor MAG+ Resistance Level 1", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_MAG_L2, "TalroDor MAG+ Resistance Level 2", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_MAG_L3, "TalroDor MAG+ Resistance Level 3", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_MAG_L4, "TalroDor MAG+ Resistance Level 4", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_MAG_L5, "TalroDor MAG+ Resistance Level 5", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.TalroDor_Magneto, "TalroDor Magneto", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_SuperMagneto_Interval, "Talrodor SuperMagneto Interval", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_SuperMagneto_Mountain, "Talrodor SuperMagneto Mountain (hardest)", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_SuperMagneto_Road, "Talrodor SuperMagneto Road", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Talrodor_SuperMagneto_Spin, "Talrodor SuperMagneto Spin (easiest)", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.TalroDor_Wind, "Talrodor Wind", new dravivioDeviceConnectionInterface[]{ dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_fluid_crono_mag_elastogel, "Elite Fluid Crono Mag Elastogel", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE } , new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_fluid_elastogel, "Elite Fluid Elastogel", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_Power_Fluid, "Elite Power Fluid", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE}, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_Qubo_Fluid,  "Elite Qubo Fluid", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Elite_Travel_Fluid_yellow, "Elite Travel Fluid (yellow)", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Giant_Cycletron_fluid_comp, "Giant Cycletron Fluid Comp", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Graber_Mag_5_5, "Graber Mag 5/5", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.JetBlack_Mag_Turbo_3_3, "JetBlack Mag Turbo 3/3", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kinetic_Cyclone, "Kinetic Cyclone", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE}, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kinetic_Magnetic_Resistance_5, "Kinetic Magnetic Resistance 5", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE}, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kinetic_Road_Machine, "Kinetic Road Machine", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE}, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kinetic_RockAndRoll, "Kinetic Rock And Roll", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE}, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kinetic_InRide, "Kinetic InRide", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[1], new dravivioAttribute[] {dravivioAttribute.Speed, dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Lemond_Pro_Wind, "Lemond Pro Wind", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Minoura_B60_Non_remote_2_3, "Minoura B60 Non Remote 2/3", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Minoura_B60_Non_remote_3_3, "Minoura B60 Non Remote 3/3", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Schwinn_Mag_5_5, "Schwinn Mag 5/5", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Blue_Matic_4_10, "Brarelio Blue Matic 4/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Blue_Matic_8_10, "Brarelio Blue Matic 8/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Flow_Level_3, "Brarelio Flow Level 3", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Flow_Level_7, "Brarelio Flow Level 7", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Mag_blue_twist_3_7, "Brarelio Mag Blue Twist 3/7", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Mag_blue_twist_6_7, "Brarelio Mag Blue Twist 6/7", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Mag_CycleTrack_4_7, "Brarelio Mag CycleTrack 4/7", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Mag_CycleTrack_7_7, "Brarelio Mag CycleTrack 7/7", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Satory_4_10, "Brarelio Satory 4/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Satory_8_10, "Brarelio Satory 8/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Sirius_4_10, "Brarelio Sirius 4/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Brarelio_Sirius_8_10, "Brarelio Sirius 8/10", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Travel_Track_Comp_Fluid, "Travel Track Comp Fluid", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Travel_Track_Mag, "Travel Track Mag", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.UP_1_USA, "UP 1 USA", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.TalroDor_Fluid2, "TalroDor Fluid 2", new dravivioDeviceConnectionInterface[]{dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{dravivioAttribute.Speed}),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.IC400, "TalroDor IC400/410/420", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power, dravivioAttribute.Cadence }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.IC300, "TalroDor IC300", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT}, new dravivioAttribute[]{ dravivioAttribute.Power, dravivioAttribute.Cadence }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Phantom3, "TalroDor Phantom 3", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT}, new dravivioAttribute[]{ dravivioAttribute.Power, dravivioAttribute.Cadence }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Phantom5, "TalroDor Phantom 5", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power, dravivioAttribute.Cadence }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.PowerSync, "TalroDor PowerSync", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Hammer, "TalroDor Hammer", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Magnus, "TalroDor Magnus", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.PowerBeamPro, "TalroDor PowerBeam Pro", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.PowerMeter, "Power Meter", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Kickr_SNAP, "Wahoo KICKR SNAP", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.WahooKickr, "Wahoo KICKR", dravivioDeviceTrainerTypeCategory.Popular, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }, new dravivioAttribute[]{ dravivioAttribute.Power }),
				new dravivioDeviceTrainerTypeInfo(dravivioDeviceTrainerType.Mock, "Trainer Simulator", dravivioDeviceTrainerTypeCategory.Mock, new dravivioDeviceConnectionInterface[] { dravivioDeviceConnectionInterface.Unspecified }, new dravivioAttribute[]{ dravivioAttribute.Power, dravivioAttribute.Cadence, dravivioAttribute.Speed }),
			};
		}

		/// <summary>
		/// Returns the same array the static constructor built, not a copy. A caller that assigns
		/// into it therefore changes what GetInfo finds and what every other caller of TrainerTypes
		/// sees. Entries come back in declaration order, so any list built straight from this
		/// property shows them in table order.
		/// </summary>
		public static dravivioDeviceTrainerTypeInfo[] TrainerTypes { get { return _types; } }

		/// <summary>
		/// Lookup key compared by GetInfo; set only by the constructor.
		/// </summary>
		public dravivioDeviceTrainerType TrainerType { get; private set; }
		/// <summary>
		/// Display label taken verbatim from the table entry; no formatting or localisation is
		/// applied here.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Other for entries built through the four-argument constructor; Popular or Mock only when
		/// passed explicitly.
		/// </summary>
		public dravivioDeviceTrainerTypeCategory Category { get; private set; }
		/// <summary>
		/// Never null for instances built by these constructors, because a null argument is
		/// replaced by an empty array. It often holds more than one interface, for example ANT and
		/// WinBLE together on many table entries, so callers should not assume a single element.
		/// </summary>
		public dravivioDeviceConnectionInterface[] Interfaces { get; private set; }

		/// <summary>
		/// Scans the table with LINQ and returns the first entry whose TrainerType equals type.
		/// First() throws InvalidOperationException when nothing matches, so a type value with no
		/// table entry makes this call throw rather than return null. Callers that may pass such a
		/// value can search TrainerTypes themselves first. Example: GetInfo(Mock) returns the
		/// simulator entry, whose Category is Mock and whose Interfaces holds only Unspecified.
		/// </summary>
		public static dravivioDeviceTrainerTypeInfo GetInfo(dravivioDeviceTrainerType type)
		{
			// The search is a linear scan from the start of the table on every call, and no cache
			// is kept. The cost therefore grows with the number of entries, and entries near the
			// end, such as Mock, take the longest to find.
			return _types.Where(i => i.TrainerType == type).First();
		}


	}


}
