/*
 * Describes one wireless headset: fixed USB IDs, name, default color and brightness, two lighting
 * helpers, and a battery estimator that turns a reported voltage and charge status into a
 * percentage. The constructor loads the charge and discharge voltage-to-level tables through the
 * measurement reader, so the tables exist before any estimate is requested. OnConnectedOn,
 * OnDisconnectedOff and CalculateRemainingBatteryInPercent share the last level, the last status,
 * a lower floor and a stopwatch. Each estimate therefore depends on earlier calls and on
 * connection timing. Several device-interface methods here return fixed placeholder values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Gaming.API.Shared;
using Newtonsoft.Json;
using NLog;
using LightLocation = Gaming.API.Shared.LightLocation;

namespace Gaming.Device.Devices
{
    /// <summary>
    /// Aline headset AW988 for version Fenlario Headset
    /// </summary>
    public class AW988HeadsetVersionFenlario : IGamingDevice, IGamingDeviceInfo, IDeviceDefault
    {
        public IAfxLogic AFX10 { get; }
        public IAfx20Logic AFX20 { get; }

        public int Vid { get; }
        public int DonglePid { get; }
        public int HeadsetPid { get; }

        public string Name { get; }
        public string Description { get; }
        public string SerialNumber { get; }

        public LedColor DefaultColor { get; }
        public byte DefaultBrightness { get; }

        /// <summary>
        /// These names are passed to readMeasurements; with MeasurementFileReader they become
        /// charge.csv and discharge.csv in the reader's base path.
        /// </summary>
        public static string CHARGE_CURVE_NAME = "charge";
        public static string DISCHARGE_CURVE_NAME = "discharge";

        private readonly IMeasurementReader measurementReader;

        /** measurementReader may be null, calling initialize will then fail */
        public AW988HeadsetVersionFenlario(IMeasurementReader measurementReader)
        {
            // InitializeBatteryTables runs inside this constructor and calls the reader, so a null
            // reader already throws here, during construction.
            this.measurementReader = measurementReader;

            DonglePid = 0xA50A;
            HeadsetPid = 0xA50B;
            Vid = 0x0B0E;

            Name = "AW988";
            Description = "Cyberel Wireless Gaming Headset AW988";

            DefaultColor = new LedColor(0, 240, 240, 255);
            DefaultBrightness = 255;

            // Any exception from the reader leaves this constructor, and no device object is
            // created. With MeasurementFileReader this happens for a missing CSV file or one with
            // no valid rows.
            InitializeBatteryTables();

            // Name and Description are assigned above, so this line has to stay after them or the
            // helper would receive nulls.
            AFX10 = new AW988HeadsetVersionFenlarioAfx10(Name, Description);
            AFX20 = new AW988HeadsetVersionFenlarioAfx20();
        }

        /// <summary>
        /// Reads both curves from CSV files in the folder that holds the executing assembly.
        /// </summary>
        public AW988HeadsetVersionFenlario() : this(new MeasurementFileReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))) { }

        /// <summary>
        /// 0x33 is 0x11 | 0x22, the two zone bits that AW988HeadsetVersionFenlarioAfx20 maps zones
        /// 1 and 2 to.
        /// </summary>
        public byte AllZones { get; } = 0x33;

        private void InitializeBatteryTables()
        {
            chargeMeasurements = measurementReader.readMeasurements(CHARGE_CURVE_NAME);
            dischargeMeasurements =measurementReader.readMeasurements(DISCHARGE_CURVE_NAME);
        }

        /// <summary>
        /// Placeholder: no animation definition, brightness byte 0, and tempo conversions fixed at
        /// 0 and Normal.
        /// </summary>
        public IAnimationDefinition GetAnimationDefinition(AnimationType animationType)
        {
            return null;
        }

        public byte MapBrightnessLevel(BrightnessLevel brightnessLevel)
        {
            return 0;
        }


        public IGamingDevice Create()
        {
            // Uses the parameterless constructor, so the new instance always reads its curves from
            // files, whatever reader this instance was given.
            return new AW988HeadsetVersionFenlario();
        }

        public byte ConvertTempo(AnimationType animation, AnimationsTempo tempo)
        {
            return 0;
        }

        public AnimationsTempo ConvertTempo(AnimationType animation, byte tempo)
        {
            return AnimationsTempo.Normal;
        }

        private static NLog.Logger log = LogManager.GetLogger("AW988HeadsetVersionFenlario");

        /// <summary>
        /// Writes semicolon-separated trace rows of status, voltage, levels and timing for every
        /// connect, disconnect and battery estimate.
        /// </summary>
        private static NLog.Logger batteryPlotLogger = LogManager.GetLogger("BatteryPlot");
        private List<Measurement> chargeMeasurements;
        private List<Measurement> dischargeMeasurements;

        /// <summary>
        /// 0 means no level is known yet; several Full branches test for 0 to choose between a
        /// curve and the previous value.
        /// </summary>
        private int lastBatteryLevel;

        private BatteryStatus lastBatteryStatus;
        private int minChargeBatteryLevel;

        /// <summary>
        /// Counts both connect events and battery estimates; it appears only in the trace log.
        /// </summary>
        private int count;
        private long remainingWait;
        /// <summary>
        /// Stays stopped, with ElapsedMilliseconds 0, until the first OnConnectedOn or
        /// OnDisconnectedOff.
        /// </summary>
        private Stopwatch connectionStopwatch = new Stopwatch();

        public void OnConnectedOn()
        {
            count++;
            batteryPlotLogger.Info($"{lastBatteryLevel};{lastBatteryStatus};{connectionStopwatch.ElapsedMilliseconds} ;{count} ; ;Do OnConnectedOn");
            // State is cleared on the first connect, when the stopwatch is not running, or when
            // more than 33000 ms have passed since its last restart. Example: a disconnect
            // restarts the stopwatch; reconnecting 10 s later keeps the level and floor, while
            // reconnecting 40 s later resets them.
            if (connectionStopwatch.ElapsedMilliseconds > 33000 || !connectionStopwatch.IsRunning)
            {
                batteryPlotLogger.Info($"{lastBatteryLevel};{lastBatteryStatus};{connectionStopwatch.ElapsedMilliseconds} ; ; ;Do OnConnectedOn : reset values");
                connectionStopwatch.Restart();
                lastBatteryLevel = 0;
                lastBatteryStatus = BatteryStatus.NotCharging;
                minChargeBatteryLevel = 0;
            }
        }

        public void OnDisconnectedOff()
        {
            // Restarting on disconnect makes the next OnConnectedOn measure the gap since this
            // disconnect.
            connectionStopwatch.Restart();
            batteryPlotLogger.Info($"{lastBatteryLevel};{lastBatteryStatus};{connectionStopwatch.ElapsedMilliseconds} ; ; ;Do OnConnectedOff");
        }

        /// <summary>
        /// Smooths levels between calls using the last level, last status and the floor in
        /// minChargeBatteryLevel. The status names are used exactly as the device reports them.
        /// Full uses the charge curve and the floor, Charging always gives 100, NotCharging, Low and
        /// Empty use the discharge curve, and the rest give 0.
        /// </summary>
        public int CalculateRemainingBatteryInPercent(double batteryVoltageInVolt, BatteryStatus batteryStatus)
        {
            count++;
            batteryPlotLogger.Info($"{batteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{lastBatteryStatus};{count} ;{connectionStopwatch.ElapsedMilliseconds} ; ;Received value");

            int newLevel;
            switch (batteryStatus)
            {
                case BatteryStatus.NotCharging:
                case BatteryStatus.Empty:
                case BatteryStatus.Low:
                    {
                        // After a Full reading with a known level, the first non-charging reading
                        // keeps that level and makes it the floor instead of jumping to the
                        // discharge curve. The next reading sees the new status and uses the
                        // curve.
                        if (lastBatteryStatus == BatteryStatus.Full && lastBatteryLevel != 0)
                        {
                            batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{count} ; {connectionStopwatch.ElapsedMilliseconds};Ignored - last known value #1");
                            lastBatteryStatus = batteryStatus;
                            minChargeBatteryLevel = lastBatteryLevel;

                            newLevel = lastBatteryLevel;
                        }
                        else
                        {
                            // The floor follows the discharge curve here, so it can fall as well
                            // as rise.
                            newLevel = CalculateDischargeRemainingBatteryInPercent(batteryVoltageInVolt);

                            minChargeBatteryLevel = newLevel;
                            lastBatteryStatus = batteryStatus;
                        }
                    }
                    break;

                case BatteryStatus.Full:
                    {
                        // Stays 0 for Low or Empty with no known level; the floor check below then
                        // lifts it to minChargeBatteryLevel.
                        newLevel = 0;
                        switch (lastBatteryStatus)
                        {
                            case BatteryStatus.Low:
                            case BatteryStatus.Empty:
                                {
                                    if (lastBatteryLevel != 0)
                                    {
                                        batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{count}  ;{connectionStopwatch.ElapsedMilliseconds} ;Ignored - last known value  #2");
                                        lastBatteryStatus = batteryStatus;
                                        newLevel = lastBatteryLevel;
                                    }
                                }
                                break;

                            case BatteryStatus.Full:
                                {
                                    // Consecutive Full readings follow the charge curve, still
                                    // bounded below by the floor.
                                    newLevel = CalculateChargingRemainingBatteryInPercent(batteryVoltageInVolt);
                                    batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{count}  ;{connectionStopwatch.ElapsedMilliseconds} ;Based on chargning curve");
                                }
                                break;

                            // On startup and unplug!
                            case BatteryStatus.NotCharging:
                                {
                                    // With no known level, the charge-curve value is computed now.
                                    // If the stopwatch shows less than 33000 ms, the call sleeps
                                    // for the rest of that time, stores the value as the floor and
                                    // leaves newLevel at 0, so the floor check returns it.
                                    // Example: elapsed 5000 ms and a curve value of 62 give a
                                    // 28000 ms sleep, floor 62 and result 62. An unstarted
                                    // stopwatch reads 0, so the sleep is then the full 33000 ms.
                                    if (lastBatteryLevel == 0)
                                    {
                                        newLevel = CalculateChargingRemainingBatteryInPercent(batteryVoltageInVolt);
                                        batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{count}  ;{connectionStopwatch.ElapsedMilliseconds} ;Before wait");
                                        lastBatteryStatus = batteryStatus;
                                        if (connectionStopwatch.ElapsedMilliseconds < 33000)
                                        {
                                            remainingWait = 33000 - connectionStopwatch.ElapsedMilliseconds;
                                            Thread.Sleep((int)remainingWait);
                                            // If this value is risen, then it should be ignored
                                            minChargeBatteryLevel = newLevel;
                                            newLevel = lastBatteryLevel;
                                        }
                                    }
                                    else
                                    {
                                        newLevel = lastBatteryLevel;
                                    }
                                    batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{lastBatteryLevel};{count}  ;{connectionStopwatch.ElapsedMilliseconds} ;Based on chargning curve");
                                }
                                break;

                            case BatteryStatus.Charging:
                                {
                                    // Charging sets the level to 100, so a following Full keeps
                                    // 100. Only after a connect reset has set it back to 0 is the
                                    // discharge curve used and made the floor.
                                    if (lastBatteryLevel == 0)
                                    {
                                        newLevel = CalculateDischargeRemainingBatteryInPercent(batteryVoltageInVolt);
                                        minChargeBatteryLevel = newLevel;
                                    }
                                    else
                                    {
                                        newLevel = lastBatteryLevel;
                                    }
                                }
                                break;

                            default:
                                {
                                    // Any previous status not listed above, such as Unknown or
                                    // Error, throws.
                                    throw new ArgumentOutOfRangeException(nameof(lastBatteryStatus), batteryStatus, null);
                                }
                        }

                        // Floor check for every Full outcome. Example: a discharge reading set the
                        // floor to 40 and the charge curve now gives 35, so 40 is returned.
                        if (newLevel < minChargeBatteryLevel)
                        {
                            batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{minChargeBatteryLevel};;{count}  ;{connectionStopwatch.ElapsedMilliseconds} ; ;Ignored - smaller than last discharge value");

                            lastBatteryStatus = batteryStatus;
                            newLevel = minChargeBatteryLevel;
                        }
                    }
                    break;

                // Returns at once and skips the shared tail below; level and floor both become
                // 100.
                case BatteryStatus.Charging:
                    {
                        lastBatteryStatus = batteryStatus;
                        lastBatteryLevel = 100;
                        minChargeBatteryLevel = 100;
                        batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};100;{lastBatteryLevel};100; ;100;Charging complete");
                        return 100;
                    }

                // Returns 0 without changing any stored state, so the next valid reading is
                // compared with the values from before this one.
                case BatteryStatus.Unknown:
                case BatteryStatus.Error:
                    {
                        batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt}; ; ; ; ;Error");
                        return 0;
                    }

                default:
                    throw new ArgumentOutOfRangeException(nameof(batteryStatus), batteryStatus, null);
            }

            batteryPlotLogger.Info($"{batteryStatus};{lastBatteryStatus};{batteryVoltageInVolt};{newLevel};{lastBatteryLevel};{minChargeBatteryLevel};{connectionStopwatch.ElapsedMilliseconds};Normal");
            // The returned level and the reported status become the reference for the next call.
            lastBatteryLevel = newLevel;
            lastBatteryStatus = batteryStatus;
            return newLevel;
        }


        /// <summary>
        /// Expects a non-empty table sorted by rising voltage; an empty one makes First throw
        /// InvalidOperationException. Voltages at or beyond either end return that end's level.
        /// Otherwise the first point at or above vBat is interpolated with the point before it.
        /// Example: points (3.6 V, 10) and (3.8 V, 50) with vBat 3.7 give 30.
        /// </summary>
        private double EstimateBatteryLevel(double vBat, IList<Measurement> measurements)
        {
            if (vBat <= measurements.First().VBat)
            {
                return measurements.First().Level;
            }
            if (vBat >= measurements.Last().VBat)
            {
                return measurements.Last().Level;
            }
            for (var i = 0; i < measurements.Count; i++)
            {
                var upper = measurements[i];
                if (upper.VBat >= vBat)
                {
                    var lower = i > 0 ? measurements[i - 1] : upper;

                    return LinearInterpolate(vBat, upper.VBat, lower.VBat, upper.Level, lower.Level);
                }
            }
            // Reached only when every comparison fails, for example when vBat is NaN, which gives
            // 0.
            return 0;
        }

        /// <summary>
        /// x0 and y0 are the upper point, x1 and y1 the lower. Two points with equal voltage give
        /// the mean of their levels instead of a division by zero.
        /// </summary>
        private double LinearInterpolate(double x, double x0, double x1, double y0, double y1)
        {
            if (x1 - x0 == 0)
            {
                return (y0 + y1) / 2;
            }

            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        private int CalculateChargingRemainingBatteryInPercent(double batteryVoltageInVolt)
        {
            // Math.Round with 0 digits rounds halves to even: 62.5 becomes 62 and 63.5 becomes 64.
            return (int)Math.Round(EstimateBatteryLevel(batteryVoltageInVolt, chargeMeasurements), 0);
        }

        private int CalculateDischargeRemainingBatteryInPercent(double batteryVoltageInVolt)
        {
            return (int)Math.Round(EstimateBatteryLevel(batteryVoltageInVolt, dischargeMeasurements), 0);
        }

        /// <summary>
        /// True only when both curves are present and non-empty, which EstimateBatteryLevel needs
        /// for its First and Last calls.
        /// </summary>
        public bool HasMeasurements()
        {
            return (chargeMeasurements != null) &&
                   (chargeMeasurements.Count > 0) &&
                   (dischargeMeasurements != null) &&
                   (dischargeMeasurements.Count > 0);
        }
    }
}
