/*
 * Converts an AutoCAD Color Index number into an RGB value by looking it up in a fixed table with
 * one case for each index from 0 to 255. The constructor picks the entry with a switch. It then
 * marks the result as index-based and stores the index in it, so the RGB value carries its source
 * number. Indices 0 to 9 are single entries, 10 to 249 form 24 hue groups of ten shades, and 250
 * to 255 are grays.
 */
using System;
using static lorlaVik.Ents;

namespace velbevex.ACIColor
{
    /// <summary>
    /// A plain holder whose only state is RGBValue, filled once by the constructor.
    /// </summary>
    public class AutoCADColorIndex
    {
        /// <summary>
        /// Public field, so callers read and change the RGB value directly; the constructor sets it
        /// and then writes its IsACI and Index members.
        /// </summary>
        public RGB RGBValue;

        /// <summary>
        /// i is taken as a short, and each value from 0 to 255 has its own case. No arithmetic
        /// happens at run time: every shade comes straight from the table. The ratios noted below
        /// hold for the listed numbers to within one unit.
        /// </summary>
        public AutoCADColorIndex(short i)
        {
            // Every case sets all three channels at once, so no entry takes a channel from
            // another, and the order of the cases does not matter because each label is a distinct
            // constant.
            switch (i)
            {
                case 0:
                    {
                        this.RGBValue = new RGB(0, 0, 0);
                        break;
                    }
                // Indices 1 to 6 each repeat the first shade of a hue group: 1 equals 10, 2 equals
                // 50, 3 equals 90, 4 equals 130, 5 equals 170 and 6 equals 210. Those six groups
                // lie forty indices apart.
                case 1:
                    {
                        this.RGBValue = new RGB(255, 0, 0);
                        break;
                    }
                case 2:
                    {
                        this.RGBValue = new RGB(255, 255, 0);
                        break;
                    }
                case 3:
                    {
                        this.RGBValue = new RGB(0, 255, 0);
                        break;
                    }
                case 4:
                    {
                        this.RGBValue = new RGB(0, 255, 255);
                        break;
                    }
                case 5:
                    {
                        this.RGBValue = new RGB(0, 0, 255);
                        break;
                    }
                case 6:
                    {
                        this.RGBValue = new RGB(255, 0, 255);
                        break;
                    }
                case 7:
                    {
                        this.RGBValue = new RGB(0, 0, 0);
                        break;
                    }
                // Indices 8 and 9 are grays with equal channels, 65 and 128, outside the ratio
                // pattern of the hue groups.
                case 8:
                    {
                        this.RGBValue = new RGB(65, 65, 65);
                        break;
                    }
                case 9:
                    {
                        this.RGBValue = new RGB(128, 128, 128);
                        break;
                    }
                // Each hue group of ten runs from full strength down through four darker levels.
                // Even entries scale the base color so that its top channel is 255, 189, 129, 104
                // and then 79. The odd entry after each one lifts every channel toward that top
                // value. In this group, 10 is 255,0,0, 12 is 189,0,0, 14 is 129,0,0, 16 is 104,0,0
                // and 18 is 79,0,0.
                case 10:
                    {
                        this.RGBValue = new RGB(255, 0, 0);
                        break;
                    }
                // Odd entries follow c + (top - c) * 2/3 for each channel c, where top is the
                // largest channel of the even entry before. Here top is 255 and c is 0 for green
                // and blue, giving 255 * 2/3 = 170.
                case 11:
                    {
                        this.RGBValue = new RGB(255, 170, 170);
                        break;
                    }
                // 189 is about 74 percent of 255 (255 * 0.74 = 188.7); the third entry of every
                // group uses this level for its top channel.
                case 12:
                    {
                        this.RGBValue = new RGB(189, 0, 0);
                        break;
                    }
                // Same odd-entry rule with top 189: 189 * 2/3 = 126 for the zero channels.
                case 13:
                    {
                        this.RGBValue = new RGB(189, 126, 126);
                        break;
                    }
                // 129 is about half of 255; the odd entry after it uses 129 * 2/3 = 86.
                case 14:
                    {
                        this.RGBValue = new RGB(129, 0, 0);
                        break;
                    }
                case 15:
                    {
                        this.RGBValue = new RGB(129, 86, 86);
                        break;
                    }
                // Top level 104, roughly 41 percent of 255; the next entry's 69 is 104 * 2/3 =
                // 69.3.
                case 16:
                    {
                        this.RGBValue = new RGB(104, 0, 0);
                        break;
                    }
                case 17:
                    {
                        this.RGBValue = new RGB(104, 69, 69);
                        break;
                    }
                // Lowest level 79, about 31 percent of 255; 79 * 2/3 = 52.7 gives the 53 of the
                // next entry.
                case 18:
                    {
                        this.RGBValue = new RGB(79, 0, 0);
                        break;
                    }
                case 19:
                    {
                        this.RGBValue = new RGB(79, 53, 53);
                        break;
                    }
                // Group 20 adds a second, partial channel: green at 63, a quarter of 255. Darker
                // entries scale it with the top channel, so green goes 63, 46, 31, 25 and 19 as
                // red goes 255, 189, 129, 104 and 79 (63 * 189 / 255 = 46.7).
                case 20:
                    {
                        this.RGBValue = new RGB(255, 63, 0);
                        break;
                    }
                // The odd-entry rule also covers the partial channel: 63 + (255 - 63) * 2/3 = 63 +
                // 128 = 191 for green, while blue at 0 becomes 170.
                case 21:
                    {
                        this.RGBValue = new RGB(255, 191, 170);
                        break;
                    }
                case 22:
                    {
                        this.RGBValue = new RGB(189, 46, 0);
                        break;
                    }
                // With top 189, the partial green 46 becomes 46 + 143 * 2/3 = 141.3, giving 141,
                // and zero blue becomes 126.
                case 23:
                    {
                        this.RGBValue = new RGB(189, 141, 126);
                        break;
                    }
                // 63 * 129 / 255 = 31.9, listed as 31; every 63 channel at the 129 level has this
                // value.
                case 24:
                    {
                        this.RGBValue = new RGB(129, 31, 0);
                        break;
                    }
                case 25:
                    {
                        this.RGBValue = new RGB(129, 96, 86);
                        break;
                    }
                case 26:
                    {
                        this.RGBValue = new RGB(104, 25, 0);
                        break;
                    }
                case 27:
                    {
                        this.RGBValue = new RGB(104, 78, 69);
                        break;
                    }
                case 28:
                    {
                        this.RGBValue = new RGB(79, 19, 0);
                        break;
                    }
                case 29:
                    {
                        this.RGBValue = new RGB(79, 59, 53);
                        break;
                    }
                // Group 30 raises green to 127, half of 255. Along this run green moves up one
                // quarter step per group: 0 at 10, 63 at 20, 127 at 30, 191 at 40 and 255 at 50.
                case 30:
                    {
                        this.RGBValue = new RGB(255, 127, 0);
                        break;
                    }
                // 127 + 128 * 2/3 = 212.3 gives the green 212.
                case 31:
                    {
                        this.RGBValue = new RGB(255, 212, 170);
                        break;
                    }
                // 127 * 189 / 255 = 94.1 gives green 94.
                case 32:
                    {
                        this.RGBValue = new RGB(189, 94, 0);
                        break;
                    }
                case 33:
                    {
                        this.RGBValue = new RGB(189, 157, 126);
                        break;
                    }
                // 127 * 129 / 255 = 64.3 gives green 64.
                case 34:
                    {
                        this.RGBValue = new RGB(129, 64, 0);
                        break;
                    }
                case 35:
                    {
                        this.RGBValue = new RGB(129, 107, 86);
                        break;
                    }
                case 36:
                    {
                        this.RGBValue = new RGB(104, 52, 0);
                        break;
                    }
                case 37:
                    {
                        this.RGBValue = new RGB(104, 86, 69);
                        break;
                    }
                case 38:
                    {
                        this.RGBValue = new RGB(79, 39, 0);
                        break;
                    }
                case 39:
                    {
                        this.RGBValue = new RGB(79, 66, 53);
                        break;
                    }
                // Green at 191, three quarters of 255; its darker shades in entries 42 to 48 are
                // 141, 96, 78 and 59.
                case 40:
                    {
                        this.RGBValue = new RGB(255, 191, 0);
                        break;
                    }
                // 191 + 64 * 2/3 = 233.7, listed as 234.
                case 41:
                    {
                        this.RGBValue = new RGB(255, 234, 170);
                        break;
                    }
                // 191 * 189 / 255 = 141.6, listed as 141.
                case 42:
                    {
                        this.RGBValue = new RGB(189, 141, 0);
                        break;
                    }
                case 43:
                    {
                        this.RGBValue = new RGB(189, 173, 126);
                        break;
                    }
                case 44:
                    {
                        this.RGBValue = new RGB(129, 96, 0);
                        break;
                    }
                case 45:
                    {
                        this.RGBValue = new RGB(129, 118, 86);
                        break;
                    }
                case 46:
                    {
                        this.RGBValue = new RGB(104, 78, 0);
                        break;
                    }
                case 47:
                    {
                        this.RGBValue = new RGB(104, 95, 69);
                        break;
                    }
                case 48:
                    {
                        this.RGBValue = new RGB(79, 59, 0);
                        break;
                    }
                case 49:
                    {
                        this.RGBValue = new RGB(79, 73, 53);
                        break;
                    }
                // Group 50 has red and green both at 255, and the two stay equal down the group:
                // 189,189 then 129,129 and so on. Odd entries lift only blue, to 170, 126, 86, 69
                // and 53.
                case 50:
                    {
                        this.RGBValue = new RGB(255, 255, 0);
                        break;
                    }
                case 51:
                    {
                        this.RGBValue = new RGB(255, 255, 170);
                        break;
                    }
                case 52:
                    {
                        this.RGBValue = new RGB(189, 189, 0);
                        break;
                    }
                case 53:
                    {
                        this.RGBValue = new RGB(189, 189, 126);
                        break;
                    }
                case 54:
                    {
                        this.RGBValue = new RGB(129, 129, 0);
                        break;
                    }
                case 55:
                    {
                        this.RGBValue = new RGB(129, 129, 86);
                        break;
                    }
                case 56:
                    {
                        this.RGBValue = new RGB(104, 104, 0);
                        break;
                    }
                case 57:
                    {
                        this.RGBValue = new RGB(104, 104, 69);
                        break;
                    }
                case 58:
                    {
                        this.RGBValue = new RGB(79, 79, 0);
                        break;
                    }
                case 59:
                    {
                        this.RGBValue = new RGB(79, 79, 53);
                        break;
                    }
                // From here red falls while green stays top: red is 191 at group 60, 127 at 70, 63
                // at 80 and 0 at 90. This mirrors groups 40 down to 10 with red and green swapped.
                case 60:
                    {
                        this.RGBValue = new RGB(191, 255, 0);
                        break;
                    }
                case 61:
                    {
                        this.RGBValue = new RGB(234, 255, 170);
                        break;
                    }
                // Red 191 at the 189 level becomes 141, the value green had at index 42.
                case 62:
                    {
                        this.RGBValue = new RGB(141, 189, 0);
                        break;
                    }
                case 63:
                    {
                        this.RGBValue = new RGB(173, 189, 126);
                        break;
                    }
                case 64:
                    {
                        this.RGBValue = new RGB(96, 129, 0);
                        break;
                    }
                case 65:
                    {
                        this.RGBValue = new RGB(118, 129, 86);
                        break;
                    }
                case 66:
                    {
                        this.RGBValue = new RGB(78, 104, 0);
                        break;
                    }
                case 67:
                    {
                        this.RGBValue = new RGB(95, 104, 69);
                        break;
                    }
                case 68:
                    {
                        this.RGBValue = new RGB(59, 79, 0);
                        break;
                    }
                case 69:
                    {
                        this.RGBValue = new RGB(73, 79, 53);
                        break;
                    }
                // Red 127 scales to 94, 64, 52 and 39 in entries 72 to 78, the same numbers green
                // takes in group 30.
                case 70:
                    {
                        this.RGBValue = new RGB(127, 255, 0);
                        break;
                    }
                // The two-thirds rule lifts both lower channels: red 127 becomes 212 and blue 0
                // becomes 170.
                case 71:
                    {
                        this.RGBValue = new RGB(212, 255, 170);
                        break;
                    }
                case 72:
                    {
                        this.RGBValue = new RGB(94, 189, 0);
                        break;
                    }
                case 73:
                    {
                        this.RGBValue = new RGB(157, 189, 126);
                        break;
                    }
                case 74:
                    {
                        this.RGBValue = new RGB(64, 129, 0);
                        break;
                    }
                case 75:
                    {
                        this.RGBValue = new RGB(107, 129, 86);
                        break;
                    }
                case 76:
                    {
                        this.RGBValue = new RGB(52, 104, 0);
                        break;
                    }
                case 77:
                    {
                        this.RGBValue = new RGB(86, 104, 69);
                        break;
                    }
                case 78:
                    {
                        this.RGBValue = new RGB(39, 79, 0);
                        break;
                    }
                case 79:
                    {
                        this.RGBValue = new RGB(66, 79, 53);
                        break;
                    }
                // Red 63 is the last partial step before pure green; its shades 46, 31, 25 and 19
                // match green's in group 20.
                case 80:
                    {
                        this.RGBValue = new RGB(63, 255, 0);
                        break;
                    }
                // Red 63 lifts to 191 and blue 0 to 170, the mirror of index 21 with red and green
                // swapped.
                case 81:
                    {
                        this.RGBValue = new RGB(191, 255, 170);
                        break;
                    }
                case 82:
                    {
                        this.RGBValue = new RGB(46, 189, 0);
                        break;
                    }
                case 83:
                    {
                        this.RGBValue = new RGB(141, 189, 126);
                        break;
                    }
                case 84:
                    {
                        this.RGBValue = new RGB(31, 129, 0);
                        break;
                    }
                case 85:
                    {
                        this.RGBValue = new RGB(96, 129, 86);
                        break;
                    }
                case 86:
                    {
                        this.RGBValue = new RGB(25, 104, 0);
                        break;
                    }
                case 87:
                    {
                        this.RGBValue = new RGB(78, 104, 69);
                        break;
                    }
                case 88:
                    {
                        this.RGBValue = new RGB(19, 79, 0);
                        break;
                    }
                case 89:
                    {
                        this.RGBValue = new RGB(59, 79, 53);
                        break;
                    }
                // Pure green, equal to index 3. Red and blue stay equal across the group: both 0
                // in even entries and both lifted together in odd ones, as at 93 with 126,189,126.
                case 90:
                    {
                        this.RGBValue = new RGB(0, 255, 0);
                        break;
                    }
                case 91:
                    {
                        this.RGBValue = new RGB(170, 255, 170);
                        break;
                    }
                case 92:
                    {
                        this.RGBValue = new RGB(0, 189, 0);
                        break;
                    }
                case 93:
                    {
                        this.RGBValue = new RGB(126, 189, 126);
                        break;
                    }
                case 94:
                    {
                        this.RGBValue = new RGB(0, 129, 0);
                        break;
                    }
                case 95:
                    {
                        this.RGBValue = new RGB(86, 129, 86);
                        break;
                    }
                case 96:
                    {
                        this.RGBValue = new RGB(0, 104, 0);
                        break;
                    }
                case 97:
                    {
                        this.RGBValue = new RGB(69, 104, 69);
                        break;
                    }
                case 98:
                    {
                        this.RGBValue = new RGB(0, 79, 0);
                        break;
                    }
                case 99:
                    {
                        this.RGBValue = new RGB(53, 79, 53);
                        break;
                    }
                // The wheel now turns toward blue: blue rises 63, 127 and 191 over groups 100 to
                // 120 while green stays top. This is the green-to-blue counterpart of groups 20 to
                // 40.
                case 100:
                    {
                        this.RGBValue = new RGB(0, 255, 63);
                        break;
                    }
                // Mirror of index 81 with red and blue swapped: blue 63 lifts to 191, red 0 to
                // 170.
                case 101:
                    {
                        this.RGBValue = new RGB(170, 255, 191);
                        break;
                    }
                case 102:
                    {
                        this.RGBValue = new RGB(0, 189, 46);
                        break;
                    }
                case 103:
                    {
                        this.RGBValue = new RGB(126, 189, 141);
                        break;
                    }
                case 104:
                    {
                        this.RGBValue = new RGB(0, 129, 31);
                        break;
                    }
                case 105:
                    {
                        this.RGBValue = new RGB(86, 129, 96);
                        break;
                    }
                case 106:
                    {
                        this.RGBValue = new RGB(0, 104, 25);
                        break;
                    }
                case 107:
                    {
                        this.RGBValue = new RGB(69, 104, 78);
                        break;
                    }
                case 108:
                    {
                        this.RGBValue = new RGB(0, 79, 19);
                        break;
                    }
                case 109:
                    {
                        this.RGBValue = new RGB(53, 79, 59);
                        break;
                    }
                // Blue 127 with green 255; at 111 the rule gives red 170 and blue 127 + 85.3 =
                // 212.
                case 110:
                    {
                        this.RGBValue = new RGB(0, 255, 127);
                        break;
                    }
                case 111:
                    {
                        this.RGBValue = new RGB(170, 255, 212);
                        break;
                    }
                case 112:
                    {
                        this.RGBValue = new RGB(0, 189, 94);
                        break;
                    }
                case 113:
                    {
                        this.RGBValue = new RGB(126, 189, 157);
                        break;
                    }
                case 114:
                    {
                        this.RGBValue = new RGB(0, 129, 64);
                        break;
                    }
                case 115:
                    {
                        this.RGBValue = new RGB(86, 129, 107);
                        break;
                    }
                case 116:
                    {
                        this.RGBValue = new RGB(0, 104, 52);
                        break;
                    }
                case 117:
                    {
                        this.RGBValue = new RGB(69, 104, 86);
                        break;
                    }
                case 118:
                    {
                        this.RGBValue = new RGB(0, 79, 39);
                        break;
                    }
                case 119:
                    {
                        this.RGBValue = new RGB(53, 79, 66);
                        break;
                    }
                // Blue 191 shades to 141, 96, 78 and 59 in entries 122 to 128, the same list green
                // used in group 40.
                case 120:
                    {
                        this.RGBValue = new RGB(0, 255, 191);
                        break;
                    }
                case 121:
                    {
                        this.RGBValue = new RGB(170, 255, 234);
                        break;
                    }
                case 122:
                    {
                        this.RGBValue = new RGB(0, 189, 141);
                        break;
                    }
                case 123:
                    {
                        this.RGBValue = new RGB(126, 189, 173);
                        break;
                    }
                case 124:
                    {
                        this.RGBValue = new RGB(0, 129, 96);
                        break;
                    }
                case 125:
                    {
                        this.RGBValue = new RGB(86, 129, 118);
                        break;
                    }
                case 126:
                    {
                        this.RGBValue = new RGB(0, 104, 78);
                        break;
                    }
                case 127:
                    {
                        this.RGBValue = new RGB(69, 104, 95);
                        break;
                    }
                case 128:
                    {
                        this.RGBValue = new RGB(0, 79, 59);
                        break;
                    }
                case 129:
                    {
                        this.RGBValue = new RGB(53, 79, 73);
                        break;
                    }
                // Green and blue both at 255, equal to index 4; as in group 50, the two stay equal
                // down the group and odd entries lift only red.
                case 130:
                    {
                        this.RGBValue = new RGB(0, 255, 255);
                        break;
                    }
                case 131:
                    {
                        this.RGBValue = new RGB(170, 255, 255);
                        break;
                    }
                case 132:
                    {
                        this.RGBValue = new RGB(0, 189, 189);
                        break;
                    }
                case 133:
                    {
                        this.RGBValue = new RGB(126, 189, 189);
                        break;
                    }
                case 134:
                    {
                        this.RGBValue = new RGB(0, 129, 129);
                        break;
                    }
                case 135:
                    {
                        this.RGBValue = new RGB(86, 129, 129);
                        break;
                    }
                case 136:
                    {
                        this.RGBValue = new RGB(0, 104, 104);
                        break;
                    }
                case 137:
                    {
                        this.RGBValue = new RGB(69, 104, 104);
                        break;
                    }
                case 138:
                    {
                        this.RGBValue = new RGB(0, 79, 79);
                        break;
                    }
                case 139:
                    {
                        this.RGBValue = new RGB(53, 79, 79);
                        break;
                    }
                // Green now falls while blue stays top: green is 191 at group 140, 127 at 150, 63
                // at 160 and 0 at 170.
                case 140:
                    {
                        this.RGBValue = new RGB(0, 191, 255);
                        break;
                    }
                case 141:
                    {
                        this.RGBValue = new RGB(170, 234, 255);
                        break;
                    }
                case 142:
                    {
                        this.RGBValue = new RGB(0, 141, 189);
                        break;
                    }
                case 143:
                    {
                        this.RGBValue = new RGB(126, 173, 189);
                        break;
                    }
                case 144:
                    {
                        this.RGBValue = new RGB(0, 96, 129);
                        break;
                    }
                case 145:
                    {
                        this.RGBValue = new RGB(86, 118, 129);
                        break;
                    }
                case 146:
                    {
                        this.RGBValue = new RGB(0, 78, 104);
                        break;
                    }
                case 147:
                    {
                        this.RGBValue = new RGB(69, 95, 104);
                        break;
                    }
                case 148:
                    {
                        this.RGBValue = new RGB(0, 59, 79);
                        break;
                    }
                case 149:
                    {
                        this.RGBValue = new RGB(53, 73, 79);
                        break;
                    }
                // Green 127 under blue 255; entry 152 is 0,94,189, the 127 scaled by 189/255 like
                // every partial channel.
                case 150:
                    {
                        this.RGBValue = new RGB(0, 127, 255);
                        break;
                    }
                // Green 127 lifts to 212 and red 0 to 170, with blue as the top channel.
                case 151:
                    {
                        this.RGBValue = new RGB(170, 212, 255);
                        break;
                    }
                case 152:
                    {
                        this.RGBValue = new RGB(0, 94, 189);
                        break;
                    }
                case 153:
                    {
                        this.RGBValue = new RGB(126, 157, 189);
                        break;
                    }
                case 154:
                    {
                        this.RGBValue = new RGB(0, 64, 129);
                        break;
                    }
                case 155:
                    {
                        this.RGBValue = new RGB(86, 107, 129);
                        break;
                    }
                case 156:
                    {
                        this.RGBValue = new RGB(0, 52, 104);
                        break;
                    }
                case 157:
                    {
                        this.RGBValue = new RGB(69, 86, 104);
                        break;
                    }
                case 158:
                    {
                        this.RGBValue = new RGB(0, 39, 79);
                        break;
                    }
                case 159:
                    {
                        this.RGBValue = new RGB(53, 66, 79);
                        break;
                    }
                // Green 63; at 161 both lower channels are lifted, red from 0 to 170 and green
                // from 63 to 191.
                case 160:
                    {
                        this.RGBValue = new RGB(0, 63, 255);
                        break;
                    }
                case 161:
                    {
                        this.RGBValue = new RGB(170, 191, 255);
                        break;
                    }
                case 162:
                    {
                        this.RGBValue = new RGB(0, 46, 189);
                        break;
                    }
                case 163:
                    {
                        this.RGBValue = new RGB(126, 141, 189);
                        break;
                    }
                case 164:
                    {
                        this.RGBValue = new RGB(0, 31, 129);
                        break;
                    }
                case 165:
                    {
                        this.RGBValue = new RGB(86, 96, 129);
                        break;
                    }
                case 166:
                    {
                        this.RGBValue = new RGB(0, 25, 104);
                        break;
                    }
                case 167:
                    {
                        this.RGBValue = new RGB(69, 78, 104);
                        break;
                    }
                case 168:
                    {
                        this.RGBValue = new RGB(0, 19, 79);
                        break;
                    }
                case 169:
                    {
                        this.RGBValue = new RGB(53, 59, 79);
                        break;
                    }
                // Pure blue, equal to index 5; groups 180 to 200 then add red at 63, 127 and 191
                // while blue stays 255.
                case 170:
                    {
                        this.RGBValue = new RGB(0, 0, 255);
                        break;
                    }
                case 171:
                    {
                        this.RGBValue = new RGB(170, 170, 255);
                        break;
                    }
                case 172:
                    {
                        this.RGBValue = new RGB(0, 0, 189);
                        break;
                    }
                case 173:
                    {
                        this.RGBValue = new RGB(126, 126, 189);
                        break;
                    }
                case 174:
                    {
                        this.RGBValue = new RGB(0, 0, 129);
                        break;
                    }
                case 175:
                    {
                        this.RGBValue = new RGB(86, 86, 129);
                        break;
                    }
                case 176:
                    {
                        this.RGBValue = new RGB(0, 0, 104);
                        break;
                    }
                case 177:
                    {
                        this.RGBValue = new RGB(69, 69, 104);
                        break;
                    }
                case 178:
                    {
                        this.RGBValue = new RGB(0, 0, 79);
                        break;
                    }
                case 179:
                    {
                        this.RGBValue = new RGB(53, 53, 79);
                        break;
                    }
                // Red 63 shades to 46, 31, 25 and 19 at entries 182 to 188, the same list as every
                // 63 channel.
                case 180:
                    {
                        this.RGBValue = new RGB(63, 0, 255);
                        break;
                    }
                case 181:
                    {
                        this.RGBValue = new RGB(191, 170, 255);
                        break;
                    }
                case 182:
                    {
                        this.RGBValue = new RGB(46, 0, 189);
                        break;
                    }
                case 183:
                    {
                        this.RGBValue = new RGB(141, 126, 189);
                        break;
                    }
                case 184:
                    {
                        this.RGBValue = new RGB(31, 0, 129);
                        break;
                    }
                case 185:
                    {
                        this.RGBValue = new RGB(96, 86, 129);
                        break;
                    }
                case 186:
                    {
                        this.RGBValue = new RGB(25, 0, 104);
                        break;
                    }
                case 187:
                    {
                        this.RGBValue = new RGB(78, 69, 104);
                        break;
                    }
                case 188:
                    {
                        this.RGBValue = new RGB(19, 0, 79);
                        break;
                    }
                case 189:
                    {
                        this.RGBValue = new RGB(59, 53, 79);
                        break;
                    }
                // Red 127; the odd entry 191 is 212,170,255, with red lifted by the two-thirds
                // rule and green from 0 to 170.
                case 190:
                    {
                        this.RGBValue = new RGB(127, 0, 255);
                        break;
                    }
                case 191:
                    {
                        this.RGBValue = new RGB(212, 170, 255);
                        break;
                    }
                case 192:
                    {
                        this.RGBValue = new RGB(94, 0, 189);
                        break;
                    }
                case 193:
                    {
                        this.RGBValue = new RGB(157, 126, 189);
                        break;
                    }
                case 194:
                    {
                        this.RGBValue = new RGB(64, 0, 129);
                        break;
                    }
                case 195:
                    {
                        this.RGBValue = new RGB(107, 86, 129);
                        break;
                    }
                case 196:
                    {
                        this.RGBValue = new RGB(52, 0, 104);
                        break;
                    }
                case 197:
                    {
                        this.RGBValue = new RGB(86, 69, 104);
                        break;
                    }
                case 198:
                    {
                        this.RGBValue = new RGB(39, 0, 79);
                        break;
                    }
                case 199:
                    {
                        this.RGBValue = new RGB(66, 53, 79);
                        break;
                    }
                // Red 191 is the last step before red and blue become equal at group 210.
                case 200:
                    {
                        this.RGBValue = new RGB(191, 0, 255);
                        break;
                    }
                // 191 + (255 - 191) * 2/3 = 233.7, listed as 234 as in index 41.
                case 201:
                    {
                        this.RGBValue = new RGB(234, 170, 255);
                        break;
                    }
                case 202:
                    {
                        this.RGBValue = new RGB(141, 0, 189);
                        break;
                    }
                case 203:
                    {
                        this.RGBValue = new RGB(173, 126, 189);
                        break;
                    }
                case 204:
                    {
                        this.RGBValue = new RGB(96, 0, 129);
                        break;
                    }
                case 205:
                    {
                        this.RGBValue = new RGB(118, 86, 129);
                        break;
                    }
                case 206:
                    {
                        this.RGBValue = new RGB(78, 0, 104);
                        break;
                    }
                case 207:
                    {
                        this.RGBValue = new RGB(95, 69, 104);
                        break;
                    }
                case 208:
                    {
                        this.RGBValue = new RGB(59, 0, 79);
                        break;
                    }
                case 209:
                    {
                        this.RGBValue = new RGB(73, 53, 79);
                        break;
                    }
                // Red and blue both 255, equal to index 6. From here blue falls to 191, 127 and 63
                // over groups 220 to 240 while red stays top, which closes the wheel back at group
                // 10.
                case 210:
                    {
                        this.RGBValue = new RGB(255, 0, 255);
                        break;
                    }
                case 211:
                    {
                        this.RGBValue = new RGB(255, 170, 255);
                        break;
                    }
                case 212:
                    {
                        this.RGBValue = new RGB(189, 0, 189);
                        break;
                    }
                case 213:
                    {
                        this.RGBValue = new RGB(189, 126, 189);
                        break;
                    }
                case 214:
                    {
                        this.RGBValue = new RGB(129, 0, 129);
                        break;
                    }
                case 215:
                    {
                        this.RGBValue = new RGB(129, 86, 129);
                        break;
                    }
                case 216:
                    {
                        this.RGBValue = new RGB(104, 0, 104);
                        break;
                    }
                case 217:
                    {
                        this.RGBValue = new RGB(104, 69, 104);
                        break;
                    }
                case 218:
                    {
                        this.RGBValue = new RGB(79, 0, 79);
                        break;
                    }
                case 219:
                    {
                        this.RGBValue = new RGB(79, 53, 79);
                        break;
                    }
                // Blue 191 shades to 141, 96, 78 and 59 in entries 222 to 228.
                case 220:
                    {
                        this.RGBValue = new RGB(255, 0, 191);
                        break;
                    }
                case 221:
                    {
                        this.RGBValue = new RGB(255, 170, 234);
                        break;
                    }
                case 222:
                    {
                        this.RGBValue = new RGB(189, 0, 141);
                        break;
                    }
                case 223:
                    {
                        this.RGBValue = new RGB(189, 126, 173);
                        break;
                    }
                case 224:
                    {
                        this.RGBValue = new RGB(129, 0, 96);
                        break;
                    }
                case 225:
                    {
                        this.RGBValue = new RGB(129, 86, 118);
                        break;
                    }
                case 226:
                    {
                        this.RGBValue = new RGB(104, 0, 78);
                        break;
                    }
                case 227:
                    {
                        this.RGBValue = new RGB(104, 69, 95);
                        break;
                    }
                case 228:
                    {
                        this.RGBValue = new RGB(79, 0, 59);
                        break;
                    }
                case 229:
                    {
                        this.RGBValue = new RGB(79, 53, 73);
                        break;
                    }
                // Blue 127; entry 231 gives 255,170,212, with green lifted to 170 and blue to 212.
                case 230:
                    {
                        this.RGBValue = new RGB(255, 0, 127);
                        break;
                    }
                case 231:
                    {
                        this.RGBValue = new RGB(255, 170, 212);
                        break;
                    }
                case 232:
                    {
                        this.RGBValue = new RGB(189, 0, 94);
                        break;
                    }
                case 233:
                    {
                        this.RGBValue = new RGB(189, 126, 157);
                        break;
                    }
                case 234:
                    {
                        this.RGBValue = new RGB(129, 0, 64);
                        break;
                    }
                case 235:
                    {
                        this.RGBValue = new RGB(129, 86, 107);
                        break;
                    }
                case 236:
                    {
                        this.RGBValue = new RGB(104, 0, 52);
                        break;
                    }
                case 237:
                    {
                        this.RGBValue = new RGB(104, 69, 86);
                        break;
                    }
                case 238:
                    {
                        this.RGBValue = new RGB(79, 0, 39);
                        break;
                    }
                case 239:
                    {
                        this.RGBValue = new RGB(79, 53, 66);
                        break;
                    }
                // Blue 63, the last hue group; after 249 the table leaves the hue pattern.
                case 240:
                    {
                        this.RGBValue = new RGB(255, 0, 63);
                        break;
                    }
                // Blue 63 lifts to 191 and green 0 to 170, the same pair as index 21 with green
                // and blue swapped.
                case 241:
                    {
                        this.RGBValue = new RGB(255, 170, 191);
                        break;
                    }
                case 242:
                    {
                        this.RGBValue = new RGB(189, 0, 46);
                        break;
                    }
                case 243:
                    {
                        this.RGBValue = new RGB(189, 126, 141);
                        break;
                    }
                // 63 * 129 / 255 = 31.9, listed as 31.
                case 244:
                    {
                        this.RGBValue = new RGB(129, 0, 31);
                        break;
                    }
                case 245:
                    {
                        this.RGBValue = new RGB(129, 86, 96);
                        break;
                    }
                case 246:
                    {
                        this.RGBValue = new RGB(104, 0, 25);
                        break;
                    }
                case 247:
                    {
                        this.RGBValue = new RGB(104, 69, 78);
                        break;
                    }
                case 248:
                    {
                        this.RGBValue = new RGB(79, 0, 19);
                        break;
                    }
                // Last hue entry: at top 79, zero green lifts to 53 and blue 19 lifts to 19 + 60 *
                // 2/3 = 59.
                case 249:
                    {
                        this.RGBValue = new RGB(79, 53, 59);
                        break;
                    }
                // Indices 250 to 255 are six grays with equal channels: 51, 80, 105, 130, 190 and
                // 255. The steps between them are 29, 25, 25, 60 and 65, so they are not evenly
                // spaced.
                case 250:
                    {
                        this.RGBValue = new RGB(51, 51, 51);
                        break;
                    }
                case 251:
                    {
                        this.RGBValue = new RGB(80, 80, 80);
                        break;
                    }
                case 252:
                    {
                        this.RGBValue = new RGB(105, 105, 105);
                        break;
                    }
                case 253:
                    {
                        this.RGBValue = new RGB(130, 130, 130);
                        break;
                    }
                case 254:
                    {
                        this.RGBValue = new RGB(190, 190, 190);
                        break;
                    }
                // The only entry in the table with 255 on all three channels.
                case 255:
                    {
                        this.RGBValue = new RGB(255, 255, 255);
                        break;
                    }
                // Any other value of i, such as a negative one or 256, matches no case and skips
                // the table lookup.
                default:
                    break;
            }
            // Runs after the switch, whichever case was taken.
            this.RGBValue.IsACI = true;
            // Index keeps the original short, so the number can be read back from the RGB value
            // alone.
            this.RGBValue.Index = i;
        }
    }
}
