using System;
using System.ComponentModel;
using TORVITRO.Motion;

namespace Geometry
{
    /// <summary>
    ///   Base class for motion controller devices driven through a GG.Motion device.
    /// </summary>
    public class MotionDevice : IDisposable, IPathElement
    {
        #region variables
        //########################

        // Device
        protected IMotion motion;

        /// <summary>
        /// Cached step counts per axis, updated by WriteAxis and MoveAxes without reading them back
        /// from the board.
        /// </summary>
        protected int[] axisPositions;
        protected double[] axisSpeeds;
        protected int pollInterval;

        protected double maxAcceleration = 400;
        protected double minSpeed = 0.05;

        protected int[] axisAccelerations;
        protected double[] rampSpeeds;

        protected double[] inputValues;
        protected double[] outputValues;
        protected int axisCount;
        protected int readPortCount;
        protected int writePortCount;
        protected string name;
        protected bool stopRequested;
        protected int mode;
        protected double scale;

        // Power ramps
        protected AxisState[] ramps;
        protected int rampCount;
        protected int currentRampIndex;
        protected AxisState currentRamp;

        protected bool workerRunning;
        protected BackgroundWorker worker;
        protected bool isOpen;
        protected BeamSolver solver;
        protected double lastDuration;

        public event EventHandler MotionOccured;

        #endregion

        #region Properties

        public string GetName() { return name; }
        public int GetAxisCount() { return axisCount; }
        public int GetReadPortCount() { return readPortCount; }
        public int GetWritePortCount() { return writePortCount; }
        public int GetPoolAxes() { return motion.PoolAxes; }
        public int GetMode() { return mode; }
        public void SetScale(double value) { scale = value; }
        public void SetSolver(BeamSolver value) { solver = value; }
        public virtual bool IsEnabled() { return true; }
        public virtual bool UsesAbsolute() { return motion.UseAbsolute; }
        public IMotion GetMotion() { return motion; }

        #endregion

        #region implementation
        /// <summary>
        ///   ctor
        /// </summary>
        public MotionDevice(IMotion device)
        {
            pollInterval = 50;

            motion = device;

            // ReadDeviceInfo must run before InitializeState, which sizes every array from the
            // counts it sets.
            ReadDeviceInfo();
            InitializeState();

            worker = new BackgroundWorker();
            // The worker is only attached here and not started; OnDoWork runs once a caller starts
            // it.
            GCodeParser.AttachDoWork(worker, OnDoWork, 486, 488);
        }

        /// <summary>
        ///   Close the device
        /// </summary>
        public virtual void Dispose()
        {
            workerRunning = false;
            isOpen = false;
            motion.Close();
        }

        /// <summary>
        ///   Read the number of axes and ports from the device.
        ///   Derived classes can override to populate dynamically.
        /// </summary>
        protected virtual void ReadDeviceInfo()
        {
            axisCount = motion.AxeCount;
            readPortCount = motion.ReadPortCount;
            writePortCount = motion.WritePortCount;
        }

        /// <summary>
        ///   Initialize variables without changing number of axis and ports
        ///   And initialize state variables.
        /// </summary>
        protected virtual void InitializeState()
        {
            // Init variables
            axisPositions = new int[axisCount];
            axisSpeeds = new double[axisCount];
            axisAccelerations = new int[axisCount];
            rampSpeeds = new double[axisCount];

            inputValues = new double[readPortCount];

            outputValues = new double[writePortCount];

            for (int i = 0; i < axisCount; i++)
            {
                axisSpeeds[i] = 30;
                axisAccelerations[i] = 800;
                axisPositions[i] = 0;
            }

            // Init ramps
            ramps = new AxisState[20];
            for (int i = 0; i < ramps.Length; i++)
            {
                ramps[i] = new AxisState(axisCount);
            }

            // Replaces the field initializer of 400, so every instance ends up with 24000.
            maxAcceleration = 24000;
        }

        /// <summary>
        ///   Log a message on the device
        /// </summary>
        /// <param name="message"></param>
        public virtual void Log(string message)
        {
            motion.LogData(message);
        }

        /// <summary>
        /// Convert steps to units for the given axis
        /// </summary>
        /// <param name="axis">axis number</param>
        /// <param name="steps">steps</param>
        /// <returns></returns>
        public double StepsToUnits(int axis, int steps)
        {
            // Integer steps divided by a double, so 250 steps at 100 steps per unit give 2.5.
            // Requires SetSolver to have been called first.
            return steps / solver.GetAxis(axis).StepsPerUnit;
        }

        /// <summary>
        /// Send the string to the device
        /// </summary>
        /// <param name="text"></param>
        public void Send(string text)
        {
            motion.Send(text);
        }

        /// <summary>
        /// Clear the stop flag and reset the axis positions
        /// </summary>
        public void ResetPositions()
        {
            stopRequested = false;
            for (int i = 0; i < axisCount; i++)
                axisPositions[i] = 0;
        }

        /// <summary>
        /// Set the stop flag
        /// </summary>
        public void Stop()
        {
            stopRequested = true;
        }

        /// <summary>
        /// Open the device
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            isOpen = motion.Open();
            stopRequested = false;
            return isOpen;
        }

        /// <summary>
        /// Close the device
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            stopRequested = true;
            motion.Close();
            isOpen = false;
            return isOpen;
        }

        /// <summary>
        /// Device information
        /// </summary>
        /// <returns></returns>
        public string GetInfo()
        {
            return motion.GetInfo();
        }

        /// <summary>
        /// Test connection to the device
        /// </summary>
        /// <returns></returns>
        public string TestConnection()
        {
            return motion.TestConnection();
        }

        /// <summary>
        /// Board manufacturer
        /// </summary>
        /// <returns></returns>
        public string GetManufacturer()
        {
            return motion.GetManufacturer();
        }

        /// <summary>
        /// Board model
        /// </summary>
        /// <returns></returns>
        public string GetModel()
        {
            return motion.GetModel();
        }

        /// <summary>
        /// Read the given port
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public double ReadPort(int port)
        {
            return motion.ReadPort(port);
        }

        /// <summary>
        /// Write the given port with a value
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        public void WritePort(int port, double value)
        {
            motion.WritePort(port, value);
        }

        /// <summary>
        /// Read the given axis position
        /// </summary>
        /// <param name="axis"></param>
        public int ReadAxis(int axis)
        {
            return motion.ReadAxe(axis);
        }

        /// <summary>
        /// Read all axis position
        /// </summary>
        public int[] ReadAxes()
        {
            return motion.ReadAxes();
        }

        /// <summary>
        /// Write the given axis position
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="position"></param>
        public void WriteAxis(int axis, int position)
        {
            motion.WriteAxe(axis, position);
            // Throws if axis is outside 0 to axisCount - 1, but only after the board has already
            // been written.
            axisPositions[axis] = position;
        }

        /// <summary>
        ///   !!! UseAbsolute = true will move the MOTOR axis !!!
        /// </summary>
        public bool MoveAxes(int axis, int[] steps, int duration)
        {
            bool moved = motion.MoveAxes(axis, steps, duration);
            if (moved)
            {
                // In absolute mode the steps are targets and replace the cached positions;
                // otherwise they are offsets added to them. For example, a cached 100 with steps
                // of 20 gives 20 in absolute mode and 120 in relative mode.
                if (UsesAbsolute())
                {
                    // Indexes by steps.Length, so an array longer than axisCount throws after the
                    // board has already moved.
                    for (int i = 0; i < steps.Length; i++)
                        axisPositions[i] = steps[i];
                }
                else
                {
                    for (int i = 0; i < steps.Length; i++)
                        axisPositions[i] += steps[i];
                }

                // A zero or negative duration leaves the previous lastDuration in place.
                if (duration > 0)
                    lastDuration = duration;
            }

            return moved;
        }

        /// <summary>
        /// Flush the device
        /// </summary>
        public void Flush()
        {
            motion.Flush();
        }

        /// <summary>
        ///   Probe in the positive direction
        /// </summary>
        public void ProbePositive(int axis, int port, int value, double speed, double distance)
        {
            // Speed and distance are truncated toward zero, so 2.9 becomes 2 and -0.5 becomes 0.
            motion.ProbePositif(axis, port, value, (int)speed, (int)distance);
        }

        /// <summary>
        ///   Probe in the negative direction
        /// </summary>
        public void ProbeNegative(int axis, int port, int value, double speed, double distance)
        {
            motion.ProbeNegatif(axis, port, value, (int)speed, (int)distance);
        }

        /// <summary>
        ///   Pause the device
        /// </summary>
        public void Pause(int duration)
        {
            motion.Pause(duration);
        }

        /// <summary>
        ///   Set a PWM output
        /// </summary>
        public void SetPwm(int port, double frequency, double duty, double duration)
        {
            motion.PWM(port, frequency, duty, duration);
        }

        /// <summary>
        ///   Check whether the device can set a PWM port
        /// </summary>
        public bool CanSetPwm()
        {
            return motion.CanSetPWMPort;
        }
        #endregion /* implementation   */

        #region internal implementation
        protected virtual int Write(string text) { return -1; }
        protected virtual int Write(byte[] data) { return -1; }
        protected virtual bool IsOpen() { return false; }
        protected virtual bool IsAvailable() { return false; }
        /// <summary>
        /// The default clears workerRunning, which ends the OnDoWork loop on its next check.
        /// </summary>
        protected virtual bool TryOpen() { workerRunning = false;  return false; }
        protected virtual bool TryClose() { return false; }
        protected virtual string GetDeviceName() { return StringDecoder.DecryptString2(687115555); }
        protected virtual string GetPortName() { return StringDecoder.ResolveString(1017064632); }
        protected virtual string GetFirmwareVersion() { return StringDecoder.DecryptString(1890623625); }
        protected virtual string GetDescription() { return StringDecoder.DecodeString2(1906432652); }
        protected virtual DateTime GetFirmwareDate() { return DateTime.MinValue; }

        protected virtual string GetAxisName(int axis) { return StringDecoder.DecodeString3(1540053451); }
        protected virtual string GetAxisCategory(int axis) { return StringDecoder.DecodeString(540082149); }
        protected virtual double GetAxisSpeed(int axis) { return -1; }

        protected virtual double[] GetAxisSpeeds() { return new double[0]; }
        protected virtual void SetAxisSpeed(int axis, double speed) { }
        protected virtual void SetAxisSpeeds(double[] speeds) { }

        protected virtual int GetAxisAcceleration() { return 0; }
        protected virtual string GetAxisUnit(int axis) { return StringDecoder.DecryptString(1890623625); }
        protected virtual int GetStepsToStall(int axis) { return 0; }
        protected virtual int[] GetAxisPositions() { return new int[0]; }
        protected virtual void SetAxisAcceleration(int axis, int acceleration) { }
        protected virtual void SetAxisPositions(int[] positions) { }


        protected virtual bool MoveRelative(int[] steps, int duration) { return false; }

        protected virtual void Wait(int milliseconds) { }

        /** ramps */
        protected virtual int GetRampIndex(int ramp) { return 0; }
        protected virtual void ExecuteRamp(int ramp) { }
        protected virtual void WaitRamp(int ramp) { }

        protected virtual void BeginCompilation() { }
        protected virtual void InsertRamp() { }
        protected virtual void EndCompilation() { }
        protected virtual void PauseHigh(int milliseconds) { }
        protected virtual void PauseLow(int milliseconds) { }
        protected virtual void JumpToRamp(int ramp)
        {
            ThreadHelper.Wait(ramp);
        }
        protected virtual void StopPower() { }

        /// <summary>
        ///   Retrieve the current ramp
        /// </summary>
        /// <returns></returns>
        private AxisState GetCurrentRamp()
        {
            // An equal read and write index means the queue is empty, so null is returned and the
            // worker keeps polling.
            if (rampCount == currentRampIndex)
                return null;
            
            return ramps[currentRampIndex];
        }

        /// <summary>
        ///   Move to the next ramp
        /// </summary>
        private void AdvanceRamp()
        {
            // Never advances past the write index, so the read side cannot overtake queued
            // entries.
            if (rampCount != currentRampIndex)
                currentRampIndex = NextRampIndex(currentRampIndex);
        }

        /// <summary>
        ///   BackGroudWork
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e) /**< Called by BackgroundWorker */
        {
            MotionDevice device = ScriptDocument.GetArgument(e, 678, 673) as MotionDevice;
            workerRunning = true;

            // Both indices reset at worker start and again at exit, discarding anything still
            // queued.
            currentRampIndex = 0;
            rampCount = 0;

            // Busy loop with no wait; it ends only when workerRunning or isOpen turns false, for
            // example through Close.
            while (workerRunning && isOpen)
            {
                if (device.currentRamp == null)
                    currentRamp = GetCurrentRamp();
                // The ramp is held until ApplyCurrentRamp returns true, so the same ramp is
                // retried on every pass until it succeeds.
                if (currentRamp != null && ApplyCurrentRamp())
                {
                    AdvanceRamp();
                    currentRamp = null;
                }
            }

            currentRampIndex = 0;
            rampCount = 0;
        }

        /// <summary>
        /// Apply the current ramp (only called when there is one)
        /// </summary>
        protected virtual bool ApplyCurrentRamp() { return false; }

        /// <summary>
        /// Execute the given ramp
        /// </summary>
        /// <param name="ramp"></param>
        public virtual bool RunRamp(AxisState ramp) { return false; }

        /// <summary>
        /// Index of the ramp following the given one
        /// </summary>
        int NextRampIndex(int index)
        {
            // Pre-increment then wrap, so index 19 is followed by 0.
            if (++index == ramps.Length)
                index = 0;

            return index;
        }
        #endregion
        #region IPathElement

        public void SetCountry(string country)
        {
            motion.SetCountry(country);
        }

        public bool ApplySetting(int index, object value) {
            motion.SetProperty(index, value);
            // Always returns false, whatever the device does with the value.
            return false;
        }

        public object ReadValue(int index)
        {
            return motion.GetProperty(index);
        }

        public string GetLabel(int index)
        {
            return motion.GetPropertyString(index);
        }

        public int GetRetryCount() {
            return motion.GetPropertiesCount();
        }

        public bool IsReady()
        {
            return false;
        }

        public System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        public int[] GetChannels()
        {
            return new int[0];
        }

        public int[] GetSegments()
        {
            return new int[0];
        }

        #endregion
    }
}
