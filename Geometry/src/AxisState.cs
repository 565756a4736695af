/*
 * Holds one ramp's settings: per-pin arrays sized by the constructor's count, a fixed three-entry
 * Axes array, and scalar speed, power and angle values. The constructor allocates the arrays and
 * then calls Reset, which sets the fields it covers to zero or false and sets Index to
 * int.MinValue. ToString joins the mapping and pin arrays and formats them with the scalar fields
 * into one line.
 */
using System;

namespace Geometry {

    public class AxisState {
        public int[] Pins;
        public int[] PinMapping;
        public int[] PinTypes;
        public int[] Axes;
        public double[] Coefficients;
        public double[] Factors;
        public double[] Offsets;
        public int Index;
        public double Speed;
        public double Acceleration;
        public double Deceleration;
        public double Power;

        public bool Enabled;
        public bool WaitLow;
        
        public int StartAngle;
        public int MiddleAngle;
        public int EndAngle;
        public int FinalPinType;

        public int Servo;
        public int FinalAngle;
        public double Duration;
        public AxisSettings AxisConfig;
        public int Mode;
        public double Gain;
        public double Offset;
        public int Channel;
        public int Step;
        public int Count;
        public double Ratio;
        public double HeadAngle;
        public double Tolerance;

        /// <summary>
        /// count sets the length of every per-pin array, while Axes always has three entries; with
        /// a count of 0, ToString fails reading index 0.
        /// </summary>
        public AxisState(int count) {
            Pins = new int[count];
            PinMapping = new int[count];
            Axes = new int[3];
            Coefficients = new double[count];
            Factors = new double[count];
            Offsets = new double[count];
            PinTypes = new int[count];
            Reset();
        }

        public void Reset() {
            // Index goes back to int.MinValue, not 0, so a reset state differs from one holding
            // index 0.
            Index = int.MinValue;
        
            Power = 0.0;
            Speed = 0.0;
            Acceleration = 0.0;
            Deceleration = 0.0;
            Power = 0.0;
            
            Enabled = false;
            WaitLow = false;
            
            StartAngle = 0;
            MiddleAngle = 0;
            EndAngle = 0;
            FinalPinType = 0;
            
            Servo = 0;
            FinalAngle = 0;
            Duration = 0.0;
            for (int i = 0; i < 3; i++)
                Axes[i] = 0;
            // The bound comes from PinMapping alone, which works because the constructor gives
            // Pins, Factors, Offsets and PinTypes the same length.
            for (int i = 0; i < PinMapping.Length; i++) {
                PinMapping[i] = 0;
                Pins[i] = 0;
                Factors[i] = 0.0;
                Offsets[i] = 0.0;
                PinTypes[i] = 0;
            }
        }

        public override string ToString() {
            string mappingText;
            string pinText;
            int i;

            mappingText = PinMapping[0].ToString();
            for (i = 1; i < PinMapping.Length; i++)
                mappingText += StringDecoder.DecryptString2(687115739) + PinMapping[i];
            pinText = Pins[0].ToString();
            for (i = 1; i < Pins.Length; i++)
                pinText += StringDecoder.DecryptString(1890623597) + Pins[i];

            // Angle fields are stored in sixtieths and divided by 60.0 here, so a StartAngle of
            // 5400 prints as 90.
            return string.Format(StringDecoder.ResolveString(1017064527), mappingText, Index, Speed, Acceleration, Deceleration, Power, StartAngle / 60.0, MiddleAngle / 60.0, EndAngle / 60.0, FinalPinType, Servo, FinalAngle / 60.0, pinText, Mode);
        }
    }
}
