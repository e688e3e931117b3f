/*
 * Holds a colour as red, green and blue components, plus an ACI index and a flag that marks an ACI
 * colour.
 */
using Autodesk.AutoCAD.Colors;

namespace velbevex.ACIColor
{
    public class RGB
    {
        // *********************
        // *** Class Members ***
        // ********************* 

        public short Red;
        public short Green;
        public short Blue;
        public short Index; // the ACI (AutoCAD Color Index)
        public bool IsACI;



        /// <summary>
        /// Each component outside 0 to 255 becomes 0, so (300, 10, -1) gives (0, 10, 0). IsACI is
        /// set to false and Index stays 0.
        /// </summary>
        public RGB(short r, short g, short b)
        {
            // set defaults first
            this.Red = 0;
            this.Green = 0;
            this.Blue = 0;

            if (r >= 0 && r <= 255)
                this.Red = r;

            if (g >= 0 && g <= 255)
                this.Green = g;

            if (b >= 0 && b <= 255)
                this.Blue = b;

            this.IsACI = false;
        }
    }
}
