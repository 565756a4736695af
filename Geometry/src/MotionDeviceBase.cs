/*
 * Wraps an IMotion device. It reads the axis and port counts from the device, sizes per-axis
 * buffers from them, and passes open, close, read, write, move, probe, PWM and property calls
 * through to the device. Along the way it keeps its own copy of the last commanded axis targets.
 * The constructor must run LoadAxisCounts before InitializeBuffers, because the buffers are sized
 * from those counts. A background worker's loop walks a ring of AxisState slots through
 * activeIndex and currentIndex while both isStarted and isOpen hold. Most protected virtual
 * members return fixed defaults for derived classes to replace, and the explicit interface members
 * route to the property and map methods.
 */
using System;
using System.ComponentModel;
using System.Threading;
using global::TORVITRO.Motion;
using global::System.Windows.Media;

namespace Geometry
{
	public class MotionDeviceBase : System.IDisposable, ItemNode
	{
		#region Fields
		/// <summary>
		/// Every device operation in this class goes through this reference, and none of the
		/// methods here check it for null.
		/// </summary>
		protected IMotion motion;
		/// <summary>
		/// The base InitializeBuffers, run from the constructor, overwrites this with 24000, so 400
		/// stays only if a derived override skips that assignment.
		/// </summary>
		protected System.Double pollTimeout = 400;
		protected System.Double tolerance = 0.05;
		#endregion
		
		#region Constructors
		/// <summary>
		/// LoadAxisCounts and InitializeBuffers are virtual calls made from the constructor, so a
		/// derived override runs before the derived constructor body has set any of its own fields.
		/// </summary>
		public MotionDeviceBase(IMotion motion)
		{
			this.motion = motion;
			this.pollInterval = 50;
			this.LoadAxisCounts();
			this.InitializeBuffers();
			this.worker = new System.ComponentModel.BackgroundWorker();
			// Wires Worker_DoWork to the worker's DoWork event. The two integer arguments are
			// passed through as they stand.
			SlopedProfile.AttachWorkHandler(this.worker, new System.ComponentModel.DoWorkEventHandler(this.Worker_DoWork), 486, 507);
			return;
		}
		#endregion
		
		#region Events
		private System.EventHandler statusChanged;
		[System.Runtime.CompilerServices.SpecialName]
		public void AddStatusChanged(System.EventHandler handler)
		{
			System.EventHandler previous = default(System.EventHandler);
			System.EventHandler current = this.statusChanged;
			System.EventHandler combined;
			do
			{
				previous = current;
				combined = ((System.EventHandler)(DelegateCombiner.Combine(previous, handler, 509, 507)));
				current = System.Threading.Interlocked.CompareExchange(ref this.statusChanged, combined, previous);
			} while(current != (System.Object)(previous));
		}
		#endregion
		
		#region Methods_Public
		[System.Runtime.CompilerServices.SpecialName]
		public System.String GetLastMessage()
		{
			return this.lastMessage;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Int32 GetAxisCount()
		{
			return this.axisCount;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Int32 GetReadPortCount()
		{
			return this.readPortCount;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Int32 GetWritePortCount()
		{
			return this.writePortCount;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Int32 GetPoolAxes()
		{
			// Unlike the cached axis and port counts, this asks the device on every call.
			return this.motion.PoolAxes;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Int32 GetErrorCode()
		{
			return this.errorCode;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void SetSpeedFactor(System.Double value)
		{
			this.speedFactor = value;
			return;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void SetCalibration(Allocator value)
		{
			this.calibration = value;
			return;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public virtual System.Boolean CanReadAxes()
		{
			return true;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public virtual System.Boolean UsesAbsolutePositioning()
		{
			return this.motion.UseAbsolute;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public IMotion GetMotion()
		{
			return this.motion;
		}
		/// <summary>
		/// Clearing isOpen also ends the worker loop condition. The worker is disposed after the
		/// device is closed.
		/// </summary>
		public virtual void Dispose()
		{
			this.motion.Close();
			this.isOpen = false;
			this.worker.Dispose();
			return;
		}
		/// <summary>
		/// The counts are read once. Any later change on the device is not reflected in the buffers
		/// sized from them.
		/// </summary>
		protected virtual void LoadAxisCounts()
		{
			this.axisCount = this.motion.AxeCount;
			this.readPortCount = this.motion.ReadPortCount;
			this.writePortCount = this.motion.WritePortCount;
			return;
		}
		/// <summary>
		/// Each axis starts with speed 30, limit 800 and target 0. axisAccelerations is left at
		/// zero.
		/// </summary>
		protected virtual void InitializeBuffers()
		{
			this.axisTargets = new System.Int32[this.axisCount];
			this.axisSpeeds = new System.Double[this.axisCount];
			this.axisLimits = new System.Int32[this.axisCount];
			this.axisAccelerations = new System.Double[this.axisCount];
			this.portValues = new System.Double[this.readPortCount];
			this.writePortValues = new System.Double[this.writePortCount];
			for (System.Int32 i = 0; i < this.axisCount; i++)
			{
				this.axisSpeeds[i] = 30;
				this.axisLimits[i] = 800;
				this.axisTargets[i] = 0;
			}
			// Twenty AxisState slots form a ring, and each slot is sized to the axis count.
			// NextIndex wraps from 19 back to 0.
			this.axisStates = new AxisState[20];
			for (System.Int32 i = 0; i < this.axisStates.Length; i++)
			{
				this.axisStates[i] = new AxisState(this.axisCount);
			}
			this.pollTimeout = 24000;
		}
		public virtual void LogData(System.String data)
		{
			this.motion.LogData(data);
		}
		/// <summary>
		/// Divides a raw value by the calibration entry's Resolution in floating point, so
		/// SetCalibration must be called first. For example, 400 with Resolution 0.5 gives 800. A
		/// zero Resolution gives Infinity, or NaN when the value is also 0.
		/// </summary>
		public System.Double ComputeRatio(System.Int32 index, System.Int32 value)
		{
			return value / this.calibration.GetEntry(index).Resolution;
		}
		public void SendCommand(System.String command)
		{
			this.motion.Send(command);
		}
		/// <summary>
		/// Only the local targets are zeroed; nothing is sent to the device.
		/// </summary>
		public void ResetAxes()
		{
			this.isBusy = false;
			for (System.Int32 i = 0; i < this.axisCount; ++i)
			{
				this.axisTargets[i] = 0;
			}
		}
		public void MarkBusy()
		{
			this.isBusy = true;
			return ;
		}
		/// <summary>
		/// isOpen mirrors the device's Open result, and busy is cleared regardless of success.
		/// </summary>
		public System.Boolean OpenDevice()
		{
			this.isOpen = this.motion.Open();
			this.isBusy = false;
			return this.isOpen;
		}
		public System.Boolean CloseDevice()
		{
			// Marks the device busy before closing. The return value is always false.
			this.isBusy = true;
			this.motion.Close();
			this.isOpen = false;
			return this.isOpen;
		}
		public System.String ReadDeviceInfo()
		{
			return this.motion.GetInfo();
		}
		public System.String RunConnectionTest()
		{
			return this.motion.TestConnection();
		}
		public System.String ReadManufacturer()
		{
			return this.motion.GetManufacturer();
		}
		public System.String ReadModel()
		{
			return this.motion.GetModel();
		}
		public System.Double ReadPortValue(System.Int32 port)
		{
			return this.motion.ReadPort(port);
		}
		public void WritePortValue(System.Int32 port, System.Double value)
		{
			this.motion.WritePort(port, value);
			return ;
		}
		public System.Int32 ReadAxis(System.Int32 axis)
		{
			return this.motion.ReadAxe(axis);
		}
		public System.Int32[] ReadAxes()
		{
			return this.motion.ReadAxes();
		}
		/// <summary>
		/// The local target is updated only after the device call returns, so it does not change if
		/// that call throws.
		/// </summary>
		public void WriteAxis(System.Int32 axis, System.Int32 value)
		{
			this.motion.WriteAxe(axis, value);
			this.axisTargets[axis] = value;
			return ;
		}
		public void WriteAxisTarget(System.Int32 axis, System.Int32 value)
		{
			this.WriteAxis(axis, value);
		}
		/// <summary>
		/// The local targets change only if the device accepts the move. In absolute mode they are
		/// replaced; otherwise they are added to, so a target of 100 moved by 25 becomes 125.
		/// positions must not be longer than the axis count, or indexing throws after the device
		/// has already accepted the move.
		/// </summary>
		public System.Boolean MoveAxes(System.Int32 mode, System.Int32[] positions, System.Int32 feed)
		{
			System.Boolean accepted = this.motion.MoveAxes(mode, positions, feed);
			if (accepted)
			{
				if (this.UsesAbsolutePositioning())
				{
					for (System.Int32 j = 0;j < positions.Length;++j)
					{
						this.axisTargets[j] = positions[j];
					}
				}
				else
				{
					for (System.Int32 j = 0;j < positions.Length;++j)
					{
						this.axisTargets[j] += positions[j];
					}
				}
				// A feed of zero or below leaves the last recorded feed unchanged.
				if (feed > 0)
				{
					this.lastValue = feed;
				}
			}
			return accepted;
		}
		public void FlushDevice()
		{
			this.motion.Flush();
		}
		public void ProbePositive(System.Int32 axis, System.Int32 port, System.Int32 level, System.Double speed, System.Double distance)
		{
			// Casting truncates speed and distance toward zero, so 12.9 becomes 12 and -0.5
			// becomes 0.
			this.motion.ProbePositif(axis, port, level, ((System.Int32)(speed)), ((System.Int32)(distance)));
			return ;
		}
		public void ProbeNegative(System.Int32 axis, System.Int32 port, System.Int32 level, System.Double speed, System.Double distance)
		{
			this.motion.ProbeNegatif(axis, port, level, ((System.Int32)(speed)), ((System.Int32)(distance)));
		}
		public void PauseAxis(System.Int32 axis)
		{
			this.motion.Pause(axis);
		}
		public void StartPwm(System.Int32 port, System.Double frequency, System.Double dutyCycle, System.Double duration)
		{
			this.motion.PWM(port, frequency, dutyCycle, duration);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public System.Boolean CanSetPwmPort()
		{
			return this.motion.CanSetPWMPort;
		}
		/// <summary>
		/// Both base parsers return -1 for any input.
		/// </summary>
		protected virtual System.Int32 ParseResponse(System.String response)
		{
			return -1;
		}
		protected virtual System.Int32 ParseResponse(System.Byte[] response)
		{
			return -1;
		}
		protected virtual System.Boolean IsHomed()
		{
			return false;
		}
		protected virtual System.Boolean IsMoving()
		{
			return false;
		}
		/// <summary>
		/// Clearing isStarted ends the worker loop at its next check. The base version always
		/// returns false.
		/// </summary>
		protected virtual System.Boolean CancelRun()
		{
			this.isStarted = false;
			return false;
		}
		protected virtual System.Boolean SupportsRealtime()
		{
			return false;
		}
		/// <summary>
		/// These name, firmware, serial, description, axis name and unit getters each return a
		/// fixed StringDecoder result and ignore their arguments. GetSerialNumber and GetPortName
		/// use the same lookup value, so they return the same text.
		/// </summary>
		protected virtual System.String GetDeviceName()
		{
			return StringDecoder.DecodeString((System.Int32)(1266591437));
		}
		protected virtual System.String GetFirmwareVersion()
		{
			return StringDecoder.DecodeString4((System.Int32)(877434034));
		}
		protected virtual System.String GetSerialNumber()
		{
			return StringDecoder.Decode((System.Int32)(1825513560));
		}
		protected virtual System.String GetDescription()
		{
			return StringDecoder.DecodeString3((System.Int32)(1419167300));
		}
		protected virtual System.DateTime GetLastUpdate()
		{
			return System.DateTime.MinValue;
		}
		protected virtual System.String GetAxisName(System.Int32 axis)
		{
			return StringDecoder.DecodeString2((System.Int32)(673209530));
		}
		protected virtual System.String GetAxisUnit(System.Int32 axis)
		{
			return StringDecoder.ResolveString2((System.Int32)(2082973737));
		}
		/// <summary>
		/// Returns -1 for every axis, independent of the 800 defaults held in axisLimits.
		/// </summary>
		protected virtual System.Double GetAxisLimit(System.Int32 axis)
		{
			return -1;
		}
		protected virtual System.Double[] GetPortValues()
		{
			return new System.Double[0];
		}
		protected virtual void SetPortValue(System.Int32 port, System.Double value)
		{
			return ;
		}
		protected virtual void SetPortValues(System.Double[] values)
		{
			return ;
		}
		protected virtual System.Int32 GetBufferSize()
		{
			return 0;
		}
		protected virtual System.String GetPortName(System.Int32 port)
		{
			return StringDecoder.Decode((System.Int32)(1825513560));
		}
		protected virtual System.Int32 GetAxisState(System.Int32 axis)
		{
			return 0;
		}
		protected virtual System.Int32[] GetAxisValues()
		{
			return new System.Int32[0];
		}
		protected virtual void SetAxisValue(System.Int32 axis, System.Int32 value)
		{
			return ;
		}
		protected virtual void SetAxisValues(System.Int32[] values)
		{
			return ;
		}
		protected virtual System.Boolean TryApplyAxes(System.Int32[] values, System.Int32 mode)
		{
			return false;
		}
		protected virtual void SetPriority(System.Int32 priority)
		{
			return ;
		}
		protected virtual System.Int32 GetPriority(System.Int32 index)
		{
			return 0;
		}
		protected virtual void OnAxisChanged(System.Int32 axis)
		{
			return ;
		}
		protected virtual void OnPortChanged(System.Int32 port)
		{
			return ;
		}
		protected virtual void OnStarted()
		{
			return ;
		}
		protected virtual void OnStopped()
		{
			return ;
		}
		protected virtual void OnReset()
		{
			return ;
		}
		protected virtual void OnError(System.Int32 code)
		{
		}
		protected virtual void OnWarning(System.Int32 code)
		{
		}
		/// <summary>
		/// Progress values go to Initializer.ReportProgress; the base class keeps no copy.
		/// </summary>
		protected virtual void OnProgress(System.Int32 value)
		{
			Initializer.ReportProgress(value);
		}
		protected virtual void OnCompleted()
		{
			return ;
		}
		/// <summary>
		/// Equal indices mean there is no pending slot, and the method returns null. Otherwise it
		/// returns the slot at activeIndex.
		/// </summary>
		private AxisState GetCurrentState()
		{
			if (this.currentIndex == this.activeIndex)
			{
				return null;
			}
			return this.axisStates[this.activeIndex];
		}
		/// <summary>
		/// Moves activeIndex forward only when a slot is pending, wrapping through NextIndex.
		/// </summary>
		private void AdvanceIndex()
		{
			if (this.currentIndex != this.activeIndex)
			{
				this.activeIndex = this.NextIndex(this.activeIndex);
			}
			return ;
		}
		/// <summary>
		/// Resets both ring indices to 0, then loops while isStarted and isOpen are both true. When
		/// no slot is held it fetches the pending one. When a slot is held and IsStopRequested
		/// returns true, it advances and releases the slot. On exit both indices go back to 0.
		/// </summary>
		private void Worker_DoWork(System.Object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			MotionDeviceBase device = DecoderBase.GetArgument(e, 330, 301) as MotionDeviceBase;
			this.isStarted = true;
			this.activeIndex = 0;
			this.currentIndex = 0;
			while (this.isStarted & this.isOpen)
			{
				if (device.currentState == null)
				{
					this.currentState = this.GetCurrentState();
				}
				if (this.currentState != null && this.IsStopRequested())
				{
					this.AdvanceIndex();
					this.currentState = null;
				}
			}
			this.activeIndex = 0;
			this.currentIndex = 0;
		}
		/// <summary>
		/// The base returns false, so a fetched slot is never released by the worker loop unless a
		/// derived class overrides this.
		/// </summary>
		protected virtual System.Boolean IsStopRequested()
		{
			return false;
		}
		public virtual System.Boolean ShouldSkipState(AxisState state)
		{
			return false;
		}
		/// <summary>
		/// Increments the index and wraps to 0 at the ring length, so with twenty slots 19 becomes
		/// 0.
		/// </summary>
		private System.Int32 NextIndex(System.Int32 index)
		{
			if (((index = (index) + 1)) == this.axisStates.Length)
			{
				index = 0;
			}
			return index;
		}
		public void SetCountry(System.String country)
		{
			this.motion.SetCountry(country);
		}
		/// <summary>
		/// The value is passed through to the device, and the result is always false.
		/// </summary>
		public System.Boolean SetProperty(System.Int32 index, System.Object value)
		{
			this.motion.SetProperty(index, value);
			return false;
		}
		public System.Object GetProperty(System.Int32 index)
		{
			return this.motion.GetProperty(index);
		}
		public System.String GetPropertyString(System.Int32 index)
		{
			return this.motion.GetPropertyString(index);
		}
		public System.Int32 GetPropertiesCount()
		{
			return this.motion.GetPropertiesCount();
		}
		public System.Boolean HasUnreadData()
		{
			return false;
		}
		public System.Windows.Media.FontFamily GetDisplayFont(System.Int32 index)
		{
			return null;
		}
		public System.Int32[] GetAxisMap()
		{
			return new System.Int32[0];
		}
		public System.Int32[] GetPortMap()
		{
			return new System.Int32[0];
		}
		#endregion
		#region Fields
		/// <summary>
		/// Last commanded axis positions, written by WriteAxis and MoveAxes and zeroed by
		/// ResetAxes.
		/// </summary>
		protected System.Int32[] axisTargets;
		protected System.Double[] axisSpeeds;
		protected System.Int32[] axisLimits;
		protected System.Double[] axisAccelerations;
		protected System.Int32 pollInterval;
		protected System.Double[] portValues;
		protected System.Double[] writePortValues;
		protected System.Int32 axisCount;
		protected System.Int32 readPortCount;
		protected System.Int32 writePortCount;
		protected System.String lastMessage;
		protected System.Boolean isBusy;
		protected System.Int32 errorCode;
		protected System.Double speedFactor;
		/// <summary>
		/// In the ring, activeIndex is the slot being processed; it equals currentIndex when
		/// nothing is pending.
		/// </summary>
		protected AxisState[] axisStates;
		protected System.Int32 currentIndex;
		protected System.Int32 activeIndex;
		protected AxisState currentState;
		/// <summary>
		/// The worker loop needs both isStarted and isOpen, so CancelRun, CloseDevice or Dispose
		/// each stop it.
		/// </summary>
		protected System.Boolean isStarted;
		protected System.ComponentModel.BackgroundWorker worker;
		protected System.Boolean isOpen;
		protected Allocator calibration;
		/// <summary>
		/// The last feed above zero from a move the device accepted.
		/// </summary>
		protected System.Double lastValue;
		#endregion

		/// <summary>
		/// Each interface member passes straight through to a public method. In the base class
		/// IsModified always returns false, and GetIndexList and FormatHelper return empty arrays.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.SetProperty(index, value); }
		object IFontProvider.GetValue(int index) { return this.GetProperty(index); }
		string IFontProvider.GetLabel(int index) { return this.GetPropertyString(index); }
		int IFontProvider.GetCount() { return this.GetPropertiesCount(); }
		bool IFontProvider.IsModified() { return this.HasUnreadData(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetDisplayFont(index); }
		int[] IFontProvider.GetIndexList() { return this.GetAxisMap(); }
		int[] IFontProvider.FormatHelper() { return this.GetPortMap(); }
	}
}
