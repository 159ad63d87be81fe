/*
 * Simulates a sensor or trainer by generating attribute readings on a timer that starts 2 s after
 * construction and then fires every 250 ms. Each tick derives the connection status from the
 * info's Power, where a negative value means disconnected, and raises a change event when that
 * status differs from the last one seen. It then random-walks each supported attribute within
 * fixed bounds and records it. Non-trainer devices also raise one pedal-data packet per tick,
 * scaled to the target power. The same tick advances a timed roll-down calibration that
 * StartCommand starts, stops and queries.
 */
using alroVel.Device.Command;
using alroVel.Device.Contoller;
using alroVel.Device.PedalData;
using System;
using System.Collections.Generic;
using System.Threading;

namespace alroVel.Device.Mock
{
	public class dravivioDeviceMock : dravivioDevice, dravivioIPedalDataProvider
	{
		private Timer timer;

		/// <summary>
		/// Seeded from this instance's hash code, and shared by the tick, the pedal-data selection
		/// and the calibration timing.
		/// </summary>
		private readonly Random randomGenerator;


		/// <summary>
		/// SendPedalData indexes 0 to 8, so this list needs at least nine entries.
		/// </summary>
		private List<byte[]> pedalData;

		/// <summary>
		/// Holds the last generated value for each attribute, and each tick steps from these.
		/// PowerBalance starts at 50, in the middle of its 30–70 range. Every attribute in
		/// SupportedAttributes must have a key here, or the indexer throws.
		/// </summary>
		private Dictionary<dravivioAttribute, int> values = new Dictionary<dravivioAttribute, int>();

		/// <summary>
		/// Starts as Disconnected, so the first tick with a non-negative Power raises the
		/// connection event.
		/// </summary>
		private dravivioDeviceConnectionStatus lastStatus = dravivioDeviceConnectionStatus.Disconnected;

		public override dravivioDeviceMainType MainType
		{
			get
			{
				return dravivioDeviceMainType.Mock;
			}
		}

		public dravivioDeviceMock()
		{
			randomGenerator = new Random(GetHashCode());
			this.pedalData = dravivioDeviceMockPedalData.GetData();
			values.Add(dravivioAttribute.Power, 0);
			values.Add(dravivioAttribute.Cadence, 0);
			values.Add(dravivioAttribute.Speed, 0);
			values.Add(dravivioAttribute.HeartRate, 0);
			values.Add(dravivioAttribute.PowerBalance, 50);
			timer = new Timer(TimerCallback, null, 2000, 250);
		}

		public dravivioDeviceMock(dravivioDeviceMockInfo info)
			: this()
		{
			DeviceInfo = info;
		}

		public override dravivioDeviceConnectionStatus ConnectionStatus
		{
			get
			{
				// A negative Power simulates a disconnected device. Zero still reports Connected
				// but produces zero power, cadence and speed.
				if (DeviceMockInfo.Power < 0)
				{
					return dravivioDeviceConnectionStatus.Disconnected;
				}
				return dravivioDeviceConnectionStatus.Connected;
			}
		}

		private dravivioDeviceMockInfo DeviceMockInfo
		{
			get
			{
				return (dravivioDeviceMockInfo)DeviceInfo;
			}
		}

		public bool SupportPedalData
		{
			get
			{
				return !devInfo.IsTrainer;
			}
		}

		private void TimerCallback(object state)
		{

			// ConnectionStatus is read from the info on every call, so a Power change made
			// elsewhere shows up here on the next tick.
			if (lastStatus != ConnectionStatus)
			{
				lastStatus = ConnectionStatus;
				CallEvent(_ConnectionStatusChanged, this);
			}

			int infoPower = DeviceMockInfo.Power;
			bool isTrainer = devInfo.IsTrainer;
			// Disconnected ticks return before any reading or calibration step. Calibration phases
			// therefore do not advance until the device reconnects, although their wall-clock
			// elapsed time keeps counting.
			if (infoPower < 0)
			{
				return;
			}

			if (!isTrainer)
			{
				SendPedalData(infoPower);
			}
			foreach (dravivioAttribute item in devInfo.SupportedAttributes)
			{
				int value = values[item];
				switch (item)
				{
					case dravivioAttribute.Power:
						// Non-trainer power is kept halved in values: it is doubled here, stepped
						// and bounded, then halved again below. Example with Power 150 and a
						// stored 0: doubling gives 0, the step lands below 120 and is clamped to
						// 120, and halving stores and records 60. A trainer records the bounded
						// 120–180 value directly.
						if (!isTrainer)
						{
							value *= 2;
						}
						if (infoPower <= 0)
						{
							value = 0;
						}
						else
						{
							// Next(-10, 9) yields -10 through 8.
							value = InBounds(Math.Max(0, infoPower - 30), infoPower + 30, value + randomGenerator.Next(-10, 9));
						}
						if (!isTrainer)
						{
							value /= 2;
						}
						break;
					case dravivioAttribute.Cadence:
						if (infoPower <= 0)
						{
							value = 0;
						}
						else
						{
							// Cadence starts at 0, so the first connected tick clamps straight to
							// 100.
							value = InBounds(100, 150, value + randomGenerator.Next(-3, 4));
						}
						break;
					case dravivioAttribute.Speed:
						if (infoPower <= 0)
						{
							value = 0;
						}
						else
						{
							value = InBounds(3, 15, value + randomGenerator.Next(-2, 3));
						}
						break;
					case dravivioAttribute.HeartRate:
						// Heart rate ignores Power and is never zero. From its initial 0, the
						// first reading clamps to 70.
						value = InBounds(70, 210, value + randomGenerator.Next(-3, 4));
						break;
					case dravivioAttribute.PowerBalance:
						if (infoPower <= 0)
						{
							value = 50;
						}
						else
						{
							value = InBounds(30, 70, value + randomGenerator.Next(-3, 4));
						}
						break;
				}
				values[item] = value;
				// Trainers record at the simulator priority for the attribute, and other mock
				// devices record one above it.
				int priority = dravivioDevicePriorities.GetPriorityForReader(ReaderSource.Simulator, item);
				if (isTrainer)
				{
					RecordValue(item, value, priority);
				}
				else
				{
					RecordValue(item, value, priority + 1);
				}
			}
			// Calibration runs Init for initPhaseLenght seconds (5–9, drawn on start), then
			// Progress for 15 s, then Coast for coastTime seconds (5–9), and ends in Success or
			// Failed.
			if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init)
			{
				if (DateTime.Now.Subtract(calibrationStartTime).TotalSeconds > (double)initPhaseLenght)
				{
					calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress;
					// Marks the start of Progress, which GetRollDownCalibrationTimeToFinish counts
					// down from.
					calibrationInitTime = DateTime.Now;
				}
			}
			else if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
			{
				if (DateTime.Now.Subtract(calibrationInitTime).TotalSeconds > 15.0)
				{
					calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast;
					calibrationStartCoastTime = DateTime.Now;
					coastTime = randomGenerator.Next(5, 10);
				}
			}
			else if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast && DateTime.Now.Subtract(calibrationStartCoastTime).TotalSeconds > (double)coastTime)
			{
				// Next(1, 5) yields 1 to 4, so three of the four outcomes succeed.
				if (randomGenerator.Next(1, 5) != 1)
				{
					calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Success;
				}
				else
				{
					calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
				}
			}
		}

		private int InBounds(int min, int max, int val)
		{
			// Clamps val into [min, max]; for example (100, 150, 97) gives 100.
			return Math.Max(min, Math.Min(max, val));
		}

		private void SendPedalData(double infoPower)
		{
			// Picks one of the first nine packets at random.
			int index = randomGenerator.Next(0, 9);
			dravivioPedalDataPacket packet = dravivioPedalDataPacket.Parse(pedalData[index]);
			// Scales power linearly with the target; for example, Power 150 gives a factor of 0.5,
			// applied by wrapping both the tangential and radial coefficients.
			double koef = infoPower / 300.0;
			packet.TangentialPower = new dravivioPedalDataCoefficientsPacketScaled(packet.TangentialPower, koef);
			packet.RadialPower = new dravivioPedalDataCoefficientsPacketScaled(packet.RadialPower, koef);
			CallEvent(this._PedalDataRecieved, this, packet);
		}
		protected override void SetSupportedCommands()
		{
			base.SetSupportedCommands();
			List<dravivioDeviceCommandType> lst = new List<dravivioDeviceCommandType>();
			lst.Add(dravivioDeviceCommandType.StartRollDownCalibration);
			lst.Add(dravivioDeviceCommandType.StopRollDownCalibration);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationStatus);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationSpeed);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationType);
			lst.Add(dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime);
			lst.Add(dravivioDeviceCommandType.SetPower);
			lst.Add(dravivioDeviceCommandType.SetSlope);
			lst.Add(dravivioDeviceCommandType.GetResistanceControlType);
			lst.Add(dravivioDeviceCommandType.SetResistanceControlType);
			lst.Add(dravivioDeviceCommandType.SupportGearing);
			// supportedCommands ends up as exactly this list, whatever the base call assigned.
			supportedCommands = lst.ToArray();
		}

		private const float MOCK_CALIBRATION_REQUIRED_SPEED_KPH = 30f;

		private const float MOCK_CALIBRATION_REQUIRED_TIME = 10f;

		private DateTime calibrationInitTime = DateTime.MinValue;

		private DateTime calibrationStartTime = DateTime.MinValue;

		private DateTime calibrationStartCoastTime = DateTime.MinValue;

		/// <summary>
		/// Init-phase length in seconds, redrawn on each accepted start.
		/// </summary>
		private int initPhaseLenght = 10;

		private int coastTime = 10;

		/// <summary>
		/// Holds the default enum value until the first start. StartRollDownCalibration accepts any
		/// state other than Init, Progress or Coast.
		/// </summary>
		private dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus calibrationStatus;

		private dravivioDeviceTrainerControlMode resistanceMode;


		public event EventHandler<dravivioPedalDataPacket> PedalDataRecieved
		{
			add { _PedalDataRecieved += value; }
			remove { _PedalDataRecieved -= value; }
		}
		protected dravivioWeakEvent<EventHandler<dravivioPedalDataPacket>> _PedalDataRecieved;

		public override bool StartCommand(dravivioDeviceCommand cmd)
		{
			// Commands the base rejects are not handled here.
			if (!base.StartCommand(cmd))
			{
				return false;
			}
			switch (cmd.CommandType)
			{
				case dravivioDeviceCommandType.SetPower:
					// A missing parameter returns false without finishing the command. Any other
					// value is accepted and ignored.
					if (cmd.Parameter == null)
					{
						return false;
					}
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;
				case dravivioDeviceCommandType.SetSlope:
					if (cmd.Parameter == null)
					{
						return false;
					}
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;
				case dravivioDeviceCommandType.GetResistanceControlType:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, resistanceMode));
					break;
				case dravivioDeviceCommandType.SetResistanceControlType:
					if (cmd.Parameter == null)
					{
						return false;
					}
					// Throws InvalidCastException if the parameter is not a
					// dravivioDeviceTrainerControlMode.
					resistanceMode = (dravivioDeviceTrainerControlMode)cmd.Parameter;
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationRequiredSpeed:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 8.333334f));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationTimeToFinish:
				{
					// Before Progress begins, calibrationInitTime is MinValue and the full 10 s is
					// reported. After that the result is 10 minus the elapsed seconds, floored at
					// 0; for example, 4 s into Progress gives 6.
					double result = 10.0;
					if (calibrationInitTime != DateTime.MinValue)
					{
						result = Math.Max(0.0, 10.0 - DateTime.Now.Subtract(calibrationInitTime).TotalSeconds);
					}
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)result));
					break;
				}
				case dravivioDeviceCommandType.GetRollDownCalibrationStatus:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus>(true, calibrationStatus));
					break;
				case dravivioDeviceCommandType.StartRollDownCalibration:
					if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
					{
						FinishCommandWithFailResult(cmd, "calibration is in progress already");
						break;
					}
					// Clears the previous run's timestamps so the time-to-finish query reports the
					// full 10 s until Progress begins again.
					calibrationInitTime = DateTime.MinValue;
					calibrationStartTime = DateTime.Now;
					calibrationStartCoastTime = DateTime.MinValue;
					initPhaseLenght = randomGenerator.Next(5, 10);
					calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init;
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					break;
				case dravivioDeviceCommandType.StopRollDownCalibration:
					if (calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Coast || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Init || calibrationStatus == dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Progress)
					{
						// A stop during any running phase ends as Failed, while the stop command
						// itself reports success.
						calibrationStatus = dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationStatus.Calibration_Failed;
						FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
					}
					else
					{
						FinishCommandWithFailResult(cmd, "calibration is not running");
					}
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationRequiredTime:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 10f));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationSpeed:
				{
					dravivioDeviceAttributeValue currectValueByAttribute = GetCurrectValueByAttribute(dravivioAttribute.Speed);
					// With no current speed reading, 0 is reported.
					if (currectValueByAttribute == null)
					{
						FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 0f));
					}
					else
					{
						FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)currectValueByAttribute.Value));
					}
					break;
				}
				case dravivioDeviceCommandType.SupportGearing:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationType:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType>(true, dravivioDeviceRollDownCalibrationController.dravivioDeviceRollDownCalibrationType.KeepSpeed));
					break;
				case dravivioDeviceCommandType.GetRollDownCalibrationRollDownTime:
					FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, 11.1f));
					break;
			}
			// Every command that passed the base check returns true, except for the null-parameter
			// cases above.
			return true;
		}
	}
}
