/*
 * The main window of a WPF application that keeps one shared list of measuring devices, loads it
 * and the widget screen layout from binary files in a working folder at startup, and saves both
 * again on close. Replies from the serial component arrive through a callback object, are moved
 * onto the UI thread, and are routed by request code to the matching device, to the program
 * editor, or to the search window. Widgets refer to devices by their position in the list, so the
 * device list is always loaded before the layout. The window also docks each device's table and
 * chart panes and starts or stops device polling for the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MDSerialTypeLib;
using System.IO;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;


namespace mn2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static so that the static save, load and reset methods and the UI-thread reply handlers
        /// all reach the same list without an instance; its order is the order written to and read
        /// from listfilename.
        /// </summary>
        public static ObservableCollection<DevProps> MainDevList = new ObservableCollection<DevProps>();  // Обязательно static
        /// <summary>
        /// Both file names are joined to db_path_str by plain concatenation, so that setting has to
        /// end with a path separator, as the default folder built in the constructor does.
        /// </summary>
        public const string listfilename = "listdata.data";
        public const string scada_filename = "wdata.data";
        /// <summary>
        /// Created once and added to layoutAnchorablePaneGroup_1 in the constructor; tables_show
        /// and charts_show put them back if they were removed, and ResetAll detaches device layouts
        /// from them.
        /// </summary>
        public static LayoutAnchorablePane lapg_tables = new LayoutAnchorablePane();
        public static LayoutAnchorablePane lapg_charts = new LayoutAnchorablePane();
        /// <summary>
        /// Set only by survey_on and survey_off; Window_Closing reads it to warn before exit, and
        /// menu_item_survey_Click toggles from it.
        /// </summary>
        public static bool survey_is_on = false;
        public static ListBox lbt = new ListBox();
        /// <summary>
        /// Bound to the current search window in Dev_search_menu_click and called from the reply
        /// handlers for the search request code.
        /// </summary>
        private static DelegFunc search_com_handler;
        private static IP_DelegFunc search_ip_handler;
        /// <summary>
        /// These signatures match ComPortEventUIThread and IP_EventUIThread, so the callback
        /// threads can pass them to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateUIDelegate (byte com_p);
        private delegate void IP_UpdateUIDelegate (uint ip_adr,ushort port);
        /// <summary>
        /// Gives static code access to the windows_menu item; it is assigned in the constructor.
        /// </summary>
        public static MenuItem windows_menu_ptr;
        public ObservableCollection<Window> WindowList = new ObservableCollection<Window>();
        /// <summary>
        /// Holds Manager seen through its COM interface; both reply handlers use it to fetch reply
        /// info and data. It stays null if the cast in the constructor fails.
        /// </summary>
        public static IMDSerial md_serial;
        private SerialManager Manager = new SerialManager ();			// переменная типа SerialManager  
        // Создаем класс колбека для обработки событий асинхронного порта	
        private MyCallBack cb_manager = new MyCallBack();				
        // колбечные интерфейсы
        private IMDSerialEvents md_serial_events;
        /// <summary>
        /// Set each time the program editor opens and kept after the dialog closes; replies to
        /// program read and write requests are passed to it only when it is not null.
        /// </summary>
        private PrgEdit PrgEdit_wnd;
        /// <summary>
        /// Static copy of dockManager, assigned only when the working-folder setup succeeds.
        /// </summary>
        private static Xceed.Wpf.AvalonDock.DockingManager docp;
        /// <summary>
        /// Created in the constructor before the layout is loaded; it stays null if construction
        /// stops early, which MW_closed checks before saving.
        /// </summary>
        public static Pic_window myScadaWindow;
        // Set when the device list or the screen layout file fails to load, so that saving does
        // not overwrite the file with what was loaded of it. A save that writes the file clears it.
        private static bool list_load_failed = false;
        private static bool scada_load_failed = false;

        // Инициализируем окно системы
        public MainWindow()
        {
            // If the working folder cannot be set or created, the path is reset to the default and
            // the window closes. Construction then stops there.
            try
            {
                // Exceptions thrown by InitializeComponent also land in the catch below and reset
                // the path in the same way.
                InitializeComponent();
                // An empty setting means first start: the working folder defaults to
                // Documents\EvletraData under the user profile, and the setting is saved so the
                // same folder is used next time.
                if (Properties.Settings.Default.db_path_str == "")
                {
                    Properties.Settings.Default.db_path_str = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    Properties.Settings.Default.db_path_str += "\\Documents\\EvletraData\\";
                    Properties.Settings.Default.Save();
                }
                // CreateDirectory throws for a path that cannot be created or reached, which sends
                // control to the catch.
                if (!Directory.Exists(Properties.Settings.Default.db_path_str)) Directory.CreateDirectory(Properties.Settings.Default.db_path_str);
                docp = dockManager;
            }
            catch (Exception)
            {
                // The old value is kept only for the message, which shows the path that failed and
                // then the default path that replaced it.
                string old_path = Properties.Settings.Default.db_path_str;
                Properties.Settings.Default.db_path_str = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                Properties.Settings.Default.db_path_str += "\\Documents\\EvletraData\\";
                Properties.Settings.Default.Save();
                string msg = "Ошибка доступа к папке ";
                msg += old_path;
                msg += "\n";
                msg += "Сброс пути рабочей папки до ";
                msg += Properties.Settings.Default.db_path_str;
                MessageBox.Show(msg);
                Close();
                return;
            }

            Assembly asm = Assembly.GetExecutingAssembly();
            // The assembly must carry an AssemblyTitleAttribute, because the first entry of the
            // returned array is taken without a check.
            AssemblyTitleAttribute title_attr = (AssemblyTitleAttribute)asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
            Version ver = asm.GetName().Version;
            this.Title = string.Format("{0} {1}", title_attr.Title, ver);

            try
            {
                // Advise registers cb_manager so the component reports completed requests through
                // it. A failure here is only shown in a message box; construction goes on, but
                // later calls through md_serial depend on this having worked.
                md_serial = (IMDSerial)Manager;
                md_serial_events = cb_manager;
                md_serial.Advise(md_serial_events);
            }
            catch (Exception ex) { MessageBox.Show("Ошибка инициализации COM: " + ex.Message); }

            // The events are subscribed even when Advise failed, so a reply is handled only if the
            // component was registered.
            cb_manager.SampleEvent += new ComPortEventHandler(m_ComPortDelegateEvent);
            cb_manager.IPSampleEvent += new IP_EventHandler(m_IP_DelegateEvent);

            menu_devs.IsChecked = true;
            menu_data.IsChecked = true;
            menu_wins.IsChecked = true;

            // A 50-unit minimum keeps either pane from being docked down to nothing; tables are
            // added to the group first and charts second.
            lapg_tables.DockMinHeight = 50;
            lapg_tables.DockMinWidth = 50;
            lapg_charts.DockMinHeight = 50;
            lapg_charts.DockMinWidth = 50;
            layoutAnchorablePaneGroup_1.Children.Add(lapg_tables);
            layoutAnchorablePaneGroup_1.Children.Add(lapg_charts);

            windows_menu_ptr = windows_menu;
            myScadaWindow = new Pic_window();
            // The order matters: the widget window must exist before my_scada_load adds widgets to
            // it, and LoadData must fill MainDevList first because each widget looks up its device
            // by index.
            LoadData(listfilename);
            my_scada_load();
        }

        /// <summary>
        /// The callback can be raised off the UI thread. CheckAccess on Menu1 tells whether the
        /// current thread owns the UI; if it does not, Dispatcher.Invoke runs the handler on the UI
        /// thread and blocks the caller until it returns.
        /// </summary>
        public void m_ComPortDelegateEvent(object sender,byte com_p)
        {
            if (this.Menu1.CheckAccess())
            {
                // Вызываем функции в данном потоке
                ComPortEventUIThread(com_p);
            }
            else
            {
                // Вызываем делегат в потоке UI 
                Object[] param = { com_p };
                this.Menu1.Dispatcher.Invoke(new UpdateUIDelegate(ComPortEventUIThread), param);
            }
        }
        /// <summary>
        /// Same marshalling as the serial handler; the parameter array has to keep the order
        /// ip_adr, port to match IP_UpdateUIDelegate.
        /// </summary>
        public void m_IP_DelegateEvent(object sender, uint ip_adr,ushort port)
        {
            if (this.Menu1.CheckAccess())
            {
                // Вызываем функции в данном потоке
                IP_EventUIThread(ip_adr, port);
            }
            else
            {
                // Вызываем делегат в потоке UI 
                Object[] param = { ip_adr, port };
                this.Menu1.Dispatcher.Invoke(new IP_UpdateUIDelegate(IP_EventUIThread), param);
            }
        }

        private void but1_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void but2_Click(object sender, RoutedEventArgs e)
        {
           

        }


        /// <summary>
        /// Reads the error code, length and request code of the latest reply on this port, then
        /// picks a receiver by request-code range: parameter polls and archive reads go to devices,
        /// program read and write go to the editor, and the rest go to the switch. Only devices
        /// with type 0 are matched here; the IP handler matches type 1.
        /// </summary>
        public void ComPortEventUIThread(byte com_p)
        {
            ushort ErrCode1, req_id;
            byte len;
            md_serial.GetDataInfo_COM(out ErrCode1, out len, com_p, out req_id);  // В req_id ответ

            // Response codes carry a prefix over the device address: 101..355 is a parameter poll
            // and the address is req_id - 100, so code 105 goes to the device at address 5 on
            // this port.
            if (req_id > (int)REQ_ID.DEV_ASK_START && req_id <= (int)REQ_ID.DEV_ASK_END)  //виртуальные коды с приставкой (опрос параметров)
            {
                foreach (DevProps DP in MainDevList)
                {
                    // The loop does not stop at the first match, so every device in the list with
                    // the same address, port and type 0 receives the reply.
                    if (DP.Adress == req_id - (int)REQ_ID.DEV_ASK_START && DP.com_num == com_p && DP.type == 0)
                    {
                        DP.DataR(ErrCode1, len);
                       
                    }

                }
            }
            else
            if (req_id > (int)REQ_ID.DEV_ARC_START && req_id <= (int)REQ_ID.DEV_ARC_END)  //виртуальные коды с приставкой (опрос архивов)
            {
                // Archive replies use the same scheme as polls, with DEV_ARC_START as the base
                // subtracted to get the device address.
                foreach (DevProps DP in MainDevList)
                {
                    if (DP.Adress == req_id - (int)REQ_ID.DEV_ARC_START && DP.com_num == com_p && DP.type == 0)
                    {
                        DP.ArcReaderHandler (ErrCode1, len);
                        

                    }

                }
                
            }
            else
            if (req_id == (int)REQ_ID.DEV_PRG_START_READ)  // чтение программы
            {
                // With no editor opened yet, a program-read reply is dropped.
                if (PrgEdit_wnd != null) PrgEdit_wnd.PrgReaderHandler (ErrCode1, len);
               
            }
            else
                if (req_id == (int)REQ_ID.DEV_PRG_START_WRITE)  // запись программы
                {
                    if (PrgEdit_wnd != null) PrgEdit_wnd.PrgWritingHandler(ErrCode1, len);

                }
                else
            switch (req_id)
            {
                case (ushort)REQ_ID.TEST:
                    MessageBox.Show("Test"); // Testing

                    if (ErrCode1 == 0)
                    {
                        // In this reply len is used as the number of values to read, not as an
                        // address; zero gives an empty array and an empty message.
                        short[] test_arr_d = new short[len];
                        byte dev_adr;
                        byte mb_function;
                        ushort reg_adr;
                        md_serial.GetDataD_COM(out dev_adr, out mb_function, out reg_adr, len, test_arr_d, 5);
                        string str = "";
                        // Each value becomes one line; for len 2 with values 7 and -1 the text is
                        // "arr[0]=7\narr[1]=-1\n".
                        for (int i = 0; i < len; i++)
                        {
                            str += "arr[" + i.ToString() + "]=" + test_arr_d[i].ToString() + "\n";
                        }

                        MessageBox.Show(str);
                    }
                    else
                        MessageBox.Show("Test ошибка " + ErrCode1.ToString());
                    break;

                case (ushort)REQ_ID.SEARCH_DEVS:       //виртуальный код для первого опроса порта в окне поиска
                    // search_com_handler is set only when the search window is opened, so code 1
                    // must not arrive before that window has been shown at least once.
                    search_com_handler(ErrCode1, len, com_p);
                    break;
                // The second search poll code is accepted and ignored here.
                case (ushort)REQ_ID.ASK_SOME:       //виртуальный код для второго опроса порта в окне поиска
                    break;
            }

        }
        /// <summary>
        /// The network counterpart of ComPortEventUIThread: the same routing, but devices are
        /// matched by IP address, port and type 1 instead of COM port and type 0.
        /// </summary>
        public void IP_EventUIThread(uint ip_adr,ushort port_num)
        {
            ushort ErrCode1, req_id;
            byte len;
            md_serial.GetDataInfo_IP(out ErrCode1, out len,ip_adr, port_num, out req_id);  // В req_id ответ

            if (req_id > (int)REQ_ID.DEV_ASK_START && req_id <= (int)REQ_ID.DEV_ASK_END)  //виртуальные коды с приставкой (опрос параметров)
            {
                foreach (DevProps DP in MainDevList)
                {
                    if (DP.Adress == req_id - (int)REQ_ID.DEV_ASK_START && DP.IP_address == ip_adr && DP.IP_port==port_num && DP.type==1)
                    {
                        DP.DataR(ErrCode1, len);
                           
                    }

                }
            }
            else
            if (req_id > (int)REQ_ID.DEV_ARC_START && req_id <= (int)REQ_ID.DEV_ARC_END)  //виртуальные коды с приставкой (опрос архивов)
            {
                foreach (DevProps DP in MainDevList)
                {
                    if (DP.Adress == req_id - (int)REQ_ID.DEV_ARC_START && DP.IP_address == ip_adr && DP.IP_port==port_num && DP.type==1)
                    {
                        DP.ArcReaderHandler (ErrCode1, len);
                        

                    }

                }
                
            }
            else
            if (req_id == (int)REQ_ID.DEV_PRG_START_READ)  // чтение программы
            {
                if (PrgEdit_wnd != null) PrgEdit_wnd.PrgReaderHandler (ErrCode1, len);
               
            }
            else
                if (req_id == (int)REQ_ID.DEV_PRG_START_WRITE)  // запись программы
                {
                    if (PrgEdit_wnd != null) PrgEdit_wnd.PrgWritingHandler(ErrCode1, len);

                }
                else
            switch (req_id)
            {
                case (ushort)REQ_ID.TEST:
                    MessageBox.Show("Test IP"); // Testing

                    if (ErrCode1 == 0)
                    {
                        short[] test_arr_d = new short[len];
                        byte dev_adr;
                        byte mb_function;
                        ushort reg_adr;
                        md_serial.GetDataD_IP(out dev_adr, out mb_function, out reg_adr, len, test_arr_d, ip_adr, port_num);
                        string str = "";
                        for (int i = 0; i < len; i++)
                        {
                            str += "arr[" + i.ToString() + "]=" + test_arr_d[i].ToString() + "\n";
                        }

                        MessageBox.Show(str);
                    }
                    else
                        MessageBox.Show("Test IP ошибка");
                    break;

                case (ushort)REQ_ID.SEARCH_DEVS:       //виртуальный код для первого опроса порта в окне поиска
                    // search_ip_handler is set in the same place as search_com_handler, and the
                    // same order holds.
                    search_ip_handler(ErrCode1, len, ip_adr, port_num);
                    break;
                case (ushort)REQ_ID.ASK_SOME:       //виртуальный код для второго опроса порта в окне поиска
                    break;
            }

        }

        /// <summary>
        /// A new search window is made each time, and both search delegates are rebound to it
        /// before the modal dialog opens so that replies during the search reach this instance.
        /// After it closes the grid is refreshed to show any devices added.
        /// </summary>
        private void Dev_search_menu_click(object sender, RoutedEventArgs e)
        {
            WindowSearchDevices wnd = new WindowSearchDevices();
            search_com_handler = wnd.DataReceaved;    // инстанция делегата
            search_ip_handler = wnd.IP_DataReceaved;    // инстанция делегата
            wnd.ShowDialog();
            dataGrid1.Items.Refresh();
            // Widening happens only when the list holds exactly one device afterwards; with
            // ActualWidth 1200 the side group gets a dock width of 600.
            if (MainDevList.Count == 1) layoutAnchorablePaneGroup_1.DockWidth = new GridLength(dockManager.ActualWidth / 2.0);// расширение ширины
        }

        /// <summary>
        /// After the settings dialog closes, each device's polling timer interval is rebuilt from
        /// Asking_period in seconds, so a value of 10 gives a 10-second interval, and its database
        /// file names are rebuilt from the current settings.
        /// </summary>
        private void MenuItem_AppSEts_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow wnd = new SettingsWindow();
            wnd.ShowDialog();
            foreach (DevProps DP in MainDevList)
            {
                DP.asking_timer.Interval = new TimeSpan(0, 0, Properties.Settings.Default.Asking_period);
                DP.recreate_db_filenames();

            }
        }

        /// <summary>
        /// Answering No cancels the closing of a docked document; Yes lets it close.
        /// </summary>
        private void dockManager_DocumentClosing(object sender, Xceed.Wpf.AvalonDock.DocumentClosingEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.SureStr, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
        }



        /// <summary>
        /// Converts each device into a serializable DevPropsSimple, turning its three per-channel
        /// colour lists into uint values with Color2ui32, writes the list to the working folder,
        /// and then writes the widget layout unless that layout failed to load.
        /// </summary>
        public static void SaveData(string filename)
        {
            List<DevPropsSimple> List2Serialize = new List<DevPropsSimple>();


            // An empty device list still reaches the write below and stores an empty list.
            if (MainDevList.Count > 0) foreach (DevProps DP in MainDevList)
            {
                DevPropsSimple DPsimple = new DevPropsSimple(DP.ModelName, DP.adress, DP.channels, DP.protocol, DP.archive, DP.asking, DP.type, DP.com_num, DP.com_speed_id, DP.IP_address, DP.IP_port, DP.meas_units,DP.last_db_write,DP.chan_ls_marker_type,DP.SP_ls_marker_type,DP.P_ls_marker_type,DP.my_sp_vals,DP.chan_ls_marker_size,DP.SP_ls_marker_size,DP.P_ls_marker_size);
                // The loop runs up to DPsimple.channels, so DP's colour lists and DPsimple's UI32
                // arrays need at least that many entries.
                for (int j = 0; j < DPsimple.channels; j++)
                {
                    DPsimple.UI32_chan_colors[j]=(mn2.MyCommonFunc.Color2ui32(DP.chan_colors[j]));
                    DPsimple.UI32_SP_colors[j]=(mn2.MyCommonFunc.Color2ui32(DP.SP_colors[j]));
                    DPsimple.UI32_P_colors[j] = (mn2.MyCommonFunc.Color2ui32( DP.P_colors[j]));
                }

                List2Serialize.Add(DPsimple);

            }

            try
            {
                SaveFileDialog SF = new SaveFileDialog();
                SF.FileName = mn2.Properties.Settings.Default.db_path_str + filename;
                // The dialog is never shown; it is used only to open the fixed file for writing.
                // Any exception appears as a message box and the save still continues with the
                // layout, unless the layout failed to load.
                SF.CheckFileExists = true;
                BinaryFormatter formatter1 = new BinaryFormatter();
                // OpenFile opens the file named in FileName for writing, replacing its earlier
                // content; the dialog itself is not shown.
                Stream strm = SF.OpenFile();
                formatter1.Serialize(strm, List2Serialize);
                strm.Close();
                // Cleared only after a completed write, so a later close saves the list again.
                list_load_failed = false;
            }
            catch (Exception e) { MessageBox.Show(e.ToString()); }

            // часть относящаяся к экранным формам
            if (!scada_load_failed) my_scada_save();




        }
        /// <summary>
        /// Copies each widget's position, size, name, channel, type, colours as separate ARGB
        /// bytes, limits, block type and device index into a serializable list and writes it to
        /// scada_filename in the working folder.
        /// </summary>
        public static void my_scada_save()
        {
            List<SimpleObj4Scada> List2Serialize3 = new List<SimpleObj4Scada>();
            // myScadaWindow must not be null here; SaveData is reached from MW_closed only after
            // that check.
            if (myScadaWindow.all_pic_window_list.Count > 0) foreach (PicWindowsTB win_scada in myScadaWindow.all_pic_window_list)
                {
                    SimpleObj4Scada so = new SimpleObj4Scada();
                    so.xpos = win_scada.Left;
                    so.ypos = win_scada.Top;
                    so.h1 = win_scada.Height;
                    so.w1 = win_scada.Width;
                    so.name = win_scada.name1;
                    so.curr_chan = win_scada.curr_chan1;
                    so.curr_type = win_scada.curr_type1;
                    so.backColor_r = win_scada.backColor.R;
                    so.backColor_g = win_scada.backColor.G;
                    so.backColor_b = win_scada.backColor.B;
                    so.backColor_a = win_scada.backColor.A;
                    so.textColor_r = win_scada.textColor.R;
                    so.textColor_g = win_scada.textColor.G;
                    so.textColor_b = win_scada.textColor.B;
                    so.textColor_a = win_scada.textColor.A;
                    so.MaxT = win_scada.maxT;
                    so.MinT = win_scada.minT;
                    // The widget's device is stored as an index, so MainDevList must keep the same
                    // order from save to load. A deleted device's blocks go with it (ClosePrepare).
                    so.main_idx1 = MainDevList.IndexOf(win_scada.c_dp);
                    so.block_type = win_scada.block_type;

                    List2Serialize3.Add(so);

                }

            try
            {
                SaveFileDialog SF = new SaveFileDialog();
                SF.FileName = mn2.Properties.Settings.Default.db_path_str + scada_filename;
                SF.CheckFileExists = true;
                BinaryFormatter formatter1 = new BinaryFormatter();
                Stream strm = SF.OpenFile();
                formatter1.Serialize(strm, List2Serialize3);
                strm.Close();
                scada_load_failed = false;
            }
            catch (Exception e) { MessageBox.Show(e.ToString()); }

        }
        /// <summary>
        /// Reads the widget list when the file exists and rebuilds each widget against the device
        /// at its stored index in MainDevList. With no file nothing is loaded and scada_load_failed
        /// stays false, so the next save creates the file.
        /// </summary>
        public static void my_scada_load()
        {
            try
            {
                if (System.IO.File.Exists(mn2.Properties.Settings.Default.db_path_str + scada_filename))
                {
                    OpenFileDialog OF = new OpenFileDialog();
                    OF.CheckFileExists = true;

                    OF.FileName = mn2.Properties.Settings.Default.db_path_str + scada_filename;
                    List<SimpleObj4Scada> List4Deserialize3;

                    BinaryFormatter formatter3 = new BinaryFormatter();
                    // The using block closes the stream even when deserializing throws.
                    using (Stream strm3 = OF.OpenFile())
                        List4Deserialize3 = (List<SimpleObj4Scada>)formatter3.Deserialize(strm3);

                    foreach (SimpleObj4Scada so in List4Deserialize3)
                    {
                        // An index that is out of range, such as one beyond a device list that
                        // did not load, throws here. The catch below then stops the rest of the
                        // widgets from loading and keeps the file from being overwritten.
                        PicWindowsTB picWin = new PicWindowsTB(MainDevList.ElementAt(so.main_idx1), so.curr_type, so.curr_chan, so.name, so.block_type, so.MinT, so.MaxT);
                        // FromArgb takes alpha first, matching the four bytes my_scada_save
                        // stored.
                        picWin.backColor = Color.FromArgb(so.backColor_a, so.backColor_r, so.backColor_g, so.backColor_b);
                        picWin.textColor = Color.FromArgb(so.textColor_a, so.textColor_r, so.textColor_g, so.textColor_b);
                        picWin.Left = so.xpos;
                        picWin.Top = so.ypos;

                        // Position is set before set_all and size after it, so any width or height
                        // set_all assigns is replaced by the saved values.
                        picWin.set_all();
                        
                     
                        picWin.Width = so.w1;
                        picWin.Height = so.h1;


                        // This is the same list my_scada_save walks, so loaded widgets are saved
                        // again on close.
                        myScadaWindow.all_pic_window_list.Add(picWin);
                    }
                }
            }
            catch (Exception e) { scada_load_failed = true; MessageBox.Show(e.ToString()); }
        }



        private void SaveLayout()
        {
        }

        /// <summary>
        /// Rebuilds DevProps objects from the saved DevPropsSimple list in stored order; each
        /// device's picture URI and device type are derived from its model name, and its colours
        /// are passed in as the stored uint arrays.
        /// </summary>
        private void LoadData(string filename)
        {
            // The list is cleared first, so a missing or unreadable file leaves it empty. A file
            // that fails to load is not overwritten on exit.
            MainDevList.Clear();

            try
            {
                if (System.IO.File.Exists(mn2.Properties.Settings.Default.db_path_str + filename))
                {
                    OpenFileDialog OF = new OpenFileDialog();
                    OF.CheckFileExists = true;

                    OF.FileName = mn2.Properties.Settings.Default.db_path_str + filename; ;
                    List<DevPropsSimple> List4Deserialize;

                    BinaryFormatter formatter1 = new BinaryFormatter();
                    using (Stream strm = OF.OpenFile())
                        List4Deserialize = (List<DevPropsSimple>)formatter1.Deserialize(strm);

                    foreach (DevPropsSimple DPsimple in List4Deserialize)
                    {
                        DevProps DP = new DevProps(DPsimple.ModelName, DPsimple.adress, DPsimple.channels, DPsimple.protocol, DPsimple.archive, DPsimple.asking, DPsimple.type, DPsimple.com_num, DPsimple.com_speed_id, DPsimple.IP_address, DPsimple.IP_port, new BitmapImage(new Uri(mn2.MyCommonFunc.ModelName2picuri(DPsimple.ModelName), UriKind.RelativeOrAbsolute)), mn2.MyCommonFunc.ModelName2devtype(DPsimple.ModelName), DPsimple.meas_units,DPsimple.UI32_chan_colors,DPsimple.UI32_SP_colors,DPsimple.UI32_P_colors,DPsimple.chan_ls_marker_type, DPsimple.SP_ls_marker_type, DPsimple.P_ls_marker_type, DPsimple.my_sp_vals, DPsimple.chan_ls_marker_size, DPsimple.SP_ls_marker_size, DPsimple.P_ls_marker_size);

                        // Devices are added in file order, the same order widget indices refer to.
                        MainDevList.Add(DP);
                    }
                }
            }
            catch (Exception e) { list_load_failed = true; MessageBox.Show(e.ToString()); }

        }

        /// <summary>
        /// Shows the serial component's own port settings, so this depends on md_serial having been
        /// set in the constructor.
        /// </summary>
        private void port_sets_click(object sender, RoutedEventArgs e)
        {
           
                md_serial.ShowPortSettings();
          

        }
        private void About_click(object sender, RoutedEventArgs e)
        {
            AboutWindow wnd = new AboutWindow();
            wnd.ShowDialog();
        }

        /// <summary>
        /// The file window is shown only if its _closed flag is still false after construction.
        /// </summary>
        private void OpenFile(object sender, RoutedEventArgs e)
        {
            TDBFileWindow wnd = new TDBFileWindow();
            if (!wnd._closed) wnd.ShowDialog();
        }

        private void OpenArc(object sender, RoutedEventArgs e)
        {

            ArcReadWindow wnd = new ArcReadWindow();
                wnd.ShowDialog();


        }
        private void pic_open(object sender, RoutedEventArgs e)
        {
           myScadaWindow.MyShow();
        }

        /// <summary>
        /// The editor is stored in PrgEdit_wnd before the modal dialog opens, so program replies
        /// arriving while it is open are routed to it.
        /// </summary>
        private void prg_edit_open(object sender, RoutedEventArgs e)
        {
            PrgEdit_wnd = new PrgEdit();
            PrgEdit_wnd.ShowDialog();

        }
        /// <summary>
        /// Selected devices are first copied to a separate list, because removing items from
        /// MainDevList while iterating it would throw. Each device gets its own confirmation; on
        /// Yes its connection is closed, its database file is deleted if the box is ticked,
        /// ClosePrepare runs, and only then is it removed from the list.
        /// </summary>
        private void DG_dev_delete(object sender, RoutedEventArgs e)
        {
            List<DevProps> selected_devs= new List<DevProps>();
            foreach (DevProps DP in MainDevList) if ( dataGrid1.SelectedItems.Contains(DP)) selected_devs.Add(DP);
            foreach (DevProps DP in selected_devs)
            {
                DevEraseMessageBox msg1 = new DevEraseMessageBox("Вы уверены что хотите удалить прибор \n" + DP.ModelName + "(" + DP.FullAdress + " MB" + DP.adress.ToString() + ") из списка?", "Удалить файл базы данных.");
                msg1.ShowDialog();
                if (msg1.result)
                {
                    if (DP.my_connection != null) DP.my_connection.Close();
                    if (msg1.checkBox1.IsChecked.Value)
                    {
                        DP.delete_db_file();
                    }
                    DP.ClosePrepare();
                MainDevList.Remove(DP);
                    }
            }
            dataGrid1.Items.Refresh();
        }

        /// <summary>
        /// Takes the grid the context menu was opened on and edits the device behind its first
        /// selected cell in AddDevWindow, then refreshes dataGrid1 to show any changes.
        /// </summary>
        private void DG_dev_props(object sender, RoutedEventArgs e)
        {
            //все парсинги банальны - от родителя к детям
            DataGrid DG = (DataGrid)dg_context_menu.PlacementTarget;
            // Uses the first selected cell; with no selection there is nothing to edit.
            if (DG.SelectedCells.Count == 0) return;
            DevProps DP = (DevProps)DG.SelectedCells[0].Item;
            AddDevWindow wnd = new AddDevWindow(DP);
            wnd.ShowDialog();
            dataGrid1.Items.Refresh();
        }

        /// <summary>
        /// Makes a single left click focus the cell and select it at once, or its whole row when
        /// the grid selects by full row. Cells that are editing or read-only are left to the grid's
        /// normal handling.
        /// </summary>
        void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                // fixing preview selection
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with the element itself and returns the first ancestor
        /// of type T, or null at the root. A parent that is not a UIElement also ends the walk with
        /// null.
        /// </summary>
        static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// One confirmation and one checkbox apply to every device. The copy made below lets
        /// devices be removed from MainDevList without modifying the collection being iterated.
        /// </summary>
        private void DG_all_dev_delete(object sender, RoutedEventArgs e)
        {
            DevEraseMessageBox msg1 = new DevEraseMessageBox("Вы уверены что хотите удалить все приборы из списка?", "Удалить все файлы баз данных.");
            msg1.ShowDialog();
            if (msg1.result)
            {
                List<DevProps> tmp_list1 = new List<DevProps>();

                //тут делаем копию в tmp_list1, цтобы проработать в цикле, чтобы MainDevList не меняли в цикле, иначе ошибка появится
                foreach (DevProps DP in MainDevList)
                {
                    tmp_list1.Add(DP);
                }
                //а тут работаем с MainDevList
                foreach (DevProps DP in tmp_list1)
                {

                    if (DP.my_connection !=null) DP.my_connection.Close();
                    if (msg1.checkBox1.IsChecked.Value)
                    {
                        DP.delete_db_file();
                    }
                    DP.ClosePrepare();
               
                    MainDevList.Remove(DP);


                }
                dataGrid1.Items.Refresh();
            }
            // ShowDialog has already returned, so this Close only finishes with the dialog object.
            msg1.Close();
        }

        

        /// <summary>
        /// These six handlers show or collapse toolBar1 to toolBar3; Collapsed also frees the space
        /// the toolbar took in the layout.
        /// </summary>
        private void Windows_Checked(object sender, RoutedEventArgs e)
        {
            toolBar3.Visibility = System.Windows.Visibility.Visible;
        }

        private void Windows_unchecked(object sender, RoutedEventArgs e)
        {
            toolBar3.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Dev_Checked(object sender, RoutedEventArgs e)
        {
            toolBar1.Visibility = System.Windows.Visibility.Visible;
        }

        private void Dev_unchecked(object sender, RoutedEventArgs e)
        {
            toolBar1.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Data_Checked(object sender, RoutedEventArgs e)
        {
            toolBar2.Visibility = System.Windows.Visibility.Visible;
        }

        private void Data_unchecked(object sender, RoutedEventArgs e)
        {
            toolBar2.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void dataGrid1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking the Delete key release as handled stops it from going further up the element
            // tree.
            if (e.Key == Key.Delete) e.Handled = true;
        }

        /// <summary>
        /// Flags exactly the devices selected in dataGrid1 for archive reading and clears the flag
        /// on every other device before the archive window opens.
        /// </summary>
        private void one_arc_dev_open(object sender, RoutedEventArgs e)
        {
            
            foreach (DevProps DP in MainDevList)
            if (dataGrid1.SelectedItems.Contains(DP)) DP.ArcReading = true; else DP.ArcReading = false;



            ArcReadWindow wnd = new ArcReadWindow();
            wnd.ShowDialog();


        }

        /// <summary>
        /// Removes the device browser from the main pane and hides each device's table and chart
        /// pane where hiding is allowed; any exception is only shown.
        /// </summary>
        private void close_all_windows(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainPane.Children.Contains(DevBrowserDocument))
                {
                    MainPane.Children.Remove(DevBrowserDocument);
                }

                foreach (DevProps DP in MainDevList)
                {
                    if (DP.table_layout.CanHide) DP.table_layout.Hide(true);
                    if (DP.chart_layout.CanHide) DP.chart_layout.Hide(true);

                }
            }
            catch (Exception e3) { MessageBox.Show(e3.ToString()); }


        }

        /// <summary>
        /// Shows the browser, tables and charts again, then splits the space evenly: with a 1000 by
        /// 800 dock area the side group gets width 500 and the tables pane height 400.
        /// </summary>
        private void reset_windows(object sender, RoutedEventArgs e)
        {

            DevBr_show(sender, e);
            tables_show(sender, e);
            charts_show(sender, e);
            layoutAnchorablePaneGroup_1.DockWidth = new GridLength((dockManager.ActualWidth / 2.0));
            lapg_tables.DockHeight = new GridLength((dockManager.ActualHeight / 2.0));

        }

        /// <summary>
        /// Runs after closing is confirmed. The widget window is closed before the save and the
        /// widget list is saved along with the devices. A window closed during construction, or
        /// a device list that failed to load, saves nothing.
        /// </summary>
        private void MW_closed(object sender, EventArgs e)
        {
            if (myScadaWindow == null) return;
            myScadaWindow.Close();
            if (!list_load_failed) SaveData(listfilename);
            
        }

        /// <summary>
        /// Asks for confirmation only when polling is on or any device is downloading an archive,
        /// naming which of the two is active; answering No cancels the close. With neither active
        /// the window closes without asking.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            bool archiv_dev_is_read = false;
            foreach (DevProps DP in MainDevList)
                if (DP.arc_is_reading) archiv_dev_is_read = true;


            string str1 = "";
            if (survey_is_on) str1 += "Включен опрос приборов. ";
            if (archiv_dev_is_read) str1 += "Идет процесс скачивания архивов. ";
            if (survey_is_on | archiv_dev_is_read)
                if (MessageBox.Show(str1 + "Вы уверены, что хотите завершить работу приложения?", "Внимание!", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }

        }

        /// <summary>
        /// ActualWidth has a value only after layout, so the side group is widened here rather than
        /// in the constructor when devices were loaded.
        /// </summary>
        private void MainWindow_loaded(object sender, RoutedEventArgs e)
        {
            if (MainDevList.Count > 0) layoutAnchorablePaneGroup_1.DockWidth = new GridLength((dockManager.ActualWidth / 2.0));
        }

        /// <summary>
        /// Detaches each device's table and chart layout from the two side panes, then empties the
        /// list; layouts docked in MainPane are not touched.
        /// </summary>
        public static void ResetAll()
        {
            foreach (DevProps DP in MainDevList)
            {
                if (lapg_tables.Children.Contains(DP.table_layout)) lapg_tables.Children.Remove(DP.table_layout);
                if (lapg_charts.Children.Contains(DP.chart_layout)) lapg_charts.Children.Remove(DP.chart_layout);
            }

            MainDevList.Clear();


            
        }
        private void SaveAllAndExit(object sender, RoutedEventArgs e)
        {
            // Only calls Close; nothing is saved directly here.
            this.Close();
        }

        /// <summary>
        /// After the add dialog, the side group is widened to half the dock width only when the
        /// list then holds exactly one device.
        /// </summary>
        private void Add_dev_click(object sender, RoutedEventArgs e)
        {
            AddDevWindow wnd = new AddDevWindow();
            wnd.ShowDialog();
            if (MainDevList.Count == 1) layoutAnchorablePaneGroup_1.DockWidth = new GridLength(dockManager.ActualWidth / 2.0);// расширение ширины

        }

        private void menu_item_survey_Click(object sender, RoutedEventArgs e)
        {
            // The new check state comes from survey_is_on, which survey_on and survey_off keep up
            // to date.
            survey_check_box.IsChecked = !survey_is_on;  // переключение подменю опроса сетей
        }

        /// <summary>
        /// Switches the toolbar icon, tooltip and menu item to the stop state using the pack URI of
        /// a resource in the mn2 assembly, and starts polling on every device in the list.
        /// </summary>
        private void survey_on(object sender, RoutedEventArgs e)
        {
            survey_is_on = true;
            BitmapImage icon = new BitmapImage();
            icon.BeginInit();
            icon.UriSource = new Uri(@"/mn2;component/Resources/survey_stop.png", UriKind.Relative);
            icon.EndInit();
            image_survey.Source = icon;
            image_survey.ToolTip = "Остановить опрос приборов";
            menu_image_survey.Source = icon;
            menu_item_survey.Header = "Остановить опрос приборов";
            
            

            foreach (DevProps DP in MainDevList)
            {
                DP.StartAsking();
            }


        }
        /// <summary>
        /// The reverse of survey_on: restores the start icon and texts and stops polling on every
        /// device.
        /// </summary>
        private void survey_off(object sender, RoutedEventArgs e)
        {
            survey_is_on = false;
            BitmapImage icon = new BitmapImage();
            icon.BeginInit();
            icon.UriSource = new Uri(@"/mn2;component/Resources/survey_start.png", UriKind.Relative);
            icon.EndInit();
            image_survey.Source = icon;
            image_survey.ToolTip = "Включить опрос приборов";
            menu_image_survey.Source = icon;
            menu_item_survey.Header = "Включить опрос приборов";
            foreach (DevProps DP in MainDevList)
            {
                DP.StopAsking();
            }

        }
        
        /// <summary>
        /// Puts the device browser back into MainPane if close_all_windows removed it, and
        /// activates it when it is visible.
        /// </summary>
        private void DevBr_show(object sender, RoutedEventArgs e)
        {

             if (DevBrowserDocument != null)
             {

                 if (!MainPane.Children.Contains(DevBrowserDocument))
                 {
                     MainPane.Children.Add(DevBrowserDocument);

                 }

                 if (DevBrowserDocument.IsVisible) DevBrowserDocument.IsActive = true;
             }
        }


        /// <summary>
        /// For each newly selected device row, its table and chart tabs are selected unless already
        /// active, bringing that device's panes to the front. Items are cast to DevProps, so the
        /// grid has to hold only devices.
        /// </summary>
        private void main_list_sel_change(object sender, SelectionChangedEventArgs e)
        {
            foreach (DevProps DP in e.AddedItems)
            {
                if (DP.table_layout != null)
                {
                    if (!DP.table_layout.IsActive) DP.table_layout.IsSelected = true;
                }
                if (DP.chart_layout != null)
                {
                    if (!DP.chart_layout.IsActive) DP.chart_layout.IsSelected = true;
                }


            }

        }

        
        /// <summary>
        /// Moves every device's chart layout out of MainPane back into lapg_charts, shows any
        /// hidden one, and activates it. The pane itself is re-added inside the loop, so with an
        /// empty device list nothing happens, not even that.
        /// </summary>
        private void charts_show(object sender, RoutedEventArgs e)
        {
            
            foreach (DevProps DP in MainDevList)
            {
                if (!layoutAnchorablePaneGroup_1.Children.Contains(lapg_charts))
                {
                    layoutAnchorablePaneGroup_1.Children.Add(lapg_charts);
                }
                if (MainPane.Children.Contains(DP.chart_layout))
                {
                    MainPane.Children.Remove(DP.chart_layout);
                    if (DP.chart_layout.IsHidden) DP.chart_layout.Show();
                }
                if (!lapg_charts.Children.Contains(DP.chart_layout)) lapg_charts.Children.Add(DP.chart_layout);
                if (DP.chart_layout.IsHidden) DP.chart_layout.Show();
                
                DP.chart_layout.IsActive = true;

            }
        }
        /// <summary>
        /// The table counterpart of charts_show: table layouts are returned from MainPane to
        /// lapg_tables, shown and activated, and an empty list again leaves everything unchanged.
        /// </summary>
        private void tables_show(object sender, RoutedEventArgs e)
        {
            foreach (DevProps DP in MainDevList)
            {
                if (!layoutAnchorablePaneGroup_1.Children.Contains(lapg_tables))
                {
                    layoutAnchorablePaneGroup_1.Children.Add(lapg_tables);
                }
                if (MainPane.Children.Contains(DP.table_layout))
                {
                    MainPane.Children.Remove(DP.table_layout);
                    if (DP.table_layout.IsHidden) DP.table_layout.Show();
                }
                if (!lapg_tables.Children.Contains(DP.table_layout)) lapg_tables.Children.Add(DP.table_layout);
                if (DP.table_layout.IsHidden) DP.table_layout.Show();

                DP.table_layout.IsActive = true;

            }
        }

    }
}
