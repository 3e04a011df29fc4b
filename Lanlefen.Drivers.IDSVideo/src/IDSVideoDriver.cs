/*
 * Drives a uEye camera through the uEye native functions, turning each native return code into a
 * DriverException via Check. Connect opens the camera and runs Prepare. Prepare resets the camera,
 * sets RGB24 capture into one allocated image buffer, reads the frame-rate, exposure and gain
 * ranges, writes starting values and then builds one SettingChanger per adjustable setting.
 * Setters only record a target value. FetchNewImage, called once per frame, applies pending
 * targets before and after is_FreezeVideo and counts down each changer's busy frames. When every
 * changer is idle, it completes the IAsyncResult that ApplyPreset returned. Capture failures are
 * retried with counters: repeated transfer errors step the pixel clock down, timeouts are
 * tolerated during an allowed lag, and persistent failures throw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;
using log4net;

namespace Lanlefen.Drivers
{
    public class IDSVideoDriver : IVideoDriver, IConnectableDriver, IFrameRateReporter
    {
        #region Setter helper classes

        /// <summary>
        /// Non-generic view of a SettingChanger, so the driver can keep all changers in one array
        /// and drive them the same way: Apply before and after a capture, NextFrame once per
        /// captured frame, and Cancel(true) on deactivation.
        /// </summary>
        private interface ISettingChanger
        {
            void Apply();

            /// <summary>
            /// Returns true once the changer is idle, which includes the case where nothing was
            /// pending.
            /// </summary>
            bool NextFrame();

            /// <summary>
            /// With synchBack true, a changer that is still counting down reports its value back at
            /// once instead of on the next frame.
            /// </summary>
            void Cancel(bool synchBack = false);
        }

        private enum SettingKey
        {
            AutoExposure,
            Exposure,
            AutoGain,
            Gain,
            GainBoost,
            MirrorMode,
            Gamma
        }

        /// <summary>
        ///     uses three states
        /// </summary>
        /// <remarks>
        ///     the setter method is thread safe
        /// </remarks>
        private class SettingChanger<T> : ISettingChanger where T : struct
        {
            #region busy frames

            /// <summary>
            /// Number of NextFrame calls after a hardware write before the value is reported back
            /// and the changer goes idle; the auto gain changer is built with the longer count in
            /// InitSettingHelpers.
            /// </summary>
            public const int BUSY_FRAMES = 3;
            public const int BUSY_FRAMES_AUTO_GAIN = 5;

            #endregion

            #region state

            /// <summary>
            /// Lifecycle as driven by the code: SetTargetValue moves to Prepared, Apply moves to
            /// Applied (or straight back to Idle when nothing changes), and NextFrame returns to
            /// Idle when the countdown runs out; Cancel can also return to Idle.
            /// </summary>
            private enum SetterState
            {
                Idle,
                Prepared,
                Applied,
                Completed
            }

            #endregion

            #region parameters

            /// <summary>
            /// applySetting is one of the driver's DoSet… methods that writes to the camera;
            /// syncCallback pushes a value back into the matching IDSVideoSettings entry.
            /// </summary>
            private readonly Action<T> applySetting;
            private readonly Action<T> syncCallback;
            private readonly int expectedFrameCount;

            #endregion

            #region status variables

            /// <summary>
            /// All status fields are read and written only under settingSync, so setters on other
            /// threads cannot interleave with Apply and NextFrame on the capture thread.
            /// </summary>
            private SetterState state;
            private T targetValue;
            /// <summary>
            /// Last value written to the camera, seeded from the constructor's initialValue; Apply
            /// compares targets against it.
            /// </summary>
            private T appliedValue;
            private int remainingFrames;
            /// <summary>
            /// Set by Cancel so that the next Apply writes the target to the camera even when it
            /// equals appliedValue.
            /// </summary>
            private bool cancelled;

            #endregion

            #region public methods

            /// <summary>
            /// True from SetTargetValue until the countdown or a cancel returns to Idle;
            /// DoSetAutoExposure and DoSetAutoGain check it so that they do not overwrite a value
            /// the user has queued.
            /// </summary>
            public bool IsRunning
            {
                get { return state != SetterState.Idle; }
            }

            #endregion

            #region constructor

            /// <summary>
            /// initialValue must be the value the camera currently holds, otherwise the equality
            /// shortcut in Apply would skip a needed write or make a needless one.
            /// </summary>
            public SettingChanger(Action<T> applySetting, Action<T> syncCallback,
                T initialValue, int expectedFrameCount = BUSY_FRAMES)
            {
                this.applySetting = applySetting;
                this.syncCallback = syncCallback;
                this.expectedFrameCount = expectedFrameCount;
                appliedValue = initialValue;
            }

            #endregion

            #region set

            private readonly object settingSync = new object();

            /// <summary>
            /// Last write wins: a second call before Apply replaces the first target. A call during
            /// an Applied countdown drops back to Prepared, so the next Apply writes again and
            /// restarts the count.
            /// </summary>
            public void SetTargetValue(T value)
            {
                lock (settingSync)
                {
                    targetValue = value;
                    state = SetterState.Prepared;
                }
            }

            #endregion

            #region apply

            public void Apply()
            {
                lock (settingSync)
                {
                    // Only a Prepared changer acts, so FetchNewImage can call Apply twice per
                    // frame without writing twice.
                    if (state != SetterState.Prepared)
                    {
                        return;
                    }

                    // The target equals what the camera already has, so no hardware call is made
                    // and the value is reported back at once. Example: appliedValue 50, target 50
                    // gives syncCallback(50) and Idle in the same call.
                    if (!cancelled && comparer.Compare(appliedValue, targetValue) == 0)
                    {
                        remainingFrames = 0;
                        syncCallback(appliedValue);
                        state = SetterState.Idle;
                        return;
                    }

                    // The countdown starts before the write, so NextFrame counts frames captured
                    // after this Apply.
                    remainingFrames = expectedFrameCount;
                    applySetting(targetValue);
                    appliedValue = targetValue;
                    // A forced rewrite after Cancel happens once; later equal targets take the
                    // shortcut again.
                    cancelled = false;
                    state = SetterState.Applied;
                }
            }

            /// <summary>
            /// Orders T values for the equality check in Apply; Time values are compared through
            /// their CompareTo, which DoSetAutoExposure also uses.
            /// </summary>
            private readonly IComparer<T> comparer = Comparer<T>.Default;

            #endregion

            #region count down of frames

            /// <summary>
            /// Trace with expectedFrameCount 3: after Apply, the first and second calls leave 2 and
            /// 1 frames and return false; the third reaches 0, reports appliedValue and returns
            /// true. A Prepared changer also returns false until Apply runs.
            /// </summary>
            public bool NextFrame()
            {
                lock (settingSync)
                {
                    if (state == SetterState.Applied)
                    {
                        if (--remainingFrames <= 0)
                        {
                            syncCallback(appliedValue);
                            state = SetterState.Idle;
                        }
                    }

                    return state == SetterState.Idle;
                }
            }

            #endregion

            #region cancel

            /// <summary>
            /// The pending target is reset to the applied value in every state. Prepared: reports
            /// back and goes idle now. Applied without synchBack: stays Applied with 0 frames left,
            /// so the next NextFrame drops to -1 and reports back. Applied with synchBack: reports
            /// back now. Idle: only marks cancelled, so the next Apply rewrites even an equal
            /// target.
            /// </summary>
            public void Cancel(bool synchBack = false)
            {
                lock (settingSync)
                {
                    targetValue = appliedValue;
                    remainingFrames = 0;
                    cancelled = true;

                    if (state == SetterState.Prepared)
                    {
                        syncCallback(appliedValue);
                        state = SetterState.Idle;
                        return;
                    }

                    if (synchBack)
                    {
                        syncCallback(appliedValue);
                        state = SetterState.Idle;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// IAsyncResult handed out by ApplyPreset; it is completed by setting IsCompleted, which
        /// also sets the ManualResetEvent that waiters block on.
        /// </summary>
        private class SettingResult : IAsyncResult
        {
            private bool isCompleted;
            private ManualResetEvent waitHandle;

            public SettingResult()
            {
                waitHandle = new ManualResetEvent(false);
            }

            public object AsyncState { get; set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return waitHandle; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted
            {
                get { return isCompleted; }
                // Setting false does not reset the event, so a completed result stays signalled
                // for waiters.
                set
                {
                    isCompleted = value;
                    if (isCompleted)
                    {
                        waitHandle.Set();
                    }
                }
            }
        }

        #endregion

        #region setter methods

        /// <summary>
        /// The numeric values matter because DoSetGainBoost casts OnOff to int for is_SetGainBoost.
        /// </summary>
        [Flags] internal enum OnOff
        {
            Enabled = 1,
            Disabled = 0
        }

        /// <summary>
        /// Enabling cancels a queued manual exposure so it is not written after auto shutter is
        /// switched on; the cancelled changer reports the exposure it last applied.
        /// </summary>
        internal void SetAutoExposure(OnOff state)
        {
            if (state == OnOff.Enabled)
            {
                exposureChanger.Cancel();
            }

            autoExposureChanger.SetTargetValue(state);
        }

        /// <summary>
        /// Only acts when the sensor reports a global shutter (bGlobShutter); otherwise it only
        /// warns, and AutoExposure keeps its old value.
        /// </summary>
        private void DoSetAutoExposure(OnOff state)
        {
            double value = 0;
            double dummy = 0;

            if (sensorInfo.bGlobShutter)
            {
                if (state == OnOff.Enabled)
                {
                    value = 1;
                    logger.Debug("Enabling auto exposure");
                    // Auto shutter starts from the exposure captured when it was last disabled if
                    // that is at most 100 ms, otherwise from 100 ms, coerced into ExposureRange.
                    // Example: current 250 ms with no earlier value gives 100 ms. The exposure is
                    // only ever lowered here, never raised.
                    Time newExposureTime = lastAutoExposure != null && lastAutoExposure.Value.ToMilliseconds() <= 100
                        ? ExposureRange.Coerce(lastAutoExposure.Value)
                        : ExposureRange.Coerce(Time.FromMilliseconds(100));
                    if (newExposureTime.CompareTo(Exposure) < 0)
                    {
                        DoSetExposure(newExposureTime);
                    }
                    logger.Debug("Updating auto exposure to " + value);
                    Check(uEye.is_SetAutoParameter(cameraHandle, ENABLE_AUTO_SHUTTER, ref value, ref dummy));
                }
                else
                {
                    value = 0;
                    logger.Debug("Disabling auto exposure");
                    // The exposure the auto shutter reached is read before turning it off, so
                    // manual mode continues from it and the next enable can start from it.
                    Time exposureTime = GetExposure();
                    lastAutoExposure = exposureTime;
                    logger.Debug("Updating auto exposure to " + value);
                    Check(uEye.is_SetAutoParameter(cameraHandle, ENABLE_AUTO_SHUTTER, ref value, ref dummy));

                    // Ranges are read again after switching the mode, and the settings object
                    // refreshes its exposure range.
                    LoadExposureRanges();
                    if (settings != null)
                    {
                        // When a manual exposure is queued, the stored Exposure and the settings
                        // value are left alone so the user's pending value is not replaced by the
                        // one the auto shutter reached.
                        if (!exposureChanger.IsRunning)
                        {
                            Exposure = exposureTime;
                            settings.ExposureTime.SynchFromExtern(Exposure);
                        }
                        settings.UpdateExposureRange();
                    }
                }

                AutoExposure = state;
            }
            else
            {
                logger.Warn("Auto exposure not supported");
            }
        }

        /// <summary>
        /// Mirrors SetAutoExposure: enabling drops any queued manual gain.
        /// </summary>
        internal void SetAutoGain(OnOff state)
        {
            if (state == OnOff.Enabled)
            {
                gainChanger.Cancel();
            }

            autoGainChanger.SetTargetValue(state);
        }

        /// <summary>
        /// Only acts when the sensor reports a master gain (bMasterGain); otherwise AutoGain keeps
        /// its old value.
        /// </summary>
        private void DoSetAutoGain(OnOff state)
        {
            double value = 0;
            double dummy = 0;
            if (sensorInfo.bMasterGain)
            {
                if (state == OnOff.Enabled)
                {
                    value = 1;
                    logger.Debug("Enabling auto gain");
                    Check(uEye.is_SetAutoParameter(cameraHandle, ENABLE_AUTO_GAIN, ref value, ref dummy));
                }
                else
                {
                    value = 0;
                    logger.Debug("Disabling auto gain");
                    // The gain reached by auto gain is read before it is switched off, so manual
                    // gain resumes from that level.
                    Gain = uEye.is_SetHardwareGain(cameraHandle, GET_MASTER_GAIN, ANY, ANY, ANY);
                    Check(uEye.is_SetAutoParameter(cameraHandle, ENABLE_AUTO_GAIN, ref value, ref dummy));

                    if (settings != null && !gainChanger.IsRunning)
                    {
                        settings.Gain.SynchFromExtern(Gain);
                    }
                }

                AutoGain = state;
            }
            else
            {
                logger.Debug("Auto gain not supported");
            }
        }

        internal void SetGainBoost(OnOff gainBoost)
        {
            gainBoostChanger.SetTargetValue(gainBoost);
        }

        /// <summary>
        /// Queries gain boost support first; unsupported cameras only log, and GainBoost keeps its
        /// previous value.
        /// </summary>
        private void DoSetGainBoost(OnOff gainBoost)
        {
            if (uEye.is_SetGainBoost(cameraHandle, GET_SUPPORTED_GAINBOOST) == GAINBOOST_SUPPORTED)
            {
                logger.Debug("Gain boost " + gainBoost);
                Check(uEye.is_SetGainBoost(cameraHandle, (int) gainBoost));
                GainBoost = gainBoost;
            }
            else
            {
                logger.Debug("Gain boost not supported");
            }
        }

        /// <summary>
        /// While a preset loads, out-of-range values are clamped; otherwise EnsureIsWithinRange
        /// checks them. Example: with GainRange 0..100, a preset gain of 120 becomes 100.
        /// </summary>
        internal void SetGain(int newGain)
        {
            if (loadingPresets)
            {
                newGain = GainRange.Coerce(newGain);
            }
            else
            {
                GainRange.EnsureIsWithinRange(newGain);
            }

            gainChanger.SetTargetValue(newGain);
        }

        /// <summary>
        /// The range is checked again at write time. The gain goes in as master gain with ANY for
        /// the three other parameters.
        /// </summary>
        private void DoSetGain(int newGain)
        {
            GainRange.EnsureIsWithinRange(newGain);
            logger.Debug("Set gain to" + newGain);
            Check(uEye.is_SetHardwareGain(cameraHandle, newGain, ANY, ANY, ANY));
        }

        internal void SetGamma(int newGamma)
        {
            gammaChanger.SetTargetValue(newGamma);
        }

        /// <summary>
        /// is_Gamma takes the value by reference together with its byte size.
        /// </summary>
        private void DoSetGamma(int newGamma)
        {
            logger.Debug("Setting gamma to " + newGamma);
            Check(uEye.is_Gamma(cameraHandle, GAMMA_CMD_SET,
                ref newGamma, Marshal.SizeOf(typeof (int))));
        }

        /// <summary>
        /// Same clamping rule as SetGain. Example: a preset exposure above ExposureRange.Max is
        /// reduced to the maximum.
        /// </summary>
        internal void SetExposure(Time newExposure)
        {
            if (loadingPresets)
            {
                newExposure = ExposureRange.Coerce(newExposure);
            }
            else
            {
                ExposureRange.EnsureIsWithinRange(newExposure);
            }

            exposureChanger.SetTargetValue(newExposure);
        }

        /// <summary>
        /// The short range runs from the camera's minimum to one frame period at the lowest frame
        /// rate, in whole milliseconds. Example: FrameRateRange.Min 3 fps gives floor(333.3) = 333
        /// ms. With long exposure support, ExposureRange spans the short minimum to the long
        /// maximum; otherwise it equals the short range, and ExtExposureRange keeps its earlier
        /// value.
        /// </summary>
        private void LoadExposureRanges()
        {
            Range<Time> shortExposureRange = GetExposureRange();

            ShortExposureRange = new Range<Time>(shortExposureRange.Min,
                Time.FromMilliseconds(Math.Floor(1000/FrameRateRange.Min)));

            Range<Time> extRange;
            if (TryGetExtExposureRange(out extRange))
            {
                ExtExposureRange = extRange;
                ExposureRange = new Range<Time>(ShortExposureRange.Min, ExtExposureRange.Max);
            }
            else
            {
                ExposureRange = ShortExposureRange;
            }
        }

        /// <summary>
        /// The starting values of min and max are overwritten by the driver through the ref
        /// arguments.
        /// </summary>
        private Range<Time> GetExposureRange()
        {
            double min = 10;
            double max = 1000;
            int sizeOfDouble = sizeof (double);
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_RANGE_MIN,
                ref min, sizeOfDouble));
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_RANGE_MAX,
                ref max, sizeOfDouble));

            return new Range<Time>(Time.FromMilliseconds(min), Time.FromMilliseconds(max));
        }

        private Time GetExposure()
        {
            int sizeOfDouble = sizeof (double);
            double exposure = 0;
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET,
                ref exposure, sizeOfDouble)
                );
            return Time.FromMilliseconds(exposure);
        }

        /// <summary>
        /// Long exposure is offered only when the EXPOSURE_CAP_LONG_EXPOSURE bit is set in the
        /// capability flags.
        /// </summary>
        private bool TryGetExtExposureRange(out Range<Time> extRange)
        {
            int supportFlags = 0;
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_CAPS,
                    ref supportFlags, sizeof (UInt32)));
            if ((supportFlags & EXPOSURE_CAP_LONG_EXPOSURE) > 0)
            {
                extRange = GetExtExposureRange();
                return true;
            }
            else
            {
                extRange = default(Range<Time>);
                return false;
            }
        }

        private Range<Time> GetExtExposureRange()
        {
            int sizeOfDouble = sizeof (double);
            double min = 0;
            double max = 0;
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_LONG_RANGE_MIN,
                ref min, sizeOfDouble));
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_LONG_RANGE_MAX,
                ref max, sizeOfDouble));
            return new Range<Time>(Time.FromMilliseconds(min), Time.FromMilliseconds(max));
        }

        /// <summary>
        /// Reads the current enable state first and returns without a write when it already
        /// matches.
        /// </summary>
        private void SetLongExposure(bool enable)
        {
            int supportFlags = 0;
            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_GET_LONG_EXPOSURE_ENABLE,
                ref supportFlags, sizeof (UInt32)));

            int newValue = enable ? 1 : 0;
            if (newValue == supportFlags)
            {
                return;
            }

            Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_SET_LONG_EXPOSURE_ENABLE,
                ref newValue, sizeof(UInt32)));
        }

        /// <summary>
        /// Short exposures switch long exposure off and change the frame rate. Exposures that fall
        /// only within the extended range switch long exposure on and leave the frame rate as it
        /// is. The short range is tried first, so a value in both ranges uses short mode.
        /// </summary>
        private void DoSetExposure(Time newExposure)
        {
            int sizeOfDouble = sizeof (double);

            if (ShortExposureRange.IsWithinRange(newExposure))
            {
                double currentFrameRate;
                // The frame rate from before the change is kept to work out allowedLag below.
                Check(uEye.is_GetFramesPerSecond(cameraHandle, out currentFrameRate));

                SetLongExposure(false);
                double exposureMs = newExposure.ToMilliseconds();
                // Frame rate is chosen so the exposure fills 90% of the frame period, then coerced
                // to FrameRateRange. Example: 20 ms gives a period of 0.020/0.9 s, so 0.9/0.020 = 45
                // fps before coercion.
                double newFrameRate = FrameRateRange.Coerce(0.9/newExposure.ToSeconds());
                double reportedFrameRate;
                // The frame rate is written before the exposure, so the frame period already has
                // room for it.
                Check(uEye.is_SetFrameRate(cameraHandle, newFrameRate, out reportedFrameRate));
                logger.Debug("Setting frame rate to " + newFrameRate + ". Driver reported back " + reportedFrameRate);
                logger.Debug("Setting exposure to " + exposureMs + "ms");
                Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_SET, ref exposureMs, sizeOfDouble));
                // exposureMs is passed by reference, and the value left in it after the call is
                // what gets stored.
                Exposure = Time.FromMilliseconds(exposureMs);

                // When the frame rate goes up, FetchNewImage tolerates timeouts for two frame
                // periods at the old rate. Example: old 10 fps gives ceil(100) = 100 ms and
                // allowedLag 200. An old rate of 0 gives a lag of 0, which still excuses one
                // timeout.
                if (currentFrameRate < reportedFrameRate)
                {
                    int frameTimeMs = 0;
                    if (currentFrameRate > 0)
                    {
                        frameTimeMs = (int) Math.Ceiling(1/currentFrameRate*1000);
                    }
                    allowedLag = 2*frameTimeMs;
                }
            }
            else if (ExtExposureRange.IsWithinRange(newExposure))
            {
                SetLongExposure(true);
                double exposureMs = newExposure.ToMilliseconds();
                logger.Debug("Setting long exposure to " + exposureMs + "ms");
                Check(uEye.is_Exposure(cameraHandle, EXPOSURE_CMD_SET, ref exposureMs, sizeOfDouble));
                Exposure = Time.FromMilliseconds(exposureMs);
            }
            else
            {
                // Reached when the value lies in neither range, for example above the short
                // maximum when the camera has no long exposure.
                throw new ArgumentOutOfRangeException("newExposure");
            }
        }

        /// <summary>
        /// is_GetFrameTimeRange reports frame times in seconds, so the bounds are inverted.
        /// Example: 0.02..0.5 s gives 2..50 fps. The starting values are overwritten by the driver.
        /// </summary>
        private Range<double> GetFrameRateRange()
        {
            double min = 10.0;
            double max = 50.0;
            double interval = 1.0;
            Check(uEye.is_GetFrameTimeRange(cameraHandle, ref min, ref max, ref interval));
            return new Range<double>(1/max, 1/min);
        }

        /// <summary>
        /// On colour sensors, the camera's default red, green and blue gains are read back and
        /// written in one call with ANY as master gain.
        /// </summary>
        private void SetColorGainsDefault()
        {
            if (sensorInfo.nColorMode != COLORMODE_MONOCHROME)
            {
                int masterGain = ANY;
                int defaultRed = uEye.is_SetHardwareGain(cameraHandle, GET_DEFAULT_RED, ANY, ANY, ANY);
                int defaultGreen = uEye.is_SetHardwareGain(cameraHandle, GET_DEFAULT_GREEN, ANY, ANY, ANY);
                int defaultBlue = uEye.is_SetHardwareGain(cameraHandle, GET_DEFAULT_BLUE, ANY, ANY, ANY);

                logger.Debug("Set default color gains");
                Check(uEye.is_SetHardwareGain(cameraHandle, masterGain, defaultRed, defaultGreen, defaultBlue));
                logger.Debug("Red/Green/Blue gain values set to camera default: "
                             + defaultRed + "/" + defaultGreen + "/" + defaultBlue);
            }
            else
            {
                logger.Debug("Camera is monochrome, color gains not adjusted.");
            }
        }

        private void SetDefaultValues()
        {
            logger.Debug("Set default parameters (resolution, speed, color gains)");
            Check(uEye.is_ResetToDefault(cameraHandle));
        }

        #endregion

        #region const field

        internal const string ExceptionDriverName = "IDS Camera Driver";

        #endregion

        #region recommended values

        /// <summary>
        /// IS_DEFAULT_GAMMA is both the gamma Prepare writes and the starting value of
        /// gammaChanger, so the two must stay equal.
        /// </summary>
        internal const int IS_DEFAULT_GAMMA = 100;
        private const int INITIAL_EXPOSURE_MS = 100;
        /// <summary>
        /// Step size in milliseconds used to sleep through allowedLag after timeouts.
        /// </summary>
        private const int LAG_CHECK_INTERVAL = 100;

        #endregion

        #region uEye constants

        /// <summary>
        /// Command and status codes passed straight to the native uEye calls; their values must
        /// match what the library expects.
        /// </summary>
        private const int IS_SUCCESS = 0;
        private const int IS_NO_SUCCESS = -1;
        private const int IS_CAPTURE_STATUS = 3;
        private const int IS_TIMED_OUT = 122;
        private const int IS_TRANSFER_ERROR = 178;

        private const int ANY = -1;
        private const int USE_DEVICE_ID = 32768;
        private const int FREEZE_WAIT = 1;

        private const int ENABLE_AUTO_GAIN = 34816;
        private const int ENABLE_AUTO_SHUTTER = 34818;

        private const int GET_MASTER_GAIN = 32768;
        private const int GET_DEFAULT_RED = 32773;
        private const int GET_DEFAULT_GREEN = 32774;
        private const int GET_DEFAULT_BLUE = 32775;

        private const int GET_SUPPORTED_GAINBOOST = 2;
        private const int GAINBOOST_SUPPORTED = 1;

        private const uint GAMMA_CMD_SET = 1;

        private const int EXPOSURE_CMD_GET_CAPS = 1;
        private const int EXPOSURE_CMD_GET_RANGE_MIN = 3;
        private const int EXPOSURE_CMD_GET_RANGE_MAX = 4;
        private const int EXPOSURE_CMD_GET = 7;
        private const int EXPOSURE_CMD_SET = 12;
        private const int EXPOSURE_CMD_GET_LONG_RANGE_MIN = 13;
        private const int EXPOSURE_CMD_GET_LONG_RANGE_MAX = 14;
        private const int EXPOSURE_CMD_GET_LONG_EXPOSURE_ENABLE = 17;
        private const int EXPOSURE_CMD_SET_LONG_EXPOSURE_ENABLE = 18;
        private const int EXPOSURE_CAP_LONG_EXPOSURE = 4;

        private const int COLORMODE_MONOCHROME = 1;
        private const int CM_RGB8_PACKED = 129;
        private const int SET_DM_DIB = 1;
        private const int SET_TRIGGER_OFF = 0;

        private const uint PIXELCLOCK_CMD_GET_NUMBER = 1;
        private const uint PIXELCLOCK_CMD_GET_LIST = 2;
        private const uint PIXELCLOCK_CMD_GET = 5;
        private const uint PIXELCLOCK_CMD_SET = 6;

        private const int CAMERA_STATUS_LAST_CAPTURE_ERROR = 21;
        private const int CAMERA_STATUS_FIFO_OVERRUN = 1;
        private const uint CAMERA_STATUS_GET = 32768;

        private const uint CAPTURE_STATUS_CMD_RESET = 1;
        private const uint CAPTURE_STATUS_CMD_GET = 2;

        private const uint DEVICE_FEATURE_CMD_GET_SUPPORTED_FEATURES = 1;
        private const uint DEVICE_FEATURE_CMD_GET_DEVICE_TEMPERATURE = 45;
        private const uint DEVICE_FEATURE_CMD_GET_TEMPERATURE_STATUS = 89;
        private const uint SUPPORTED_FEATURE_DEVICE_TEMPERATURE = 8192;
        private const uint SUPPORTED_FEATURE_TEMPERATURE_STATUS = 8388608;
        private const uint TEMPERATURE_STATUS_NORMAL = 0;
        private const uint TEMPERATURE_STATUS_WARNING = 1;
        private const uint TEMPERATURE_STATUS_CRITICAL = 2;

        #endregion

        #region fields

        /// <summary>
        /// Exposure that auto shutter had reached when it was last disabled; null until that first
        /// happens.
        /// </summary>
        private Time? lastAutoExposure;
        /// <summary>
        /// Milliseconds of capture timeouts still excused after a frame rate increase; null when
        /// none are excused.
        /// </summary>
        private int? allowedLag;
        private int width;
        private int height;
        private int stride;
        /// <summary>
        /// True only inside ApplyPreset; SetGain and SetExposure then clamp values instead of
        /// checking them.
        /// </summary>
        private bool loadingPresets;
        private ImageSettings imageSettings;

        private int memID;
        /// <summary>
        /// Single image buffer allocated in Prepare; every capture writes into it, and its pointer
        /// is passed to onFrame.
        /// </summary>
        private IntPtr pMemory;
        private int cameraHandle;
        private ILog logger = LogManager.GetLogger(typeof (IDSVideoDriver));
        private PixelFormat pixelFormat;
        private uEye.SENSORINFO sensorInfo;
        /// <summary>
        /// Counters reset together once more than 100 frames have been captured, so the error
        /// limits apply per stretch of frames.
        /// </summary>
        private uint successfulCaptures;

        /// <summary>
        /// Pixel clocks as listed by the camera. LowerPixelClock moves activePixelClockIndex toward
        /// 0, one step per call.
        /// </summary>
        private uint[] supportedPixelClocks;
        private uint activePixelClockIndex;
        private uint transferErrors;
        private uint timeoutErrors;
        private uint freezeErrors;
        /// <summary>
        /// Set once index 0 is reached; from then on LowerPixelClock returns false at once.
        /// </summary>
        private bool ignoreTransferErrors;

        /// <summary>
        /// Frame rate as reported by the driver, sampled before each frame is handed to onFrame.
        /// </summary>
        private double fps;

        /// <summary>
        /// Result of the preset currently being applied. It is swapped in with Interlocked.Exchange
        /// and cleared with CompareExchange, so the capture thread and preset callers do not lose
        /// each other's updates.
        /// </summary>
        private SettingResult settingResult;
        private IDSVideoSettings settings;
        private IDSCameraInformation camInfo;

        #endregion

        public static bool IsVideoDriverInstalled
        {
            get { return uEye.IsDllInstalled; }
        }

        public IDSVideoDriver()
            : this(null)
        {
        }

        /// <summary>
        /// A null camInfo makes Connect open the first available camera.
        /// </summary>
        internal IDSVideoDriver(IDSCameraInformation camInfo)
        {
            this.camInfo = camInfo;
        }

        #region private properties

        private Range<Time> ShortExposureRange { get; set; }

        private Range<Time> ExtExposureRange { get; set; }

        private Range<double> FrameRateRange { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Both axes get the same size: wPixelSize divided by 100. Example: 345 gives 3.45.
        /// </summary>
        public double UmPerXPixel { get; private set; }

        public double UmPerYPixel { get; private set; }

        public string Id { get; private set; }

        public bool IsActive { get; private set; }

        /// <summary>
        /// The handle is 0 before Connect and is reset to 0 on a failed init and on Disconnect.
        /// </summary>
        public bool IsConnected
        {
            get { return cameraHandle != 0; }
        }

        #endregion

        #region accessors

        /// <summary>
        /// These values change only through Prepare and the DoSet… methods, so they track what was
        /// last written to the camera.
        /// </summary>
        internal OnOff AutoExposure { get; private set; }

        internal OnOff AutoGain { get; private set; }

        internal OnOff GainBoost { get; private set; }

        internal Time Exposure { get; private set; }

        internal int Gain { get; private set; }

        internal Range<Time> ExposureRange { get; private set; }

        internal Range<int> GainRange { get; private set; }

        internal Range<int> GammaRange { get; private set; }

        #endregion

        #region setting changers

        /// <summary>
        /// Created by InitSettingHelpers after Prepare, from the values Prepare left in the
        /// accessor properties.
        /// </summary>
        private SettingChanger<OnOff> autoExposureChanger;
        private SettingChanger<Time> exposureChanger;
        private SettingChanger<OnOff> autoGainChanger;
        private SettingChanger<Int32> gainChanger;
        private SettingChanger<OnOff> gainBoostChanger;
        private SettingChanger<Int32> gammaChanger;

        /// <summary>
        /// Apply runs in this order, so a queued auto exposure change is written before a queued
        /// exposure and auto gain before gain.
        /// </summary>
        private ISettingChanger[] settingChangers;

        #endregion

        #region connect

        /// <summary>
        /// Opens the camera, prepares it and builds the setting helpers. A failure during init
        /// leaves IsConnected false; a failure after init disconnects again before rethrowing.
        /// </summary>
        public void Connect()
        {
            IntPtr instanceHandle = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]);

            try
            {
                //without camera information the first available camera is used
                cameraHandle = camInfo != null ? camInfo.DeviceID | USE_DEVICE_ID : 0;

                Check(uEye.is_InitCamera(ref cameraHandle, instanceHandle));
            }
            catch
            {
                cameraHandle = 0;
                throw;
            }

            try
            {
                Prepare();
                InitSettingHelpers();
            }
            catch
            {
                Disconnect();
                throw;
            }
        }

        #endregion

        #region disconnect

        public void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }

            // Deactivate runs first so active changers report their applied values back while the
            // handle is still open.
            Deactivate();

            // The return code of is_ExitCamera is not checked, so disconnecting does not throw
            // here.
            uEye.is_ExitCamera(cameraHandle);
            cameraHandle = 0;
        }

        #endregion

        #region activate

        /// <summary>
        /// Only sets the flag that FetchNewImage requires; no camera call is made.
        /// </summary>
        public void Activate()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(string.Format("{0} is not connected", ExceptionDriverName));
            }

            IsActive = true;
        }

        #endregion

        #region deactivate

        /// <summary>
        /// Each changer is cancelled with synchBack, so the settings show what the camera actually
        /// holds. This runs only when active, so a Connect that failed before InitSettingHelpers
        /// never reaches the null array.
        /// </summary>
        public void Deactivate()
        {
            if (IsActive)
            {
                for (int i = 0; i < settingChangers.Length; ++i)
                {
                    settingChangers[i].Cancel(true);
                }
            }

            IsActive = false;
        }

        #endregion

        #region getImageSettings

        public ImageSettings GetImageSettings()
        {
            return imageSettings;
        }

        #endregion

        #region fetchNewImage

        /// <summary>
        /// Captures one frame and passes it to onFrame, retrying inside the loop. Ten non-success
        /// codes, ten timeouts outside allowedLag, or ten transfer errors at the lowest pixel clock
        /// each end in an exception; any other error code throws at once.
        /// </summary>
        public void FetchNewImage(OnFrameDelegate onFrame)
        {
            if (!IsActive)
            {
                throw new InvalidOperationException(string.Format("{0} is not active", ExceptionDriverName));
            }

            // Targets queued since the last frame are written before this capture.
            ApplySettingChanges();

            while (true)
            {
                int code = uEye.is_FreezeVideo(cameraHandle, FREEZE_WAIT);

                // On any failure, the camera status, FIFO overrun and temperature are logged
                // before the code is handled.
                if (code != IS_SUCCESS)
                {
                    logger.Info("is_FreezeVideo failed with " + code);

                    int captureError = GetCameraStatus_CaptureError();
                    logger.Info("is_CameraStatus (Last capture error):" + captureError);

                    int fifoOverrun = GetCameraStatus_FifoOverrun();
                    logger.Info("is_CameraStatus (fifo overrun):" + fifoOverrun);

                    LogCameraTemperature();
                }

                bool transferIsImpossible = false;
                if (code == IS_CAPTURE_STATUS)
                {
                    // The capture status is read and reset. When it holds nothing,
                    // transferIsImpossible stays false, so this code reaches Check below and
                    // throws.
                    if (GetCaptureStatus() == 0)
                    {
                        logger.Info("driver reported to load capture status but that one is unset");
                        transferIsImpossible = false;
                    }
                    else
                    {
                        transferIsImpossible = true;
                    }
                }
                else if (code == IS_NO_SUCCESS)
                {
                    // Counts up to the tenth IS_NO_SUCCESS since the last counter reset; that one
                    // is passed to Check, which throws.
                    if (++freezeErrors > 9)
                    {
                        //break the endless loop, otherwise the background thread doesn't stop on panic without aborting the thread
                        Check(code); 
                    }

                    //give the camera some time to recover (panic, e.g. an unplugged cable)
                    Thread.Sleep(100);
                    continue;
                }
                else if (code == IS_TRANSFER_ERROR)
                {
                    transferIsImpossible = true;
                }

                // Every tenth transfer error since the last reset lowers the pixel clock and
                // clears both counters. When the clock cannot go lower, a DriverException is
                // thrown.
                if (transferIsImpossible)
                {
                    logger.Info("Lowering pixel clock. Current transferErrors,successfulCaptures: " 
                        + transferErrors + "," + successfulCaptures);
                    if (++transferErrors > 9)
                    {
                        if (!LowerPixelClock())
                        {
                            throw new DriverException("USB data transfer error at lowest speed",
                                ExceptionDriverName);
                        }
                        transferErrors = successfulCaptures = 0;
                    }
                    continue;
                }
                else if (code == IS_TIMED_OUT)
                {
                    if (allowedLag != null)
                    {
                        logger.Info(string.Format("Delaying next FreezeVideo by {0}ms)", Math.Min(LAG_CHECK_INTERVAL, (int) allowedLag.Value)));

                        Thread.Sleep(Math.Min(LAG_CHECK_INTERVAL, (int) allowedLag.Value));
                        if (allowedLag.Value <= LAG_CHECK_INTERVAL)
                        {
                            allowedLag = null;
                            
                        } else
                        {
                            allowedLag = allowedLag - LAG_CHECK_INTERVAL;
                        }

                    } else
                    {
                        logger.Info("timeoutErrors: " + timeoutErrors);
                        ++timeoutErrors;
                    }

                    // The tenth counted timeout leaves the loop and ends in the timeout
                    // DriverException below.
                    if (timeoutErrors > 9)
                    {
                        break;
                    }

                    continue;
                }
                else
                {
                    Check(code);
                }

                // A second apply picks up targets set while is_FreezeVideo waited, so their
                // countdown starts with this frame.
                ApplySettingChanges();

                // UpdateSettingChanges returns true when every changer is idle, including when
                // none had work, so a pending preset result completes on the first such frame.
                if (UpdateSettingChanges())
                {
                    ReportSettingsChanged();
                }

                try
                {
                    CaptureFPS();
                    // The same buffer is overwritten by the next capture.
                    onFrame(pMemory);
                }
                catch (Exception e)
                {
                    logger.Error("An error occured while processing the image", e);
                    throw;
                }
                finally
                {
                    // Counted even when onFrame throws. After 101 frames, all error counters start
                    // again from 0.
                    if (++successfulCaptures > 100)
                    {
                        freezeErrors = timeoutErrors = transferErrors = successfulCaptures = 0;
                    }
                }

                return; // success
            }

            throw new DriverException("Could not get image from camera (timeout)", ExceptionDriverName);
        }

        #endregion

        #region loadConfiguration

        public ICameraSettings LoadConfiguration()
        {
            return settings;
        }

        /// <summary>
        /// Marks preset loading so out-of-range values are clamped while settings.LoadFromPreset
        /// runs. The returned result completes on a later FetchNewImage once all changers are idle;
        /// a result still pending from an earlier preset is completed at once.
        /// </summary>
        internal IAsyncResult ApplyPreset(IDSVideoPreset idsPreset)
        {
            var asyncResult = StartLoadingPreset();
            try
            {
                settings.LoadFromPreset(idsPreset);
            }
            finally
            {
                EndLoadingPreset();
            }
            return asyncResult;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region get fps

        public double GetCurrentFPS()
        {
            return fps;
        }

        #endregion

        #region dispose

        /// <summary>
        /// Counts Dispose calls in progress; only the outermost call disconnects, so a nested or
        /// overlapping Dispose does nothing.
        /// </summary>
        private int disposingCount;

        /// <summary>
        ///     Releases the unmanaged resources and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
            int count = Interlocked.Increment(ref disposingCount);
            try
            {
                if (count <= 1)
                {
                    Disconnect();
                }
            }
            finally
            {
                Interlocked.Decrement(ref disposingCount);
            }
        }

        #endregion

        #region privates

        /// <summary>
        /// Each changer is seeded with the value Prepare wrote, and gamma with IS_DEFAULT_GAMMA.
        /// Auto gain waits the longer busy count. The sync lambdas use settings, which Prepare has
        /// already loaded.
        /// </summary>
        private void InitSettingHelpers()
        {
            autoExposureChanger =
                new SettingChanger<OnOff>(DoSetAutoExposure,
                    (OnOff onOff) => { settings.AutoExposure.SynchFromExtern(onOff); },
                    AutoExposure, SettingChanger<OnOff>.BUSY_FRAMES);

            exposureChanger =
                new SettingChanger<Time>(DoSetExposure,
                    (Time time) => { settings.ExposureTime.SynchFromExtern(time); },
                    Exposure, SettingChanger<Time>.BUSY_FRAMES);

            autoGainChanger =
                new SettingChanger<OnOff>(DoSetAutoGain,
                    (OnOff onOff) => { settings.AutoGain.SynchFromExtern(onOff); },
                    AutoGain, SettingChanger<OnOff>.BUSY_FRAMES_AUTO_GAIN);

            gainChanger =
                new SettingChanger<Int32>(DoSetGain, (int gain) => { settings.Gain.SynchFromExtern(gain); },
                    Gain, SettingChanger<Int32>.BUSY_FRAMES);
            gainBoostChanger =
                new SettingChanger<OnOff>(DoSetGainBoost,
                    (OnOff onOff) => { settings.GainBoost.SynchFromExtern(onOff); },
                    GainBoost, SettingChanger<OnOff>.BUSY_FRAMES);
            gammaChanger =
                new SettingChanger<Int32>(DoSetGamma, (int gamma) => { settings.Gamma.SynchFromExtern(gamma); },
                    IS_DEFAULT_GAMMA, SettingChanger<Int32>.BUSY_FRAMES);

            settingChangers = new ISettingChanger[]
            {
                autoExposureChanger,
                exposureChanger,
                autoGainChanger,
                gainChanger,
                gainBoostChanger,
                gammaChanger
            };
        }

        /// <summary>
        /// The order matters. Defaults are reset before the sensor is read. FrameRateRange is read
        /// before LoadExposureRanges because the short range depends on it, and the ranges before
        /// the first DoSetExposure. settings is loaded last, after every accessor has its starting
        /// value, and is still null during the DoSet… calls here, which skips their settings
        /// updates.
        /// </summary>
        private void Prepare()
        {
            uEye.CAMINFO cameraInfo = new uEye.CAMINFO();
            Check(uEye.is_GetCameraInfo(cameraHandle, ref cameraInfo));

            logger.Debug("Connected to camera: ");
            logger.Debug(cameraInfo);

            Id = cameraInfo.SerNo;

            SetDefaultValues();

            sensorInfo = new uEye.SENSORINFO();
            Check(uEye.is_GetSensorInfo(cameraHandle, ref sensorInfo));
            logger.Debug("Sensor info:");
            logger.Debug(sensorInfo);

            UmPerXPixel = UmPerYPixel = (sensorInfo.wPixelSize)/100.0;

            width = sensorInfo.nMaxWidth;
            height = sensorInfo.nMaxHeight;

            LogCameraTemperature();

            Check(uEye.is_SetColorMode(cameraHandle, CM_RGB8_PACKED));
            pixelFormat = PixelFormats.Rgb24;

            Check(uEye.is_SetDisplayMode(cameraHandle, SET_DM_DIB));

            // Buffer size follows the sensor's maximum width and height at the 24 bits per pixel
            // of Rgb24.
            Check(uEye.is_AllocImageMem(cameraHandle, width, height, pixelFormat.BitsPerPixel, out pMemory, out memID));
            Check(uEye.is_SetImageMem(cameraHandle, pMemory, memID));

            FrameRateRange = GetFrameRateRange();
            LoadExposureRanges();
            
            // The stored Exposure is then read back from the camera, so it holds the value the
            // camera took.
            DoSetExposure(ExposureRange.Coerce(Time.FromMilliseconds(INITIAL_EXPOSURE_MS)));
            Exposure = GetExposure();

            DoSetAutoExposure(OnOff.Enabled);

            GainRange = new Range<int>(0, 100);
            Gain = 0;
            SetColorGainsDefault();

            DoSetAutoGain(OnOff.Disabled);
            DoSetGainBoost(OnOff.Disabled);

            GammaRange = new Range<int>(1, 1000);
            DoSetGamma(IS_DEFAULT_GAMMA);

            logger.Debug("Loading pixel clocks");
            LoadSupportedPixelClocks();
            logger.Debug("Disabling triggers");
            Check(uEye.is_SetExternalTrigger(cameraHandle, SET_TRIGGER_OFF));


            // Bits are rounded up to whole bytes: 24 bits gives (24+7)/8 = 3. Stride has no row
            // padding; for example, a width of 1280 gives 3840.
            int bytesPerPixel = (pixelFormat.BitsPerPixel + 7)/8;
            stride = width*bytesPerPixel;

            imageSettings = new ImageSettings(width, height, stride,
                96.0, 96.0, pixelFormat, null, true);

            logger.Debug("Bytes Per pixel: " + bytesPerPixel);
            logger.Debug("Stride: " + stride);

            settings = IDSVideoSettings.LoadFrom(this);
            successfulCaptures = 0;
            transferErrors = 0;
            timeoutErrors = 0;
            freezeErrors = 0;
        }

        /// <summary>
        /// Any earlier preset result is completed as it is replaced, so its waiters are released
        /// rather than left blocking.
        /// </summary>
        private SettingResult StartLoadingPreset()
        {
            loadingPresets = true;

            var asyncResult = new SettingResult();
            SettingResult result = Interlocked.Exchange(ref settingResult, asyncResult);
            if (result != null)
            {
                result.IsCompleted = true;
            }

            return asyncResult;
        }

        private void EndLoadingPreset()
        {
            loadingPresets = false;
        }

        private void ApplySettingChanges()
        {
            for (int i = 0; i < settingChangers.Length; ++i)
            {
                settingChangers[i].Apply();
            }
        }

        /// <summary>
        /// &amp;= does not short-circuit, so every changer's NextFrame runs each frame even after
        /// one has returned false; &amp;&amp; would stop their countdowns.
        /// </summary>
        private bool UpdateSettingChanges()
        {
            bool changeFinishedInThisFrame = true;
            for (int i = 0; i < settingChangers.Length; ++i)
            {
                changeFinishedInThisFrame &= settingChangers[i].NextFrame();
            }

            return changeFinishedInThisFrame;
        }

        /// <summary>
        /// The result is cleared only when it is still the current one; one swapped in by
        /// StartLoadingPreset in the meantime stays pending.
        /// </summary>
        private void ReportSettingsChanged()
        {
            var asyncResult = settingResult;
            if (asyncResult != null)
            {
                asyncResult.IsCompleted = true;
                Interlocked.CompareExchange(ref settingResult, null, asyncResult);
            }
        }

        #region FPS calculations

        private void CaptureFPS()
        {
            // The frame rate is written straight into fps through the out argument, and the return
            // code is not checked.
            uEye.is_GetFramesPerSecond(cameraHandle, out this.fps);
        }

        #endregion

        #region bad pixel handling

        /// <summary>
        /// Returns true after stepping to the next lower index and setting that clock. Returns
        /// false when transfer errors are being ignored or index 0 is already active; the second
        /// case also sets ignoreTransferErrors.
        /// </summary>
        private bool LowerPixelClock()
        {
            if (ignoreTransferErrors)
            {
                return false;
            }

            if (activePixelClockIndex == 0)
            {
                logger.Warn("Cannot lower pixel clock any further. Ignoring further transfer errors.");
                ignoreTransferErrors = true;
                return false;
            }

            logger.Info(transferErrors + " transfer errors amongst "
                        + successfulCaptures + " successful captures. Lowering pixel clock...");

            uint activePixelClock = supportedPixelClocks[--activePixelClockIndex];
            Check(uEye.is_PixelClockSet(cameraHandle, PIXELCLOCK_CMD_SET, ref activePixelClock,
                sizeof (UInt32)));

            logger.Info("Lowered pixel clock to " + activePixelClock + " MHz");

            // The frame-rate range is read again after the clock change; the exposure ranges are
            // not reloaded here.
            FrameRateRange = GetFrameRateRange();
            return true;
        }


        #endregion

        #region error handling

        /// <summary>
        /// Any non-success code throws. When is_GetError succeeds, its text is added, prefixed with
        /// its own code when that differs from the code being checked.
        /// </summary>
        private void Check(int uEyeError)
        {
            if (uEyeError != IS_SUCCESS)
            {
                string driverErrorMessage = string.Empty;
                int driverError = 0;
                IntPtr addr = IntPtr.Zero;

                if (uEye.is_GetError(cameraHandle, ref driverError, ref addr) == IS_SUCCESS)
                {
                    driverErrorMessage = Marshal.PtrToStringAnsi(addr);
                    if (uEyeError != driverError)
                    {
                        driverErrorMessage = "(" + driverError + ") " + driverErrorMessage;
                    }
                }

                throw new DriverException("The uEye camera reported an error (" + uEyeError + ") " + driverErrorMessage,
                    ExceptionDriverName);
            }
        }

        private int GetCameraStatus_CaptureError()
        {
            return (int) uEye.is_CameraStatus(cameraHandle, CAMERA_STATUS_LAST_CAPTURE_ERROR,
                CAMERA_STATUS_GET);
        }

        private int GetCameraStatus_FifoOverrun()
        {
            return (int) uEye.is_CameraStatus(cameraHandle, CAMERA_STATUS_FIFO_OVERRUN,
                CAMERA_STATUS_GET);
        }

        /// <summary>
        /// Reads the capture status and by default resets it. Returns 0 when no errors are counted,
        /// otherwise the first detail entry; with several errors, all of them are logged.
        /// </summary>
        private int GetCaptureStatus(bool resetAfterRead = true)
        {
            uEye.UEYE_CAPTURE_STATUS_INFO captureStatus = new uEye.UEYE_CAPTURE_STATUS_INFO();
            Check(
                uEye.is_CaptureStatus(cameraHandle, CAPTURE_STATUS_CMD_GET,
                    ref captureStatus,
                    (uint) Marshal.SizeOf(captureStatus)));

            if (resetAfterRead)
            {
                uEye.UEYE_CAPTURE_STATUS_INFO resetStatus = new uEye.UEYE_CAPTURE_STATUS_INFO();
                Check(
                    uEye.is_CaptureStatus(cameraHandle, CAPTURE_STATUS_CMD_RESET,
                        ref resetStatus,
                        (uint) Marshal.SizeOf(resetStatus)));
            }
            
            switch (captureStatus.dwCapStatusCnt_Total)
            {
                case 0:
                    return 0;
                case 1:
                    int code = captureStatus.adwCapStatusCnt_Detail[0];
                    logger.Warn("Capture status reported:" + code);
                    return code;
                default:
                    logger.Warn("Capture status containing multiple errors:");
                    for (int i = 0; i < captureStatus.dwCapStatusCnt_Total; ++i)
                    {
                        logger.Warn("Capture error: " + captureStatus.adwCapStatusCnt_Detail[i]);
                    }
                    return captureStatus.adwCapStatusCnt_Detail[0];
            }
        }

        /// <summary>
        /// Logs the temperature status and sensor temperature, each only when its bit is set in the
        /// supported-features mask.
        /// </summary>
        private void LogCameraTemperature()
        {
            UInt32 info;

            Check(uEye.is_DeviceFeature(cameraHandle, DEVICE_FEATURE_CMD_GET_SUPPORTED_FEATURES, out info,
                sizeof (UInt32)));

            if ((info & SUPPORTED_FEATURE_TEMPERATURE_STATUS) == SUPPORTED_FEATURE_TEMPERATURE_STATUS)
            {
                UInt32 status;

                Check(uEye.is_DeviceFeature(cameraHandle, DEVICE_FEATURE_CMD_GET_TEMPERATURE_STATUS,
                    out status, sizeof (UInt32))
                    );

                string statusText;
                switch (status)
                {
                    case TEMPERATURE_STATUS_NORMAL:
                        statusText = "normal";
                        break;
                    case TEMPERATURE_STATUS_WARNING:
                        statusText = "warning";
                        break;
                    case TEMPERATURE_STATUS_CRITICAL:
                        statusText = "critical";
                        break;
                    default:
                        statusText = "unknown";
                        break;
                }

                logger.Info("Camera temperature status is " + statusText);
            }

            if ((info & SUPPORTED_FEATURE_DEVICE_TEMPERATURE) == SUPPORTED_FEATURE_DEVICE_TEMPERATURE)
            {
                double temperature;

                Check(uEye.is_DeviceFeature(cameraHandle, DEVICE_FEATURE_CMD_GET_DEVICE_TEMPERATURE,
                    out temperature, sizeof (double))
                    );

                logger.Info("Camera sensor temperature is " + temperature);
            }
        }

        #endregion

        #region pixel clock

        /// <summary>
        /// Reads the count, then the list, then the active clock, and stores the active clock's
        /// index in the list. Throws InitializationException when the active clock is not listed.
        /// </summary>
        private void LoadSupportedPixelClocks()
        {
            uint supportedClockCount;
            Check(uEye.is_PixelClock(cameraHandle, PIXELCLOCK_CMD_GET_NUMBER, out supportedClockCount,
                sizeof (UInt32)));

            logger.Debug("The camera supports " + supportedClockCount + " pixel clocks");

            supportedPixelClocks = new uint[supportedClockCount];
            Check(uEye.is_PixelClock(cameraHandle, PIXELCLOCK_CMD_GET_LIST, supportedPixelClocks,
                (uint) (supportedPixelClocks.Length*sizeof (UInt32))));

            uint activeClock;
            Check(uEye.is_PixelClock(cameraHandle, PIXELCLOCK_CMD_GET, out activeClock, sizeof (UInt32)));

            for (uint i = 0; i < supportedPixelClocks.Length; ++i)
            {
                if (supportedPixelClocks[i] == activeClock)
                {
                    this.activePixelClockIndex = i;
                    return;
                }
            }

            throw new InitializationException(
                "Reported pixel size (" + activeClock + ") is not in list of supported ones",
                ExceptionDriverName
                );
        }

        #endregion

        #endregion
    }
}
