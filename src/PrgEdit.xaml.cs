/*
 * Edits a ten-step program, one PrgStepControl per tab, and moves it between the editor, .tpd
 * files and a device reached over a COM port or IP. Step data lives in the static curr_prg_struct
 * array, and redraw_all_steps pushes it into the tab controls after a load. Device transfers are
 * request/reply state machines: a Send_ method issues the request for the current prg_read_stage
 * and step_num, and PrgReaderHandler or PrgWritingHandler, called with each reply's result,
 * advances the stage until all ten steps are done or an error stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO.Ports;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace mn2
{
    public partial class PrgEdit : Window
    {
        /// <summary>
        /// One editor control per tab, with the array index equal to the step index 0..9.
        /// </summary>
        PrgStepControl[] prgc = new PrgStepControl[10];
        /// <summary>
        /// Static, so every PrgEdit instance shares the same ten steps; disk and device loads write
        /// here and redraw_all_steps copies the entries back into prgc.
        /// </summary>
        public static STEP_DATA[] curr_prg_struct = new STEP_DATA[10];

        public static int curr_step = 0;//храним выбранный индекс шага программы

        DevProps curr_dp = null;
        /// <summary>
        /// prg_read_stage is shared by reading, which uses stages 0..1, and writing, which uses
        /// stages 0..5.
        /// </summary>
        int prg_num = 0, step_num = 0, prg_read_stage;//промежуточный этап чтения или записи
        /// <summary>
        /// Set by both device load and device save, so only one transfer in either direction runs
        /// at a time.
        /// </summary>
        bool is_reading = false;

        /// <summary>
        /// BinaryFormatter asks this binder for the types it meets in a .tpd file. A type is
        /// returned only when the recorded assembly simple name matches the assembly that defines
        /// STEP_DATA and that assembly contains the type name. Anything else throws
        /// SerializationException, which ends Deserialize and is shown by the catch in
        /// LoadProgram_from_disk.
        /// </summary>
        private sealed class PrgFileBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Assembly own = typeof(STEP_DATA).Assembly;
                if (new AssemblyName(assemblyName).Name == own.GetName().Name)
                {
                    Type t = own.GetType(typeName);
                    if (t != null) return t;
                }
                throw new SerializationException("Недопустимый тип: " + typeName);
            }
        }

        /// <summary>
        /// Builds ten tabs whose headers count from 1 while steps are indexed from 0. It then seeds
        /// the static array from each control's own step data before redrawing, so a new window
        /// replaces whatever the static array held.
        /// </summary>
        public PrgEdit()
        {
            InitializeComponent();

            for (int i = 0; i < 10; i++)
            {
                TabItem item = new TabItem();
                item.Header = "Шаг " + (i + 1).ToString();
                prgc[i] = new PrgStepControl(this);
                item.Content = prgc[i];
                tab1.Items.Add(item);
            }
            for (int i = 0; i < 10; i++)
            {
                curr_prg_struct[i] = prgc[i].curr_prg_struct_x;
            }
            redraw_all_steps();
        }

        /// <summary>
        /// Needed after any load changes curr_prg_struct, because each control draws from its own
        /// curr_prg_struct_x field.
        /// </summary>
        public void redraw_all_steps()
        {
            for (int i = 0; i < 10; i++)
            {
                prgc[i].curr_prg_struct_x = curr_prg_struct[i];
                prgc[i].redraw_step();
            }
        }

        private void tab1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tabs were added in step order, so SelectedIndex is the step index; draw_c1 is
            // invalidated so it redraws for that step.
            curr_step = tab1.SelectedIndex;            
            draw_c1.InvalidateVisual();            
        }

        /// <summary>
        /// Stage 0 sends the program and step numbers to register 352, and stage 1 asks for 9
        /// values starting at 354. curr_dp.type 0 goes over the COM port at the speed looked up
        /// through com_speed_id, and any other type goes over IP. Both requests carry
        /// DEV_PRG_START_READ.
        /// </summary>
        private void Send_Prg_ReadingStage()
        {

            switch (prg_read_stage)
            {

                case 0://задает программу и шаг       
                    {
                        short[] ar2 = new short[2];
                        ar2[0] = (short)prg_num;
                        ar2[1] = (short)step_num;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 352, 2, ar2, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_READ);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 352, 2, ar2, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_READ);

                    }; break;

                case 1://читает термозадачу                        
                    {
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_COM(curr_dp.Adress, 3, 354, 9, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_READ);
                        else
                            MainWindow.md_serial.Send2_IP_D(curr_dp.Adress, 3, 354, 9, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_READ);

                    }; break;
            }
        }

        /// <summary>
        /// Reply handler for reading: result 0 means success, and any other value stops the read
        /// with an error. The reply values are fetched into val from the same channel the request
        /// used.
        /// </summary>
        public void PrgReaderHandler(UInt16 result, byte _len)
        {
            if (result == 0)
            {

                byte adr, cmd;
                UInt16 adress;
                Int16[] val = new Int16[_len];

                if (curr_dp.type == 0)
                    MainWindow.md_serial.GetDataD_COM(out adr, out cmd, out adress, _len, val, curr_dp.com_num);
                else
                    MainWindow.md_serial.GetDataD_IP(out adr, out cmd, out adress, _len, val, curr_dp.IP_address, curr_dp.IP_port);

                switch (prg_read_stage)
                {

                    // The program/step selection was answered, so the step's data is requested
                    // next.
                    case 0:
                        {
                            prg_read_stage = 1;
                            Send_Prg_ReadingStage();
                        }; break;
                    case 1:
                        {
                            // A reply of any length other than 9 counts as a failure. The values
                            // follow the register order that Send_Prg_WritingStage writes to
                            // 354..362, so val[0] comes from 354 and val[8] from 362.
                            if (_len == 9)
                            {
                                // The step type arrives in device encoding and is converted with
                                // term_steps_to_NORM; writing applies NORM_to_term_steps.
                                curr_prg_struct[step_num].prg_step_type = MyCommonFunc.term_steps_to_NORM(val[0]);
                                curr_prg_struct[step_num].prg_hold_time = val[1];
                                curr_prg_struct[step_num].prg_sp = val[2];
                                curr_prg_struct[step_num].prg_stepend = val[3];                                                                
                                curr_prg_struct[step_num].enable_add_prg = val[4];
                                curr_prg_struct[step_num].prg_kp_num = val[5];
                                curr_prg_struct[step_num].prg_ki_num = val[6];
                                curr_prg_struct[step_num].prg_kd_num = val[7];
                                curr_prg_struct[step_num].prg_pmax_num = val[8];                                

                                // Step index 9 is the tenth and last, so the tabs are redrawn only
                                // once the whole program has been read.
                                if (step_num >= 9)
                                {
                                    redraw_all_steps();
                                    PrgStopReading("Программа загружена успешно.");
                                }
                                else
                                {
                                    step_num++;
                                    // Progress moves 100/9 per finished step: after the first step
                                    // step_num is 1 and the bar shows about 11.1, and at step_num
                                    // 9 it reaches 100 while the last step is read.
                                    dev_progress_bar1.Value = (100.0 / 9.0) * step_num;
                                    prg_read_stage = 0;
                                    Send_Prg_ReadingStage();
                                }
                            }
                            else
                                fail_read();
                        }; break;
                }
            }
            else
            {
                fail_read();
            }
        }

        private void fail_read()
        {
            PrgStopReading("Ошибка!");
        }

        /// <summary>
        /// Ends a read, successful or not: it re-enables the controls disabled at the start, clears
        /// is_reading and shows str.
        /// </summary>
        private void PrgStopReading(string str)
        {
            dev_select_combo1.IsEnabled = true;
            load_from_dev_but.IsEnabled = true;
            save_to_dev_but.IsEnabled = true;
            save_to_disk_but.IsEnabled = true;
            load_from_disk_but.IsEnabled = true;
            is_reading = false;
            MessageBox.Show(str);
        }

        /// <summary>
        /// The device comes from Items.CurrentItem of the device combo. The controls are disabled
        /// before any request is sent, and only PrgStopReading re-enables them.
        /// </summary>
        public void LoadProgram_from_device(object sender, RoutedEventArgs e)
        {
            if (dev_select_combo1.Items.CurrentItem == null) return;
            if (is_reading) return;
            is_reading = true;
            curr_dp = dev_select_combo1.Items.CurrentItem as DevProps;
            dev_select_combo1.IsEnabled = false;
            load_from_dev_but.IsEnabled = false;
            save_to_dev_but.IsEnabled = false;
            save_to_disk_but.IsEnabled = false;
            load_from_disk_but.IsEnabled = false;
            dev_progress_bar1.Value = 0;

            if (curr_dp != null)
            {
                step_num = 0;
                // SelectedIndex is -1 when no program is chosen; the check turns that, or any
                // other non-positive value, into program 0.
                prg_num = prg_num_combo.SelectedIndex;
                if (!(prg_num > 0)) prg_num = 0;
                prg_read_stage = 0;
                Send_Prg_ReadingStage();
            }
        }

        /// <summary>
        /// Same start-up as LoadProgram_from_device, but the exchange is driven by
        /// Send_Prg_WritingStage and PrgWritingHandler and ends in PrgStopWriting.
        /// </summary>
        public void SaveProgram_to_device(object sender, RoutedEventArgs e)
        {
            if (dev_select_combo1.Items.CurrentItem == null) return;
            if (is_reading) return;
            is_reading = true;
            curr_dp = dev_select_combo1.Items.CurrentItem as DevProps;
            dev_select_combo1.IsEnabled = false;
            load_from_dev_but.IsEnabled = false;
            save_to_dev_but.IsEnabled = false;
            save_to_disk_but.IsEnabled = false;
            load_from_disk_but.IsEnabled = false;
            dev_progress_bar1.Value = 0;

            if (curr_dp != null)
            {
                step_num = 0;
                prg_num = prg_num_combo.SelectedIndex;
                if (!(prg_num > 0)) prg_num = 0;
                prg_read_stage = 0;
                Send_Prg_WritingStage();
            }

        }

        /// <summary>
        /// Loads a whole step array from a .tpd file through PrgFileBinder and replaces
        /// curr_prg_struct outright. redraw_all_steps runs inside the try, so its errors are also
        /// shown in the message box.
        /// </summary>
        public void LoadProgram_from_disk(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg1 = new OpenFileDialog();
            dlg1.FileName = "";
            dlg1.DefaultExt = ".tpd";
            dlg1.Filter = "(.tpd)|*.tpd";

            Nullable<bool> result = dlg1.ShowDialog();

            if (result == true)
            {
                try
                {
                    BinaryFormatter formatter1 = new BinaryFormatter();
                    formatter1.Binder = new PrgFileBinder();
                    using (Stream stream = dlg1.OpenFile())
                        curr_prg_struct = (STEP_DATA[])formatter1.Deserialize(stream);
                    redraw_all_steps();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }

        }

        /// <summary>
        /// Writes the entire curr_prg_struct array with BinaryFormatter, the form
        /// LoadProgram_from_disk reads back; any exception text is shown to the user.
        /// </summary>
        public void SaveProgram_to_disk(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg1 = new SaveFileDialog();
            dlg1.FileName = "";
            dlg1.DefaultExt = ".tpd";
            dlg1.Filter = "(.tpd)|*.tpd";

            Nullable<bool> result = dlg1.ShowDialog();

            if (result == true)
            {
                try
                {
                    BinaryFormatter formatter1 = new BinaryFormatter();
                    Stream stream = dlg1.OpenFile();
                    formatter1.Serialize(stream, curr_prg_struct);
                    stream.Close();                    
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Each step takes six requests. Stage 0 selects the program and step at 352. Stages 1 to 4
        /// each write two values, at 354, 356, 358 and 360. Stage 5 writes prg_pmax_num alone to
        /// 362, passing 6 as the second argument instead of 16. Every request carries
        /// DEV_PRG_START_WRITE.
        /// </summary>
        private void Send_Prg_WritingStage()
        {

            switch (prg_read_stage)
            {
                case 0://задает программу и шаг           
                    {
                        short[] ar1 = new short[2];
                        ar1[0] = (short)prg_num;
                        ar1[1] = (short)step_num;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 352, 2, ar1, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 352, 2, ar1, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);

                    }; break;

                case 1:
                    {
                        short[] ar1 = new short[2];
                        // The step type is converted to the device encoding with
                        // NORM_to_term_steps before it is sent.
                        ar1[0] = MyCommonFunc.NORM_to_term_steps(curr_prg_struct[step_num].prg_step_type);
                        ar1[1] = curr_prg_struct[step_num].prg_hold_time;

                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 354, 2, ar1, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 354, 2, ar1, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);
                    }; break;

                case 2:
                    {
                        short[] ar1 = new short[2];
                        ar1[0] = curr_prg_struct[step_num].prg_sp;
                        ar1[1] = curr_prg_struct[step_num].prg_stepend;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 356, 2, ar1, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 356, 2, ar1, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);

                    }; break;

                case 3:
                    {
                        short[] ar1 = new short[2];
                        ar1[0] = curr_prg_struct[step_num].enable_add_prg;
                        ar1[1] = curr_prg_struct[step_num].prg_kp_num;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 358, 2, ar1, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 358, 2, ar1, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);
                    }; break;

                case 4:
                    {
                        short[] ar1 = new short[2];
                        ar1[0] = curr_prg_struct[step_num].prg_ki_num;
                        ar1[1] = curr_prg_struct[step_num].prg_kd_num;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_array_COM(curr_dp.Adress, 16, 360, 2, ar1, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else
                            MainWindow.md_serial.Send2_IP_D_array(curr_dp.Adress, 16, 360, 2, ar1, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);
                    }; break;

                case 5:
                    {
                        short pmax = curr_prg_struct[step_num].prg_pmax_num;
                        if (curr_dp.type == 0)
                            MainWindow.md_serial.Send2PortD_COM(curr_dp.Adress, 6, 362, pmax, curr_dp.protocol, curr_dp.com_num, Const.com_speed_mas[curr_dp.com_speed_id], (ushort)REQ_ID.DEV_PRG_START_WRITE);
                        else                        
                        MainWindow.md_serial.Send2_IP_D(curr_dp.Adress, 6, 362, pmax, curr_dp.protocol, curr_dp.IP_address, curr_dp.IP_port, (ushort)REQ_ID.DEV_PRG_START_WRITE);

                    }; break;

            }
        }

        /// <summary>
        /// Reply handler for writing; any non-zero result stops the write with an error naming the
        /// current step.
        /// </summary>
        public void PrgWritingHandler(UInt16 result, byte _len)
        {
            if (result == 0)
            {

                byte adr, cmd;
                UInt16 adress;
                Int16[] val = new Int16[_len];

                if (curr_dp.type == 0)
                    MainWindow.md_serial.GetDataD_COM(out adr, out cmd, out adress, _len, val, curr_dp.com_num);
                else
                    MainWindow.md_serial.GetDataD_IP(out adr, out cmd, out adress, _len, val, curr_dp.IP_address, curr_dp.IP_port);

                // Progress is 2*(step_num*5 + prg_read_stage) for the stage just answered:
                // step_num 3 at stage 2 gives 2*17 = 34, and the final reply, step 9 at stage 5,
                // gives 100.
                dev_progress_bar1.Value = 2.0 * ((step_num * 5) + prg_read_stage);
                switch (prg_read_stage)
                {

                    // Stages 0 to 4 only advance to the next stage and send it; the stage number
                    // alone decides which registers go next.
                    case 0:
                        {
                            prg_read_stage = 1;
                            Send_Prg_WritingStage();
                        }; break;

                    case 1:
                        {
                            prg_read_stage = 2;
                            Send_Prg_WritingStage();
                        }; break;

                    case 2:
                        {
                            prg_read_stage = 3;
                            Send_Prg_WritingStage();
                        }; break;

                    case 3:
                        {
                            prg_read_stage = 4;
                            Send_Prg_WritingStage();
                        }; break;

                    case 4:
                        {
                            prg_read_stage = 5;
                            Send_Prg_WritingStage();
                        }; break;

                    case 5:
                        {
                            // After stage 5 of step index 9 the program is fully written;
                            // otherwise the next step starts again at stage 0 with a new
                            // selection.
                            if (step_num >= 9)
                            {                                
                                PrgStopWriting("Программа записана успешно.");
                            }
                            else
                            {
                                step_num++;
                                prg_read_stage = 0;
                                Send_Prg_WritingStage();
                            }
                        }; break;
                }
            }
            else
            {
                fail_write();
            }
        }

        private void fail_write()
        {
            // step_num is shown plus one to match the tab headers, which count from 1.
            PrgStopWriting("Ошибка записи! Шаг " + (step_num + 1).ToString());
        }

        /// <summary>
        /// Same reset as PrgStopReading, so after a write the device and file controls work again
        /// and is_reading is cleared.
        /// </summary>
        private void PrgStopWriting(string str)
        {
            dev_select_combo1.IsEnabled = true;
            load_from_dev_but.IsEnabled = true;
            save_to_dev_but.IsEnabled = true;
            save_to_disk_but.IsEnabled = true;
            load_from_disk_but.IsEnabled = true;
            is_reading = false;
            MessageBox.Show(str);
        }
    }
}
