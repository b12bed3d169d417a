using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace mn2
{
    /// <summary>
    /// Conversions between device words, file bytes, texts, addresses and colours.
    /// </summary>
    public static class MyCommonFunc
    {
        // ---------------- device words and files ----------------

        /// <summary>
        /// Two bytes of a file record, first byte high, read as a signed word (FF FF gives -1).
        /// </summary>
        public static short bytes2int16(byte hi, byte lo)
        {
            return (short)((hi << 8) | lo);
        }

        /// <summary>
        /// Two registers joined into one 32-bit value: first word high, the low word unsigned.
        /// </summary>
        public static int d2i16_to_i32(short hi, short lo)
        {
            return (hi << 16) | (ushort)lo;
        }

        /// <summary>
        /// A 32-bit float split over two registers, in the same word order as d2i16_to_i32.
        /// </summary>
        public static float d2i16_to_f32(short hi, short lo)
        {
            LikeAUnion u = new LikeAUnion();
            u.ui2 = hi;
            u.ui1 = lo;
            return u.f32;
        }

        /// <summary>
        /// An IEEE half-precision word (1 sign, 5 exponent, 10 mantissa bits) as a float.
        /// </summary>
        public static float f16_to_f32(short val)
        {
            int sign = (val >> 15) & 0x1;
            int exp = (val >> 10) & 0x1F;
            int mant = val & 0x3FF;
            float res;
            if (exp == 0)
                res = (float)(mant * Math.Pow(2, -24));             // zero and subnormals
            else if (exp == 0x1F)
                res = (mant == 0) ? float.PositiveInfinity : float.NaN;
            else
                res = (float)((1024 + mant) * Math.Pow(2, exp - 25)); // (1 + m/1024) * 2^(e-15)
            return (sign == 1) ? -res : res;
        }

        /// <summary>
        /// A controller register kept in tenths: a stored 25 is 2.5.
        /// </summary>
        public static float termdata2vals(short val)
        {
            return val / 10.0f;
        }

        // Step type: register 354 against the program editor's list index (0 stop, 1 hold,
        // 2 heating, 3 lowering, 4 jump, 5 power, 6 cooling). The device's own codes cannot be read
        // off the code, so the list index is taken as the device code. A code outside 0..6 reads
        // as 0 (stop), because the result becomes the combo's SelectedIndex.
        public static short term_steps_to_NORM(short val)
        {
            if (val < 0 || val > 6) return 0;
            return val;
        }

        public static short NORM_to_term_steps(short val)
        {
            return val;
        }

        // ---------------- text ----------------

        /// <summary>
        /// The displayed value, with '.' in any culture: one decimal for the integer controllers,
        /// 0.00E+0 for the vacuum gauges. −∞ (no data) shows as "---".
        /// </summary>
        public static string DevType2DataStr(DEV_TYPE dev_type, float val)
        {
            if (float.IsNegativeInfinity(val)) return "---";
            if (dev_type == DEV_TYPE.VAC_FLOAT)
                return val.ToString("0.00E+0", CultureInfo.InvariantCulture);
            return val.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as an SQL literal for the INSERT text. −∞ (no data), and any other value that
        /// is not a number, gives NULL.
        /// </summary>
        public static string DevType2DataStr4base(DEV_TYPE dev_type, float val)
        {
            if (float.IsInfinity(val) || float.IsNaN(val)) return "NULL";
            if (dev_type == DEV_TYPE.VAC_FLOAT)
                return val.ToString("R", CultureInfo.InvariantCulture);
            return val.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One decimal place in the current culture, so the editor's boxes parse what they show.
        /// </summary>
        public static string GetDotFormat(float val)
        {
            return val.ToString("0.0", CultureInfo.CurrentCulture);
        }

        public static string Byte2Hex(byte val)
        {
            return val.ToString("X2");
        }

        /// <summary>
        /// "COM3" gives 3.
        /// </summary>
        public static byte COM_str_to_byte(string com_str)
        {
            return byte.Parse(com_str.Substring(3));
        }

        // ---------------- addresses and colours ----------------
        // One byte order for all IP helpers: the first octet is the highest byte.

        public static uint IPs_to_UInt32(byte a1, byte a2, byte a3, byte a4)
        {
            return ((uint)a1 << 24) | ((uint)a2 << 16) | ((uint)a3 << 8) | a4;
        }

        public static uint IP_boxes_to_UInt32(string box1, string box2, string box3, string box4)
        {
            return IPs_to_UInt32(byte.Parse(box1), byte.Parse(box2), byte.Parse(box3), byte.Parse(box4));
        }

        public static void UInt32_to_IP_box(uint ip, out string box1, out string box2, out string box3, out string box4)
        {
            box1 = ((ip >> 24) & 0xFF).ToString();
            box2 = ((ip >> 16) & 0xFF).ToString();
            box3 = ((ip >> 8) & 0xFF).ToString();
            box4 = (ip & 0xFF).ToString();
        }

        public static string UInt32_to_IPstr(uint ip)
        {
            string b1, b2, b3, b4;
            UInt32_to_IP_box(ip, out b1, out b2, out b3, out b4);
            return b1 + "." + b2 + "." + b3 + "." + b4;
        }

        /// <summary>
        /// ARGB, alpha in the highest byte.
        /// </summary>
        public static uint Color2ui32(Color c)
        {
            return ((uint)c.A << 24) | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
        }

        public static Color UI32_to_Color(uint val)
        {
            return Color.FromArgb((byte)(val >> 24), (byte)(val >> 16), (byte)(val >> 8), (byte)val);
        }

        // ---------------- devices and data ----------------

        // A name containing "VAC" or "ВАК" (any case) is a vacuum gauge, anything else a
        // controller. The code gives nothing else to go on: a unit's name is whatever it answers
        // (registers 305..317), and a unit with no name is named after its type by DevProps
        // ("dev" + ... + "VAC_FLOAT" + ...), which this rule maps back to the same type when the
        // device list is reloaded; "ВАК" is the start of "вакууметр", the enum's own word.
        public static DEV_TYPE ModelName2devtype(string model_name)
        {
            string name = model_name.ToUpperInvariant();
            if (name.Contains("VAC") || name.Contains("ВАК")) return DEV_TYPE.VAC_FLOAT;
            return DEV_TYPE.TERMODAT_INT;
        }

        public static string ModelName2picuri(string model_name)
        {
            if (ModelName2devtype(model_name) == DEV_TYPE.VAC_FLOAT)
                return "/mn2;component/Resources/vacuum.png";
            return "/mn2;component/Resources/termodat.png";
        }

        /// <summary>
        /// Ascending by time, for List.Sort.
        /// </summary>
        public static int ddsCompareByTime(dev_data_struct x, dev_data_struct y)
        {
            return DateTime.Compare(x.DateTime_val, y.DateTime_val);
        }

        /// <summary>
        /// Creates a new empty Jet 4.0 database at db_path_str + db_name through ADOX, with the
        /// connection string DevProps opens it with. False when ADOX is missing or the create fails.
        /// </summary>
        public static bool extract_new_db(string db_name)
        {
            string cf_str = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Properties.Settings.Default.db_path_str + db_name;
            object catalog = null;
            try
            {
                Type cat_type = Type.GetTypeFromProgID("ADOX.Catalog");
                if (cat_type == null) return false;
                catalog = Activator.CreateInstance(cat_type);
                object conn = cat_type.InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { cf_str });
                // Create leaves its connection open; closed here so the file is not held.
                if (conn != null && Marshal.IsComObject(conn))
                {
                    conn.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, conn, null);
                    Marshal.ReleaseComObject(conn);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (catalog != null && Marshal.IsComObject(catalog)) Marshal.ReleaseComObject(catalog);
            }
        }
    }
}
