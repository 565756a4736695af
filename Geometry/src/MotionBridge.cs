using System;
using TORVITRO.Motion;

namespace Geometry
{
    public class MotionBridge : IPathElement
    {

        private IMotion motion;
        private BeamSolver solver;

        /// <summary>
        /// The solver supplies the device list and candidate motions for property 0, and the motion
        /// handles every other property index after it is shifted down by one.
        /// </summary>
        public MotionBridge(BeamSolver solver, IMotion motion)
        {
            this.motion = motion;
            this.solver = solver;
        }

        /// <summary>
        /// Property 0 expects a string array and uses only its first element, so any other value
        /// type or an empty array throws here. Every other index is passed to the motion one lower;
        /// for example, index 3 sets the motion's property 2. The method returns false on every
        /// path.
        /// </summary>
        public bool TryMatchAndSetProperty(int index, object value)
        {
            String portName;
            int i,j;
            switch (index)
            {
                case 0:
                    portName = ((String[])value)[0];

                    // When a device exists, its label is compared first. If Gauge.NotEquals
                    // returns false, the switch exits and the current device is kept.
                    if (solver.ChannelCount > 0)
                    {
                        if (!Gauge.NotEquals(SplineShape.SelectString(solver.GetDevice(0).GetManufacturer(), StringDecoder.Decrypt(957506222), solver.GetDevice(0).GetModel(), 133, 254), portName, 83, 59))
                            break;

                        // The current device is removed before the search. If no motion label
                        // matches portName, the solver ends up with no device.
                        solver.RemoveDevice(0);
                        // The first motion whose label matches portName wins, and the break stops
                        // further matches from adding a second device.
                        for (i = 0; i < solver.Motions.Count; i++)
                        {
                            if (ArcSegment.StringsEqual(portName, SplineShape.SelectString(solver.Motions[i].GetManufacturer(), StringDecoder.DecodeString3(1540053405), solver.Motions[i].GetModel(), 181, 206), 29, 111))
                            {
                                solver.AddDevice(new MotionDevice(solver.CreateMotion(BeamSolver.GetObjectType(solver.Motions[i], 92, 120))));
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no device present, the same search runs and adds a device only on a
                        // match.
                        for (j = 0; j < solver.Motions.Count; j++)
                        {
                            if (ArcSegment.StringsEqual(portName, SplineShape.SelectString(solver.Motions[j].GetManufacturer(), StringDecoder.DecodeString(540082119), solver.Motions[j].GetModel(), 910, 1013), 771, 881))
                            {
                                solver.AddDevice(new MotionDevice(solver.CreateMotion(BeamSolver.GetObjectType(solver.Motions[j], 15, 43))));
                                break;
                            }
                        }
                    }

                    break;

                default:

                    motion.SetProperty(index - 1, value);

                    break;
            }
            return false;
        }

        /// <summary>
        /// Property 0 returns a list of port labels, and other indices read the motion's property
        /// one lower.
        /// </summary>
        public object GetPropertyValue(int index)
        {
            string[] portNames;
            int i;

            switch (index)
            {
                case 0:
                    // Slot 0 holds the current device's label and the remaining slots hold one
                    // label per motion. With two motions, for example, the array has length 3.
                    portNames = new String[solver.Motions.Count + 1];

                    // Reading this property creates a device for the first motion when the solver
                    // has none. As a result, a later read takes the ChannelCount > 0 branch
                    // instead.
                    if (solver.ChannelCount == 0 && solver.Motions.Count > 0)
                    {
                        portNames[0] = SplineShape.SelectString(solver.Motions[0].GetManufacturer(), StringDecoder.DecodeString(540082119), solver.Motions[0].GetModel(), 259, 376);
                        solver.AddDevice(new MotionDevice(solver.CreateMotion(BeamSolver.GetObjectType(solver.Motions[0], 312, 284))));
                    }
                    else if (solver.ChannelCount > 0)
                    {
                        // If there are no channels and no motions, neither branch runs and slot 0
                        // stays null, so the returned array has length 1.
                        portNames[0] = SplineShape.SelectString(solver.GetDevice(0).GetManufacturer(), StringDecoder.DecodeString4(1467998739), solver.GetDevice(0).GetModel(), 291, 344);
                    }


                    for (i = 0; i < solver.Motions.Count; i++)
                    {
                        portNames[i + 1] = SplineShape.SelectString(solver.Motions[i].GetManufacturer(), StringDecoder.DecodeString6(224054029), solver.Motions[i].GetModel(), 627, 520);
                    }


                    return portNames;

                default:

                    return motion.GetProperty(index - 1);

            }
        }

        /// <summary>
        /// Index 0 gets a translated fixed label, and the rest come from the motion shifted by one,
        /// matching the indexing of the getter and setter.
        /// </summary>
        public string GetPropertyLabel(int index)
        {
            switch (index)
            {
                case 0:
                    return Localizer.Creator.Translate((object)StringDecoder.DecodeString4(1467998961));

                default:

                    return motion.GetPropertyString(index - 1);

            }
        }

        /// <summary>
        /// The extra one accounts for the port selector at index 0, which sits in front of the
        /// motion's own properties.
        /// </summary>
        public int GetPropertyCount()
        {
            return motion.GetPropertiesCount() + 1;
        }

        public bool CanSelectProperty()
        {
                return false;
        }


        public System.Windows.Media.FontFamily GetPropertyFont(int index)
        {
            return null;
        }

        public int[] GetGroupIndices()
        {
            return new int[] { };
        }

        public int[] GetSortOrder()
        {
            return new int[] { };
        }

        /// <summary>
        /// The language runs this once before the first static member access or instance creation,
        /// so StringDecoder is initialised before any method here calls it.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static MotionBridge()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// The loop returns only when key2 XOR key1 equals 32, for example key1 = 0 and key2 = 32.
        /// No other pair ever leaves the loop.
        /// </summary>
        internal static int GetReaderDepth(global::System.Xml.XmlReader reader, int key1, int key2) {
            for (;;){
                switch (key2 ^ key1) {
                    case 32:
                    return reader.Depth;
                }
            }
        }

        /// <summary>
        /// The color is chosen by key2 XOR key1 in the range 119 to 132. For example, key1 = 1 and
        /// key2 = 121 gives 120, which returns WhiteSmoke. A result outside that range never leaves
        /// the loop.
        /// </summary>
        internal static global::System.Windows.Media.Color ResolveColor(int key1, int key2) {
            for (;;){
                switch (key2 ^ key1) {
                    case 119:
                    return global::System.Windows.Media.Colors.Gray;
                    case 120:
                    return global::System.Windows.Media.Colors.WhiteSmoke;
                    case 121:
                    return global::System.Windows.Media.Colors.Coral;
                    case 122:
                    return global::System.Windows.Media.Colors.Chocolate;
                    case 123:
                    return global::System.Windows.Media.Colors.Wheat;
                    case 124:
                    return global::System.Windows.Media.Colors.FloralWhite;
                    case 125:
                    return global::System.Windows.Media.Colors.LemonChiffon;
                    case 126:
                    return global::System.Windows.Media.Colors.PaleGoldenrod;
                    case 127:
                    return global::System.Windows.Media.Colors.LightGoldenrodYellow;
                    case 128:
                    return global::System.Windows.Media.Colors.LightGreen;
                    case 129:
                    return global::System.Windows.Media.Colors.MediumSeaGreen;
                    case 130:
                    return global::System.Windows.Media.Colors.Fuchsia;
                    case 131:
                    return global::System.Windows.Media.Colors.Purple;
                    case 132:
                    return global::System.Windows.Media.Colors.Crimson;
                }
            }
        }

        /// <summary>
        /// The method returns the script's result only when key2 XOR key1 equals 52.
        /// </summary>
        internal static object ExecuteScript(global::TORVITRO.Script.Script script, string code, int key1, int key2) {
            for (;;){
                switch (key2 ^ key1) {
                    case 52:
                    return script.Execute(code);
                }
            }
        }

        /// <summary>
        /// The width is assigned and the method returns only when key2 XOR key1 equals 12, for
        /// example key1 = 4 and key2 = 8.
        /// </summary>
        internal static void SetColumnWidth(global::System.Windows.Controls.ColumnDefinition column, global::System.Windows.GridLength width, int key1, int key2) {
            for (;;){
                switch (key2 ^ key1) {
                    case 12:
                    column.Width = width;
                    return;
                }
            }
        }
    }
}
