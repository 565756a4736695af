/*
 * Connects the allocator to motion hardware. LoadMotions finds IMotion plugin types by reflection
 * and keeps one instance of each. RefreshDevices picks a plugin from a stored setting, wraps a
 * fresh instance in a MotionDeviceBase command, and restores device properties, entry settings and
 * scalar parameters. DumpDeviceState writes the same groups back. ProcessMessage sends incoming
 * axis messages to those commands and keeps three flags in step with the configured indexes.
 */
namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows.Media.Media3D;
    using TORVITRO.Motion;

    public partial class Allocator
    {
        /// <summary>
        /// Each message decrements pendingCount2 and copies its Mode into EntryIndex before
        /// dispatch, so profiles with no case here still change both. The result is true for every
        /// message.
        /// </summary>
        public bool ProcessMessage(AxisState message)
        {
            pendingCount2--;
            EntryIndex = message.Mode;
            switch (message.Profile)
            {
                case AxisProfile.PauseAll:
                    // Threshold is cast to int, dropping any fraction, and sent to every command.
                    foreach (MotionDeviceBase command in Commands)
                    {
                        command.PauseAxis((int)message.Threshold);
                    }
                    break;
                case AxisProfile.SetOutput:
                    // Priority chooses the device. After the port write, the same index and value
                    // update the local flags, so they follow each output sent.
                    Commands[message.Priority].WritePortValue(message.Sequence, message.Revision);

                    ApplyAxisState(message.Sequence, message.Revision);
                    break;
                case AxisProfile.StartPwm:
                    Commands[message.Priority].StartPwm(message.Sequence, message.Scale, message.Offset, message.Tolerance);
                    break;
            }
            return true;
        }

        /// <summary>
        /// The three checks are independent. If two configured indexes are equal, one write sets
        /// both flags. For example, with lastIndex = 5 and anchorIndexB = 5, index 5 with state 1
        /// sets isDirty and isLocked. Only state 1 sets a flag; 0, 2 or any other value clears it.
        /// An index matching none of the fields changes nothing.
        /// </summary>
        private void ApplyAxisState(int index, int state)
        {
            if (index == lastIndex)
            {
                if (state == 1)
                {
                    isDirty = true;
                }
                else
                {
                    isDirty = false;
                }
            }
            if (index == anchorIndexB)
            {
                if (state == 1)
                {
                    isLocked = true;
                }
                else
                {
                    isLocked = false;
                }
            }
            if (index == anchorIndexA)
            {
                if (state == 1)
                {
                    hasPendingA = true;
                }
                else
                {
                    hasPendingA = false;
                }
            }
        }

        /// <summary>
        /// Builds the plugin list: every matching file in the motion folder is loaded as an
        /// assembly, and each exported non-abstract type that implements IMotion is kept. Types
        /// whose instance does not cast to IMotion stay in motionTypes but get no entry in motions.
        /// </summary>
        private void LoadMotions()
        {
            motions = new List<IMotion>();
            motionDirectory = CuboidModel.Concat(AppPaths.GetApplicationDirectory(), StringDecoder.ResolveString2(2082974003), 131, 232);
            DirectoryInfo directory = new DirectoryInfo(motionDirectory);
            List<Assembly> assemblies = new List<Assembly>();
            FileInfo[] files = ToolpathLayer.GetFiles(directory, StringDecoder.DecodeString(1266591698), 517, 576);
            // A null file array is skipped, leaving the assembly list empty and the type lists
            // empty too.
            if (files != null)
            {
                foreach (FileInfo file in files)
                {
                    // Only files whose normalized name part passes the match are loaded. A file
                    // that fails to load as an assembly stops the whole scan.
                    if (Drill2.MatchesName(Encoder.Normalize(LicenseStore.SelectNamePart(file, 173, 145), 646, 730), StringDecoder.ResolveString3(1195819858), 512, 551))
                    {
                        assemblies.Add(RulerElement.LoadAssemblyFile(ScriptHost.GetFullPath(file, 170, 154), 810, 843));
                    }
                }
            }
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                types.AddRange(ModelView.GetAssemblyTypes(assembly, 445, 509));
            }
            motionTypes = new List<Type>();
            foreach (Type type in types)
            {
                List<Type> interfaces = new List<Type>(PririTra.Script.CamScriptInterface.GetInterfaces(type, 643, 708));
                // Interface types are abstract, so only concrete classes that list IMotion among
                // their interfaces are kept.
                if (!type.IsAbstract && interfaces.Contains(PathOutline.ResolveType(typeof(IMotion).TypeHandle, 426, 415)))
                {
                    motionTypes.Add(type);
                }
            }
            foreach (Type motionType in motionTypes)
            {
                // Activator.CreateInstance(Type) needs a public parameterless constructor, so a
                // matching type without one throws here.
                IMotion motion = Activator.CreateInstance(motionType) as IMotion;
                if (motion != null)
                {
                    motions.Add(motion);
                }
            }
        }

        /// <summary>
        /// Searches only the types LoadMotions found and returns a new instance of the first match.
        /// This instance is separate from the one held in motions. The result is null when the type
        /// was not discovered, or when the created object does not cast to IMotion.
        /// </summary>
        public IMotion CreateMotion(Type type)
        {
            foreach (Type motionType in motionTypes)
            {
                if (ColorConverter.AreSameType(motionType, type, 320, 291))
                {
                    return Rect3DDialog.CreateInstanceOf(motionType, 386, 390) as IMotion;
                }
            }
            return null;
        }

        public void RefreshDevices()
        {
            // アセンブリからモータ情報を作る
            string address = FontFactory.Api.GetString(StringDecoder.ResolveString2(2082974002), StringDecoder.DecodeString4(877434034));
            // When the stored value passes the match, a device is added only if some motion's
            // manufacturer, a separator and its model join to exactly that value. If none does, no
            // command is added. Otherwise the first motion is used, which requires at least one
            // entry in Motions.
            if (Drill2.MatchesName(address, StringDecoder.DecodeString3(1419167300), 13, 42))
            {
                for (int i = 0; i < Motions.Count; i++)
                {
                    if (MeshBuilder.StringEquals(address, SyntaxColorizer.JoinThree(Motions[i].GetManufacturer(), StringDecoder.DecodeString5(1122166699), Motions[i].GetModel(), 795, 775), 729, 754))
                    {
                        // The break keeps this to a single device, even when several motions share
                        // the same manufacturer and model.
                        AddCommand(new MotionDeviceBase(CreateMotion(HatchEntity.GetObjectType(Motions[i], 938, 928))));
                        break;
                    }
                }
            }
            else
            {
                AddCommand(new MotionDeviceBase(CreateMotion(HatchEntity.GetObjectType(Motions[0], 321, 331))));
            }
            // m numbers the devices in enumeration order and j numbers their properties. Together
            // they form the key, so property 2 of the second device is read under a key built from
            // 1 and 2.
            int m = 0;
            foreach (MotionDeviceBase i in Commands)
            {
                for (int j = 0; j < i.GetPropertiesCount(); j++)
                {
                    object jj = FontFactory.Api.GetValue(SyntaxColorizer.JoinFour(StringDecoder.ResolveString2(2082974001), m.ToString(), StringDecoder.ResolveString(1296867327), j.ToString(), 274, 358));
                    // A missing value leaves that property as the device already has it.
                    if (jj != null)
                    {
                        i.SetProperty(j, jj);
                    }
                }
                m++;
            }
            // SourceKey is set on each entry before LoadSettings, so each entry loads from its own
            // key. Entries must hold at least three items here.
            Entries[0].SourceKey = StringDecoder.DecryptString(65596975);
            Entries[0].LoadSettings();
            Entries[1].SourceKey = StringDecoder.DecodeString3(1419167412);
            Entries[1].LoadSettings();
            Entries[2].SourceKey = StringDecoder.Decode(1825513797);
            Entries[2].LoadSettings();
            // Each read passes the current field value as the default, so a missing setting keeps
            // the value already in memory.
            lastIndex = FontFactory.Api.GetInt(StringDecoder.DecodeString2(673209787), lastIndex);
            hoverIndex = FontFactory.Api.GetInt(StringDecoder.Decode(1825513794), hoverIndex);
            duration = FontFactory.Api.GetDouble(StringDecoder.ResolveString3(1195819861), duration);
            firstPinIndex = FontFactory.Api.GetInt(StringDecoder.ResolveString2(2082974000), firstPinIndex);
            anchorIndexA = FontFactory.Api.GetInt(StringDecoder.DecodeString3(1419167415), anchorIndexA);
            anchorIndexB = FontFactory.Api.GetInt(StringDecoder.DecodeString(1266591697), anchorIndexB);
            iterations = FontFactory.Api.GetInt(StringDecoder.DecodeString5(1122166683), iterations);
            speedX = FontFactory.Api.GetDouble(StringDecoder.DecryptString(65596971), speedX);
            speedY = FontFactory.Api.GetDouble(StringDecoder.DecodeString4(877433938), speedY);
            speedZ = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296867326), speedZ);
            accelerationZ = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209786), accelerationZ);
            stepCount = FontFactory.Api.GetInt(StringDecoder.Decode(1825513793), stepCount);
            holdCount = FontFactory.Api.GetInt(StringDecoder.ResolveString3(1195819860), holdCount);
            level = FontFactory.Api.GetInt(StringDecoder.ResolveString2(2082974007), level);

            // The restored position uses the Margin of the first three entries as X, Y and Z,
            // taken after their settings are loaded.
            if (Entries.Count >= 3)
            {
                position = new Point3D(Entries[0].Margin, Entries[1].Margin, Entries[2].Margin);
            }
        }

        /// <summary>
        /// Commands[0] must exist. Its manufacturer and model are joined with a separator and
        /// stored under one key, in the same shape that RefreshDevices compares against.
        /// </summary>
        public void DumpDeviceState()
        {
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166372), SyntaxColorizer.JoinThree(Commands[0].ReadManufacturer(), StringDecoder.ResolveString3(1195819629), Commands[0].ReadModel(), 871, 891));
            int j = 0;
            foreach (MotionDeviceBase i in Commands)
            {
                // The loops number devices and properties in the same way as the reads in
                // RefreshDevices. With the same device order, each value lands under the key it
                // was read from.
                for (int k = 0; k < i.GetPropertiesCount(); k++)
                {
                    object r = i.GetProperty(k);
                    // Array-valued properties are not stored whole. They are passed through
                    // GetArrayValue with argument 0, and only the result is saved.
                    if (r is Array)
                    {
                        FontFactory.Api.SetValue(SyntaxColorizer.JoinFour(StringDecoder.DecryptString(65596968), j.ToString(), StringDecoder.ResolveString2(2082974006), k.ToString(), 128, 244), CurveGeometry.GetArrayValue((Array)r, 0, 192, 135));
                    }
                    else
                    {
                        FontFactory.Api.SetValue(SyntaxColorizer.JoinFour(StringDecoder.DecodeString5(1122166373), j.ToString(), StringDecoder.ResolveString3(1195819863), k.ToString(), 288, 340), r);
                    }
                }
                j++;
            }
            // Each entry saves through its own SaveSettings. The scalar fields follow under their
            // own keys.
            Entries[0].SaveSettings();
            Entries[1].SaveSettings();
            Entries[2].SaveSettings();
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167414), lastIndex);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819862), hoverIndex);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209781), duration);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877433937), firstPinIndex);
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166374), anchorIndexA);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167409), anchorIndexB);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819865), iterations);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209780), speedX);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877433938), speedY);
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166375), speedZ);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167408), accelerationZ);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195819864), stepCount);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209783), holdCount);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877433936), level);
        }
    }
}
