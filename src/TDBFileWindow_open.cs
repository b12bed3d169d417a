/*
 * Reads a whole .tdb archive that the user picks into memory and walks it as a chain of records,
 * each made of a 16-bit tag, a 16-bit payload length and the payload. Header records set the start
 * time, write period, row width, field count and scale code in fields of the window. The data
 * record then uses all of these to decode rows into per-channel plot series and grid rows. Those
 * fields are read when the data record is met, so the header records must come before it in the
 * file or the defaults are used. Cancelling the file dialog closes the window instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace mn2
{
    /// <summary>
    /// Логика взаимодействия для TDBFileWindow.xaml
    /// </summary>
    public partial class TDBFileWindow : Window
    {
        /// <summary>
        /// Set to true only when the file dialog is cancelled, just before the window closes
        /// itself.
        /// </summary>
        public bool _closed = false;

        int read_idx;
        /// <summary>
        /// Row width in 16-bit words, covering every field of every channel; it stays 2 unless a
        /// 0x0101 record sets it.
        /// </summary>
        int _record_size = 2;
        /// <summary>
        /// Timestamp of the first row, taken from the 0x0105 record; it keeps DateTime's default
        /// value if that record is absent or has the wrong length.
        /// </summary>
        DateTime dt_begin;
        /// <summary>
        /// One entry per decoded row, shown by data_grid1.
        /// </summary>
        public List<dev_data_struct> data_list = new List<dev_data_struct>();
        /// <summary>
        /// Time between rows in milliseconds, from the 0x0101 record.
        /// </summary>
        int wr_per;
        /// <summary>
        /// Fields per channel: 1 is the value only, 2 adds SP, 3 adds P.
        /// </summary>
        byte arc_field_num = 1;
        /// <summary>
        /// Decimal scale code from the 0x0102 record, applied when decoding values.
        /// </summary>
        short arc_scale_mult = 0;

        /// <summary>
        /// Per-channel point lists, indexed by channel, that back the plot series; the SP and P
        /// arrays get lists only when those fields exist.
        /// </summary>
        List<one_chan_data_struct>[] one_chan_list;
        List<one_chan_data_struct>[] SP_one_chan_list;
        List<one_chan_data_struct>[] P_one_chan_list;


        public TDBFileWindow()
        {
            this.InitializeComponent();

            read_idx = 0;
            // The grid is bound while data_list is still empty; the parser fills it later.
            data_grid1.ItemsSource = data_list;

            DataGridTextColumn column2 = new DataGridTextColumn();
            column2.Header = "Дата и время";
            column2.Binding = new System.Windows.Data.Binding("DateTime_val_str");
            data_grid1.Columns.Add(column2);

            Microsoft.Win32.OpenFileDialog ofd1 = new Microsoft.Win32.OpenFileDialog();
            ofd1.FileName = ""; // Default file name
            ofd1.DefaultExt = ".tdb"; // Default file extension
            ofd1.Filter = "(.tdb)|*.tdb"; // Filter files by extension
            // ShowDialog returns a nullable bool, so only an explicit true loads a file.
            if (ofd1.ShowDialog() == true)
            {
                try
                {
                    Stream my_stream_in;
                    my_stream_in = ofd1.OpenFile();

                    Int64 len_in = my_stream_in.Length;

                    // The whole file is held in memory so records can be addressed by absolute
                    // offset.
                    Byte[] in_bytes = new Byte[len_in];
                    my_stream_in.Read(in_bytes, 0, (int)len_in);
                    my_stream_in.Close();

                    read_idx = 0;
                    // Subtracting 4 keeps a full tag-and-length header inside the buffer while the
                    // loop runs: a 1000-byte file gives 996, so the last header starts at most at
                    // 995 and ends at 998.
                    len_in = len_in - 4;//stop at len-4

                    while (read_idx < len_in)
                    {
                        // Tag and payload length come from MyCommonFunc.bytes2int16 on the first
                        // two byte pairs of the header; the payload begins at read_idx + 4.
                        Int16 tag = MyCommonFunc.bytes2int16(in_bytes[read_idx + 0], in_bytes[read_idx + 1]);
                        int rec_len = MyCommonFunc.bytes2int16(in_bytes[read_idx + 2], in_bytes[read_idx + 3]);
                        // A length of -1 means the record runs to the end of the file. Since
                        // len_in is already reduced by 4, the length becomes total minus read_idx
                        // minus 4. For example, with a 1000-byte file and read_idx 100, rec_len is
                        // 896 and read_idx then lands on 1000, which ends the loop.
                        if (rec_len == -1)
                        {//set correct len_in
                            rec_len = (int)(len_in - read_idx);
                        }

                        if (tag == 0x0105)
                        {//tag_soft
                            if (rec_len == 12)
                            {
                                // Six 16-bit values at payload offsets 0 to 10 give year since
                                // 2000, month, day, hour, minute and second, so a stored 24 means
                                // 2024; values out of range throw and land in the catch below.
                                dt_begin = new DateTime(2000 + MyCommonFunc.bytes2int16(in_bytes[read_idx + 4], in_bytes[read_idx + 5]),
                                                        MyCommonFunc.bytes2int16(in_bytes[read_idx + 6], in_bytes[read_idx + 7]),
                                                        MyCommonFunc.bytes2int16(in_bytes[read_idx + 8], in_bytes[read_idx + 9]),
                                                        MyCommonFunc.bytes2int16(in_bytes[read_idx + 10], in_bytes[read_idx + 11]),
                                                        MyCommonFunc.bytes2int16(in_bytes[read_idx + 12], in_bytes[read_idx + 13]),
                                                        MyCommonFunc.bytes2int16(in_bytes[read_idx + 14], in_bytes[read_idx + 15]));
                                datetime1.Text = dt_begin.ToString();
                            }
                            else
                            {
                                //error
                            }
                        } else if (tag == 0x0101)
                        {//tag_TDB_period_ms
                            // Payload bytes 0 to 3 are two 16-bit words that d2i16_to_i32 joins
                            // into the period in ms, and byte 4 is the row width in words, with 0
                            // read as 2. The step box then shows whole seconds by integer
                            // division, so 1500 ms shows 1.
                            wr_per = MyCommonFunc.d2i16_to_i32(MyCommonFunc.bytes2int16(in_bytes[read_idx + 4], in_bytes[read_idx + 5]),
                                                         MyCommonFunc.bytes2int16(in_bytes[read_idx + 6], in_bytes[read_idx + 7]));
                            _record_size = in_bytes[read_idx + 8];
                            if (_record_size == 0) _record_size = 2;

                            byte new_format = in_bytes[read_idx + 9];
                            //wr_per in ms (to sec)
                            stepsize.Text = (wr_per / 1000).ToString();
                        }
                        else if (tag == 0x0102)
                        {//tag_fields
                            // Field count, bit count, sign flag and scale code sit in payload
                            // bytes 0 to 3; only the field count and scale code are kept in
                            // fields.
                            arc_field_num = in_bytes[read_idx + 4];
                            byte arc_bits_num = in_bytes[read_idx + 5];
                            byte ret_sign = in_bytes[read_idx + 6];
                            arc_scale_mult = in_bytes[read_idx + 7];

                            fields.Text = arc_field_num.ToString();

                        } else if (tag == 0x0103)
                        {//data
                            // rec_len counts bytes and _record_size counts words, so a 240-byte
                            // payload with 6-word rows gives 20 rows.
                            int data_num1 = rec_len / 2 / _record_size;
                            data_num.Text = data_num1.ToString();

                            // Each row holds arc_field_num blocks of chan_num words, so 6 words
                            // and 3 fields give 2 channels. A field count of 0 throws
                            // DivideByZeroException, which ends in the catch below.
                            int chan_num = _record_size / arc_field_num;
                            // A later 0x0103 record replaces these arrays and adds a new set of
                            // series and columns, with its times restarting at dt_begin.
                            one_chan_list = new List<one_chan_data_struct>[chan_num];
                            SP_one_chan_list = new List<one_chan_data_struct>[chan_num];
                            P_one_chan_list = new List<one_chan_data_struct>[chan_num];

                            for (int ch = 0; ch < chan_num; ch++)
                            {
                                one_chan_list[ch] = new List<one_chan_data_struct>();
                                // Each series reads DateTime_val and value from its channel's
                                // list, which is filled only after the series is created.
                                OxyPlot.Wpf.LineSeries ls = new OxyPlot.Wpf.LineSeries
                                {
                                    DataFieldX = "DateTime_val",
                                    DataFieldY = "value",
                                    ItemsSource = one_chan_list[ch],
                                    Title = "Канал " + (ch + 1).ToString()
                                };
                                Plot1.Series.Add(ls);

                                if (arc_field_num > 1)
                                {
                                    SP_one_chan_list[ch] = new List<one_chan_data_struct>();
                                    OxyPlot.Wpf.LineSeries ls2 = new OxyPlot.Wpf.LineSeries
                                    {
                                        DataFieldX = "DateTime_val",
                                        DataFieldY = "value",
                                        ItemsSource = SP_one_chan_list[ch],
                                        Title = "Канал " + (ch + 1).ToString() + "(SP)"
                                    };
                                    Plot1.Series.Add(ls2);
                                }
                                if (arc_field_num > 2)
                                {
                                    P_one_chan_list[ch] = new List<one_chan_data_struct>();
                                    OxyPlot.Wpf.LineSeries ls3 = new OxyPlot.Wpf.LineSeries
                                    {
                                        DataFieldX = "DateTime_val",
                                        DataFieldY = "value",
                                        ItemsSource = P_one_chan_list[ch],
                                        Title = "Канал " + (ch + 1).ToString() + "(P(%))"
                                    };
                                    Plot1.Series.Add(ls3);
                                }
                            }

                            // The grid gets value, SP and P columns for every channel whatever the
                            // field count, each bound by index into the row's string arrays.
                            for (int ch = 0; ch < chan_num; ch++)
                            {
                                DataGridTextColumn column = new DataGridTextColumn();
                                column.Header = "Канал " + (ch + 1).ToString();
                                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("val_Array_str[" + ch.ToString() + "]");
                                binding.Mode = System.Windows.Data.BindingMode.OneWay;
                                column.Binding = binding;
                                data_grid1.Columns.Add(column);

                                DataGridTextColumn column_SP = new DataGridTextColumn();
                                column_SP.Header = "Канал " + (ch + 1).ToString() + "(SP)";
                                System.Windows.Data.Binding binding_SP = new System.Windows.Data.Binding("val_Array_SP_str[" + ch.ToString() + "]");
                                binding_SP.Mode = System.Windows.Data.BindingMode.OneWay;
                                column_SP.Binding = binding_SP;
                                data_grid1.Columns.Add(column_SP);

                                DataGridTextColumn column_P = new DataGridTextColumn();
                                column_P.Header = "Канал " + (ch + 1).ToString() + "(P)";
                                System.Windows.Data.Binding binding_P = new System.Windows.Data.Binding("val_Array_P_str[" + ch.ToString() + "]");
                                binding_P.Mode = System.Windows.Data.BindingMode.OneWay;
                                column_P.Binding = binding_P;
                                data_grid1.Columns.Add(column_P);
                            }

                            // Row times start at dt_begin and advance by wr_per ms, so with a 1000
                            // ms period row 3 is 3 seconds after the start.
                            DateTime dt_cur1 = dt_begin;
                            
                            // Buffers reused for every row and handed to each dev_data_struct.
                            float[] one_value = new float[chan_num];
                            float[] one_value_SP = new float[chan_num];
                            float[] one_value_P = new float[chan_num];

                            for (int i = 0; i < data_num1; i++)
                            {
                                for (int ch = 0; ch < chan_num; ch++)
                                {
                                    // Row i starts at payload offset i * _record_size * 2. Within
                                    // a row, each channel's value word is at ch * 2, its SP word
                                    // chan_num * 2 bytes further on, and its P word chan_num * 4
                                    // bytes further on.
                                    Int16 hb = in_bytes[read_idx + 4 + i * _record_size * 2 + (ch * 2)];
                                    Int16 lb = in_bytes[read_idx + 5 + i * _record_size * 2 + (ch * 2)];
                                    // The word is read high byte first from two bytes widened to
                                    // Int16, so it lies in 0 to 65535; for example 0x01 then 0x2C
                                    // gives 300.
                                    one_value[ch] = hb << 8;
                                    one_value[ch] += lb & 0xff;

                                    // Scale codes 1 to 4 give 1 to 4 decimal places. Code 0, also
                                    // the value when the file has no 0x0102 record, and any other
                                    // code leave the factor at 1.
                                    float mul1 = 1;
                                    if (arc_scale_mult == 1)
                                        mul1 = 0.1F;
                                    else if (arc_scale_mult == 2)
                                        mul1 = 0.01F;
                                    else if (arc_scale_mult == 3)
                                        mul1 = 0.001F;
                                    else if (arc_scale_mult == 4)
                                        mul1 = 0.0001F;

                                    // With scale code 1, a raw 300 is stored as 30.
                                    one_value[ch] = one_value[ch] * mul1;

                                    one_chan_list[ch].Add(new one_chan_data_struct(dt_cur1, one_value[ch]));

                                    if (arc_field_num > 1)
                                    {
                                        // The SP word is scaled by the same mul1 as the channel's
                                        // value.
                                        hb = in_bytes[read_idx + 4 + i * _record_size * 2 + (ch * 2) + chan_num * 2];
                                        lb = in_bytes[read_idx + 5 + i * _record_size * 2 + (ch * 2) + chan_num * 2];
                                        one_value_SP[ch] = hb << 8;
                                        one_value_SP[ch] += lb & 0xff;
                                        one_value_SP[ch] = one_value_SP[ch] * mul1;
                                        SP_one_chan_list[ch].Add(new one_chan_data_struct(dt_cur1, one_value_SP[ch]));

                                    }
                                    if (arc_field_num > 2)
                                    {
                                        hb = in_bytes[read_idx + 4 + i * _record_size * 2 + (ch * 2) + chan_num * 4];
                                        lb = in_bytes[read_idx + 5 + i * _record_size * 2 + (ch * 2) + chan_num * 4];
                                        one_value_P[ch] = hb << 8;
                                        one_value_P[ch] += lb & 0xff;
                                        P_one_chan_list[ch].Add(new one_chan_data_struct(dt_cur1, one_value_P[ch]));
                                    }
                                }
                                // One grid row per time step, built after every channel of the row
                                // has been decoded into the three buffers.
                                data_list.Add(new dev_data_struct(dt_cur1, chan_num, one_value, one_value_SP, one_value_P, DEV_TYPE.EVLETRA_INT, wr_per));

                                dt_cur1 = dt_cur1.AddMilliseconds(wr_per);
                            }
                        } else if (tag == 0x0104)
                        {//tag_evt_enable
                            // Only a 2-byte payload is read, and the event code is its second
                            // byte; codes other than 1 to 3 leave the box empty, and each later
                            // event record overwrites the text.
                            if (rec_len == 2)
                            {
                                string event_str = "";
                                byte event_code1 = in_bytes[read_idx + 5];
                                if (event_code1 == 1)
                                    event_str = "Включение питания";
                                else if (event_code1 == 2)
                                    event_str = "Изменение даты и/или времени";
                                else if (event_code1 == 3)
                                    event_str = "Изменение структуры архивной записи";

                                event1.Text = event_str;
                            }
                        } else
                        {
                            //error
                        }
                        // Every record, known or not, is skipped by its 4-byte header plus payload
                        // length, so a zero length advances by 4 only.
                        read_idx = read_idx + 4 + rec_len;
                    }
                }
                catch (Exception ex1)
                {
                    // Any exception, such as an index past the end of the buffer or an invalid
                    // date, is shown in full, and rows and series decoded before it stay in place.
                    MessageBox.Show(ex1.ToString());
                }
            }
            else
            {
                // Cancelling the dialog marks the window as closed and closes it, with no file
                // loaded.
                _closed = true;
                Close();
            }
        }
    }
}
