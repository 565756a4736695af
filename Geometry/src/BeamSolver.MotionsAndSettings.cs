/*
 * Turns machine commands into calls on the simulated motion devices, and tracks three on/off flags
 * from switch codes. It also finds motion types in library files on disk and saves and restores
 * the chosen device and numeric settings through the settings store. LoadMotionTypes must run
 * before CreateMotion or LoadSettings, because both search the type list it builds. LoadSettings
 * fills the devices that SaveSettings later writes back, and SaveSettings expects at least one
 * device and three axes to exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Media.Media3D;

using TORVITRO.Motion;

namespace Geometry
{

    /// <summary>
    /// Script Machine, define the Simulation Machine
    /// </summary>
    public partial class BeamSolver
    {
        /// <summary>
        /// Applies a machine command to the simulated devices
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool HandleInput(AxisState input)
        {
            // The active counter goes down once per call, whatever the command is, and the slot of
            // the last command handled is recorded before dispatch.
            activeCount--;
            activeSlot = input.Slot;

            // A command that matches none of the cases changes no device, yet the method still
            // returns true, so the result never shows whether anything was done.
            switch (input.Command)
            {
                case AxisSettings.Reset:
                    {
                        // Reset reaches every device, not just the one picked by DeviceIndex, and
                        // each gets the mode as an integer.
                        foreach (MotionDevice device in segments)
                        {
                            device.Reset((int)input.Mode);
                        }

                        break;
                    }

                case AxisSettings.Switch:
                    {
                        // The device applies the switch first, and then the same code and value
                        // may set one of the solver's own flags. DeviceIndex is not range-checked
                        // here.
                        segments[input.DeviceIndex].SetState(input.Code, input.Value);
                        UpdateFlags(input.Code, input.Value);
                        break;
                    }

                case AxisSettings.Move:
                    {
                        // The move goes only to the indexed device, along with its code and the X,
                        // Y, Z values.
                        segments[input.DeviceIndex].Move(input.Code, input.X, input.Y, input.Z);
                        break;
                    }
            }

            return true;
        }


        /// <summary>
        /// Updates the switch flags for the given code
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
        private void UpdateFlags(int code, int value)
        {
            // Each flag is true only when the value is exactly 1; any other value, such as 0 or 2,
            // clears it. Flags that differ only in their index field are tested one after another
            // rather than as alternatives. So if commandIndex and endIndex both held 5, a switch
            // with code 5 and value 1 would set both hasTarget and homing.
            if (code == commandIndex)
            {
                if (value == 1)
                {
                    hasTarget = true;
                }
                else
                {
                    hasTarget = false;
                }
            }

            if (code == auxAxisId)
            {
                if (value == 1)
                {
                    isDirty = true;
                }
                else
                {
                    isDirty = false;
                }
            }

            if (code == endIndex)
            {
                if (value == 1)
                {
                    homing = true;
                }
                else
                {
                    homing = false;
                }
            }
        }

        /// <summary>
        /// Looks for libraries that contain motions and creates an instance of each motion
        /// </summary>
        private void LoadMotionTypes()
        {
            // The list is replaced each time this runs, so instances from an earlier load are
            // dropped rather than duplicated.
            motions = new List<IMotion>();

            // The search folder sits under the application base directory. It is kept in lastName
            // as well as used here.
            lastName = AppInfo.GetBaseDirectory() + StringDecoder.DecodeString(540081899);

            DirectoryInfo directory = new DirectoryInfo(lastName);

            List<Assembly> assemblies = new List<Assembly>();

            // Only files matching the decoded pattern are looked at.
            FileInfo[] files = directory.GetFiles(StringDecoder.DecryptString2(687115267));

            if (files != null)
            {
                foreach (FileInfo file in files)
                {
                    // Files for which this check returns the decoded value are skipped; every
                    // other file is loaded as an assembly.
                    if (VertexBufferManager2.ReadSource(file.Name, 174, 240) != StringDecoder.DecodeString4(1467999015))
                    {
                        assemblies.Add(ElementInfo.LoadAssemblyFromFile(FileInfoHelper.GetFullName(file, 264, 290), 419, 486));
                    }
                }
            }


            List<Type> types = new List<Type>();

            foreach (Assembly assembly in assemblies)
            {
                // Types gathered from every loaded assembly go into one list before filtering.
                types.AddRange(PririTra.Script.Shape.Ⴄ(assembly, 505, 419));
            }


            motionTypes = new List<Type>();

            foreach (Type type in types)
            {
                List<Type> interfaces = new List<Type>(type.GetInterfaces());

                // Only concrete types that implement IMotion are kept, and abstract ones would
                // fail to instantiate anyway. The check looks at the full interface list, so a
                // type qualifies even through an inherited implementation.
                if (!type.IsAbstract && interfaces.Contains(typeof(IMotion)))
                {
                    motionTypes.Add(type);
                }
            }

            foreach (Type motionType in motionTypes)
            {
                // CreateInstance needs a public parameterless constructor and throws when there is
                // none. The as-cast with the null check keeps any null result out of the list.
                IMotion motion = (Activator.CreateInstance(motionType) as IMotion);

                if ((motion != null))
                {
                    motions.Add(motion);
                }
            }
        }


        /// <summary>
        /// Creates a motion of the matching loaded type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public IMotion CreateMotion(Type type)
        {
            // The first candidate that passes the test wins, so the order of the type list decides
            // between several matches. The method throws if motionTypes has not yet been built by
            // LoadMotionTypes.
            foreach (Type candidate in motionTypes)
            {
                if ((PririTra.Script.Block.Ⴗ(candidate, type, 842, 885)))
                {
                    return (Activator.CreateInstance(candidate) as IMotion);
                }
            }

            // Null means no loaded type matched, and the caller gets it back unchecked.
            return null;
        }

        /// <summary>
        /// Loads the machine and its settings
        /// </summary>
        public void LoadSettings()
        {
            // The stored selection is read with a decoded fallback, so a missing entry still gives
            // a string to compare.
            string selected = SettingsStore2.FieldAccessor.GetString(StringDecoder.DecodeString(540081898), StringDecoder.ResolveString(1017064632));

            if (selected == StringDecoder.DecodeString2(1906432652))
            {
                // If the selection equals this decoded value, a device is built from the first
                // listed motion, which needs the list to hold at least one entry.
                this.AddDevice(new MotionDevice(CreateMotion(Motions[0].GetType())));
            }
            else
            {
                for (int index = 0; index < Motions.Count; index++)
                {
                    // Otherwise the selection is matched against each motion's manufacturer and
                    // model joined by a separator, and only the first match adds a device. If
                    // nothing matches, no device is added.
                    if (selected == Motions[index].GetManufacturer() + StringDecoder.DecodeString6(224054029) + Motions[index].GetModel())
                    {
                        this.AddDevice(new MotionDevice(CreateMotion(Motions[index].GetType())));
                        break;
                    }
                }
            }

            int deviceIndex = 0;

            foreach (MotionDevice device in segments)
            {
                int parameterIndex = 0;

                while ((parameterIndex < device.GetParameterCount()))
                {
                    // Each parameter key is a prefix, the device index, a separator and the
                    // parameter index, giving a distinct key for device 0 parameter 2 and device 1
                    // parameter 2. A null result leaves that parameter at the device's own value.
                    object value = SettingsStore2.FieldAccessor.GetValue(StringDecoder.DecodeString(540081897) + deviceIndex + StringDecoder.Decrypt(957506323) + parameterIndex);

                    if ((value != null))
                    {
                        device.SetParameter(parameterIndex, value);
                    }

                    parameterIndex++;
                }

                deviceIndex++;
            }
            // Each axis is given its lookup name before ReadSettings, so the name has to be set
            // first.
            axes[0].LookupName = StringDecoder.DecodeString5(1434660710);
            axes[0].ReadSettings();

            axes[1].LookupName = StringDecoder.DecodeString2(1906432908);
            axes[1].ReadSettings();

            axes[2].LookupName = StringDecoder.DecryptString(1890623935);
            axes[2].ReadSettings();

            // Every read passes the field's current value as the default, so a missing key leaves
            // the field as it was.
            commandIndex = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString3(1540053194), commandIndex);
            offsetY = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecryptString(1890623930), offsetY);

            scale = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467999014), scale);
            pivotIndex = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString(540081896), pivotIndex);

            endIndex = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString2(1906432911), endIndex);
            auxAxisId = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecryptString2(687115266), auxAxisId);
            cursor = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString6(224053969), cursor);

            angleX = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434660706), angleX);
            angleY = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064520), angleY);
            angleZ = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506322), angleZ);

            gainF = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString3(1540053195), gainF);
            repeatCount = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecryptString(1890623931), repeatCount);

            cycleCount = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString4(1467999013), cycleCount);
            auxDirection = SettingsStore2.FieldAccessor.GetInt(StringDecoder.DecodeString(540081879), auxDirection);

            // The position is rebuilt only when at least three axes are present; otherwise the
            // method returns and position keeps its earlier value.
            if ((axes.Count < 3))
            {
                return;
            }

            position = new Point3D(axes[0].Tolerance, axes[1].Tolerance, axes[2].Tolerance);
        }

        /// <summary>
        /// Saves the machine and its settings
        /// </summary>
        public void SaveSettings()
        {
            // The saved selection joins manufacturer and model from the first device only, so
            // segments must hold at least one device when this runs.
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053968), segments[0].GetManufacturer() + StringDecoder.DecodeString4(1467998739) + segments[0].GetModel());

            int deviceIndex = 0;

            foreach (MotionDevice device in segments)
            {
                int parameterIndex = 0;

                while ((parameterIndex < device.GetParameterCount()))
                {
                    object value = device.GetParameter(parameterIndex);

                    // For an array parameter only its first element is stored, so a three-element
                    // array saves just element 0.
                    if ((value is Array))
                    {
                        SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString5(1434660707) + deviceIndex + StringDecoder.DecodeString(540081878) + parameterIndex, ((Array)value).GetValue(0));
                    }
                    else
                    {
                        SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053967) + deviceIndex + StringDecoder.DecodeString4(1467999012) + parameterIndex, value);
                    }

                    parameterIndex++;
                }

                deviceIndex++;
            }
            // These writes use the lookup names the axes received in LoadSettings.
            axes[0].WriteSettings();
            axes[1].WriteSettings();
            axes[2].WriteSettings();

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432910), commandIndex);

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467999011), offsetY);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053188), scale);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064523), pivotIndex);

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053966), endIndex);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432905), auxAxisId);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467999010), cursor);

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053189), angleX);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064520), angleY);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053965), angleZ);

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString2(1906432904), gainF);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467999009), repeatCount);

            SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540053190), cycleCount);
            SettingsStore2.FieldAccessor.SetValue(StringDecoder.ResolveString(1017064522), auxDirection);
        }

        /// <summary>
        /// Returns the runtime type of the value and throws if value is null.
        /// </summary>
        internal static Type GetObjectType(object value, int key, int check)
        {
            return value.GetType();
        }

        /// <summary>
        /// The comparison turns on key and check: when their XOR is 37 the result is left &gt;
        /// right, and in every other case it is left &lt; right.
        /// </summary>
        internal static bool IsLessThan(decimal left, decimal right, int key, int check)
        {
            if ((check ^ key) == 37)
            {
                return left > right;
            }

            return left < right;
        }

        /// <summary>
        /// The handler is invoked directly on the caller's thread, so a null handler throws here.
        /// </summary>
        internal static void RaiseCollectionChanged(CollectionChangeEventHandler handler, object sender, CollectionChangeEventArgs args, int key, int check)
        {
            handler(sender, args);
        }

        /// <summary>
        /// Returns the window handle held by the given HwndSource.
        /// </summary>
        internal static IntPtr GetWindowHandle(HwndSource source, int key, int check)
        {
            return source.Handle;
        }


    }
}
