/*
 * Presents a motion device's settings as an indexed property list with one extra entry, index 0,
 * that chooses which motion type the allocator holds as its first command. Index 0 is resolved
 * against the allocator's Motions list and its commands. Every other index is shifted down by one
 * and forwarded to the motion given to the constructor. Reading index 0 can itself add a command
 * when the allocator has none.
 */
namespace Geometry
{
    public partial class PrinterPropertyAdapter : ItemNode
    {
        /// <summary>
        /// Receives every property call for indices 1 and up; SetPropertyValue does not replace it
        /// when index 0 changes the allocator's device.
        /// </summary>
        private TORVITRO.Motion.IMotion motion;
        private Allocator allocator;

        public PrinterPropertyAdapter(Allocator allocator, TORVITRO.Motion.IMotion motion)
        {
            this.motion = motion;
            this.allocator = allocator;
        }

        public bool SetPropertyValue(int index, object value)
        {
            if (index != 0)
            {
                // Index n maps to motion property n-1; for example, index 3 writes motion property
                // 2.
                this.motion.SetProperty(index - 1, value);
                return false;
            }

            // At index 0 the value must be a string array whose first element is the chosen label,
            // otherwise the cast throws.
            string selected = ((string[])value)[0];
            if (allocator.PatchCount > 0)
            {
                // The replacement device is built only when the selection differs from the existing
                // first command's manufacturer-and-model text.
                if (allocator.GetCommand(0).ReadManufacturer() + StringDecoder.ResolveString(1296866926) + allocator.GetCommand(0).ReadModel() != selected)
                {
                    // The old command is removed before the search, so if no Motions entry
                    // matches, the allocator is left with one fewer command.
                    allocator.RemoveCommand(0);
                    for (int i = 0; i < allocator.Motions.Count; i++)
                    {
                        if (selected == allocator.Motions[i].GetManufacturer() + StringDecoder.DecodeString2(673209586) + allocator.Motions[i].GetModel())
                        {
                            allocator.AddCommand(new MotionDeviceBase(allocator.CreateMotion(allocator.Motions[i].GetType())));
                            // Only the first matching motion type is created.
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no commands yet, the first matching motion is appended; nothing is added
                // when no label matches.
                for (int i = 0; i < allocator.Motions.Count; i++)
                {
                    if (selected == allocator.Motions[i].GetManufacturer() + StringDecoder.ResolveString2(2082973707) + allocator.Motions[i].GetModel())
                    {
                        allocator.AddCommand(new MotionDeviceBase(allocator.CreateMotion(allocator.Motions[i].GetType())));
                        break;
                    }
                }
            }
            return false;
        }

        public object GetPropertyValue(int index)
        {
            if (index != 0)
            {
                return this.motion.GetProperty(index - 1);
            }

            // Slot 0 holds the current selection and slots 1 onward each Motions label; for
            // example, two motions give a three-element array.
            string[] names = new string[allocator.Motions.Count + 1];
            // With no commands and at least one motion, the first motion is created so a selection
            // exists; with neither, slot 0 stays null.
            if (allocator.PatchCount == 0 && allocator.Motions.Count > 0)
            {
                names[0] = allocator.Motions[0].GetManufacturer() + StringDecoder.ResolveString2(2082973707) + allocator.Motions[0].GetModel();
                allocator.AddCommand(new MotionDeviceBase(allocator.CreateMotion(allocator.Motions[0].GetType())));
            }
            else if (allocator.PatchCount > 0)
            {
                names[0] = allocator.GetCommand(0).ReadManufacturer() + StringDecoder.ResolveString3(1195819629) + allocator.GetCommand(0).ReadModel();
            }

            for (int i = 0; i < allocator.Motions.Count; i++)
            {
                names[i + 1] = allocator.Motions[i].GetManufacturer() + StringDecoder.DecodeString5(1122166699) + allocator.Motions[i].GetModel();
            }
            return names;
        }

        public string GetPropertyText(int index)
        {
            if (index == 0)
            {
                return Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819667));
            }
            return this.motion.GetPropertyString(index - 1);
        }

        public int GetPropertyCount()
        {
            // The extra one counts the selector at index 0.
            return this.motion.GetPropertiesCount() + 1;
        }

        public bool IsReadOnly()
        {
            return false;
        }

        public System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        public int[] GetHiddenIndices()
        {
            // Empty arrays, not null, mean no hidden or dependent indices.
            return new int[0];
        }

        public int[] GetDependentIndices()
        {
            return new int[0];
        }
    }
}
