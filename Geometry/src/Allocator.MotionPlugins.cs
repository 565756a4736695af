/*
 * Carries out queued axis commands on the attached motion devices, finds and creates IMotion
 * implementations from assemblies in a script folder, and saves and restores the device choice and
 * settings through PropertyBag2.Instance. LoadMotions has to run before CreateMotion or
 * RefreshState, because it assigns the motionTypes list that both of them read. RefreshState
 * attaches a device and then pushes stored property values into every device in cells, and
 * LogState writes the same kinds of values back. Output writes in ProcessUpdate also update the
 * isActive, isHolding and isDone flags through ApplyBounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PririTra.Script;
using TORVITRO.Motion;

namespace Geometry
{
	public partial class Allocator
	{
		/// <summary>
		/// Handles one buffered command. pendingCount goes down on every call, even when the
		/// profile matches no case, and the method always returns true. Pause goes to every device
		/// in cells, while WriteOutput and SetPwm go only to the device at index buffer.Mode.
		/// </summary>
		public bool ProcessUpdate(AxisBuffer buffer)
		{
			pendingCount--;
			CharReader = buffer.Cycles;
			switch (buffer.Profile)
			{
			case AxisCommand.Pause:
				foreach (MotionDevice device in cells)
				{
					device.PauseAxis((int)buffer.TargetPosition);
				}
				break;
			case AxisCommand.WriteOutput:
				cells[buffer.Mode].WriteOutputPort(buffer.SampleCount, buffer.BufferSize);
				// The output write happens first, so the flags follow the port value that was just
				// sent.
				ApplyBounds(buffer.SampleCount, buffer.BufferSize);
				break;
			case AxisCommand.SetPwm:
				cells[buffer.Mode].SetPwm(buffer.SampleCount, buffer.Offset, buffer.Scale, buffer.Ratio);
				break;
			}
			return true;
		}

		/// <summary>
		/// The three checks are independent, so if two codes hold the same port number, one write
		/// updates both flags. A flag becomes true only when value is exactly 1; for example, value
		/// 2 on the channelCode port sets isActive to false.
		/// </summary>
		private void ApplyBounds(int port, int value)
		{
			if (port == channelCode)
			{
				isActive = value == 1;
			}
			if (port == deviceCode)
			{
				isHolding = value == 1;
			}
			if (port == rangeStart)
			{
				isDone = value == 1;
			}
		}

		private void LoadMotions()
		{
			// The lists are rebuilt on each call, so calling this again replaces the earlier
			// instances.
			motions = new List<IMotion>();
			scriptFolder = PageEnumerator.JoinText(AppPaths.GetBaseDirectory(), StringDecoder.DecodeText(1401823055), 313, 305);
			DirectoryInfo directory = new DirectoryInfo(scriptFolder);
			List<Assembly> assemblies = new List<Assembly>();
			FileInfo[] files = Shape.FindFiles(directory, StringDecoder.DecryptString2(920046607), 388, 468);
			if (files != null)
			{
				foreach (FileInfo file in files)
				{
					// Only files that pass this check on their lower-cased file name are loaded as
					// assemblies.
					if (CrossShape.IsDifferent(ItemListEventArgs.LowerCaseText(EntryCollection.GetFileName(file, 978, 961), 99, 57), StringDecoder.DecodeString4(978986672), 203, 173))
					{
						assemblies.Add(PackageHeader.LoadAssemblyFile(PromptShape.GetNameOrExtension(file, 997, 985), 847, 820));
					}
				}
			}
			List<Type> types = new List<Type>();
			foreach (Assembly assembly in assemblies)
			{
				types.AddRange(StrokeGeometry.GetAssemblyTypes(assembly, 671, 717));
			}
			motionTypes = new List<Type>();
			foreach (Type type in types)
			{
				List<Type> interfaces = new List<Type>(PropertyBag4.GetInterfaceTypes(type, 887, 806));
				// Only concrete types that list IMotion among their interfaces are kept.
				if (!type.IsAbstract && interfaces.Contains(ColorTextBox.ResolveType(typeof(IMotion).TypeHandle, 913, 969)))
				{
					motionTypes.Add(type);
				}
			}
			foreach (Type type in motionTypes)
			{
				// Activator.CreateInstance(Type) needs a public parameterless constructor and
				// throws MissingMethodException when there is none. The as-cast and the null check
				// drop any result that is not an IMotion.
				IMotion motion = Activator.CreateInstance(type) as IMotion;
				if (motion != null)
				{
					motions.Add(motion);
				}
			}
		}

		/// <summary>
		/// Returns a new instance of the first entry in motionTypes that matches motionType, or
		/// null if none matches. The instance comes from the same list that LoadMotions filled.
		/// </summary>
		public IMotion CreateMotion(Type motionType)
		{
			foreach (Type type in motionTypes)
			{
				if (ScriptSession.AreTypesEqual(type, motionType, 29, 113))
				{
					return ArcShape2.CreateInstance(type, 441, 435) as IMotion;
				}
			}
			return null;
		}

		public void RefreshState()
		{
			string selected = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeText(1401823040), StringDecoder.DecodeString2(417595552));
			// When this check fails, the first available device is used, so GetAvailableDevices
			// must return at least one entry. Otherwise the stored text is compared with each
			// device's manufacturer, a separator and its model, and the first match wins; if
			// nothing matches, no row is attached.
			if (!CrossShape.IsDifferent(selected, StringDecoder.DecodeString3(1596659218), 283, 381))
			{
				AttachRow(new MotionDevice(CreateMotion(MillTool.GetObjectType(GetAvailableDevices()[0], 775, 791))));
			}
			else
			{
				for (int i = 0; i < GetAvailableDevices().Count; i++)
				{
					if (PolylineVisual3D.StringEquals(selected, ShapeBody.JoinThree(GetAvailableDevices()[i].GetManufacturer(), StringDecoder.ResolveCachedString(1265197037), GetAvailableDevices()[i].GetModel(), 987, 931), 243, 153))
					{
						AttachRow(new MotionDevice(CreateMotion(MillTool.GetObjectType(GetAvailableDevices()[i], 498, 482))));
						break;
					}
				}
			}
			// index counts devices in cells order, so a stored value is tied to a device's
			// position in the list and to its property number, not to the device itself.
			int index = 0;
			foreach (MotionDevice device in cells)
			{
				for (int i = 0; i < device.GetPropertyCount(); i++)
				{
					object value = PropertyBag2.Instance.GetValue(SlideGroup.Concatenate(StringDecoder.DecodeText(1401823041), index.ToString(), StringDecoder.DecodeString(1390533491), i.ToString(), 284, 275));
					// A missing key gives null, and the device then keeps its current value.
					if (value != null)
					{
						device.SetPropertyValue(i, value);
					}
				}
				index++;
			}
			columns[0].Name = StringDecoder.DecryptString(428063104);
			columns[0].LoadSettings();
			columns[1].Name = StringDecoder.DecodeString3(1596659470);
			columns[1].LoadSettings();
			columns[2].Name = StringDecoder.DecryptString3(871140012);
			columns[2].LoadSettings();
			// Each field is passed as its own default, so a missing setting leaves the field
			// unchanged.
			channelCode = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString4(1188681311), channelCode);
			frameCode = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString3(871140001), frameCode);
			delaySecondsTotal = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986679), delaySecondsTotal);
			maxX = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeText(1401823042), maxX);
			rangeStart = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString3(1596659471), rangeStart);
			deviceCode = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString2(920046606), deviceCode);
			mode = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.ResolveCachedString(1265196681), mode);
			scaleX = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063111), scaleX);
			scaleY = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595813), scaleY);
			scaleZ = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString(1390533490), scaleZ);
			offsetY = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681310), offsetY);
			colorIndex = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString3(871140000), colorIndex);
			segments = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeString4(978986678), segments);
			lastState = PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecodeText(1401823043), lastState);
			// The three column thresholds become the X, Y and Z of position.
			if (columns.Count >= 3)
			{
				position = new Point3D(columns[0].Threshold, columns[1].Threshold, columns[2].Threshold);
			}
		}

		public void LogState()
		{
			// Only cells[0] is recorded as the selected device, so cells must not be empty.
			PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196686), ShapeBody.JoinThree(cells[0].GetManufacturerName(), StringDecoder.DecodeString4(978986941), cells[0].GetModelNumber(), 572, 580));
			int index = 0;
			foreach (MotionDevice device in cells)
			{
				for (int i = 0; i < device.GetPropertyCount(); i++)
				{
					object value = device.GetPropertyObject(i);
					Array array = value as Array;
					// For an array value, only the element at index 0 is stored.
					if (array != null)
					{
						PropertyBag2.Instance.SetValue(SlideGroup.Concatenate(StringDecoder.DecryptString(428063108), index.ToString(), StringDecoder.DecodeText(1401823044), i.ToString(), 873, 870), ApplicationHelpers.GetArrayValue(array, 0, 777, 775));
					}
					else
					{
						PropertyBag2.Instance.SetValue(SlideGroup.Concatenate(StringDecoder.ResolveCachedString(1265196687), index.ToString(), StringDecoder.DecodeString4(978986677), i.ToString(), 306, 317), value);
					}
				}
				index++;
			}
			columns[0].SaveSettings();
			columns[1].SaveSettings();
			columns[2].SaveSettings();
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659456), channelCode);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986676), frameCode);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681297), delaySecondsTotal);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595812), maxX);
			PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196684), rangeStart);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659457), deviceCode);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986683), mode);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681296), scaleX);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595813), scaleY);
			PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196685), scaleZ);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659458), offsetY);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986682), colorIndex);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681299), segments);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595815), lastState);
		}

		[System.Security.SecuritySafeCritical]
		static Allocator()
		{
			StringDecoder.Initialize();
		}

		/// <summary>
		/// The change is applied only when first XOR second equals 37. For example, 0 and 37 apply
		/// it, while 1 and 37 give 36 and leave the element as it is.
		/// </summary>
		internal static void SetElementEnabled(UIElement element, bool isEnabled, int first, int second)
		{
			if (37 == (second ^ first))
			{
				element.IsEnabled = isEnabled;
			}
		}

		/// <summary>
		/// The brush is set only when first XOR second equals 28. For example, 10 (01010) XOR 22
		/// (10110) gives 11100, which is 28, so the brush is applied.
		/// </summary>
		internal static void SetForeground(Control control, Brush brush, int first, int second)
		{
			if (28 == (second ^ first))
			{
				control.Foreground = brush;
			}
		}
	}
}
