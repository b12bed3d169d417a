namespace mn2
{
    /// <summary>
    /// Constants shared by the device, search and archive code.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// Port speeds, indexed by com_speed_id in the order of the speed lists in the windows.
        /// </summary>
        public static readonly uint[] com_speed_mas = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// Units of measure, indexed by meas_units: 0 is the controllers' default, 8 the vacuum
        /// gauges' default; 3 (Pa) and 8 (mm Hg) are the pair recalc_VAC_val_meas_collision converts.
        /// </summary>
        public static readonly string[] meas_arr_str = { "°C", "°F", "K", "Па", "кПа", "МПа", "бар", "мбар", "мм рт.ст." };

        /// <summary>
        /// Marks that register 319 answers with for a device with a file or a window archive.
        /// </summary>
        public const short file_arc_mark_const = 1;
        public const short window_arc_mark_const = 2;
    }
}
