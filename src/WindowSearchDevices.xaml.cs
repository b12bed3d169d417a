/*
 * Scans serial ports and IP endpoints for devices by asking each address from 1 to 255 a
 * three-step series of questions, lists the units that answer, and adds the ones the user keeps
 * checked to MainWindow.MainDevList. button1_Click resets each checked ComProps or IP_Props entry
 * and sends its first request. DataReceaved and IP_DataReceaved then take each reply, advance that
 * entry's step counters, send the next question, and move on to the next address once the current
 * one closes. After every click and every reply, ShowSearchAdr updates the progress display and
 * calls StopSearch once all checked entries have ended. All scan state lives in the entries'
 * public fields, which only the click handler and the two reply handlers change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MDSerialTypeLib;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace mn2
{
  public partial class WindowSearchDevices : Window
  {
    /// <summary>
    /// These lists are static, so they outlive the window. The constructor clears the found devices
    /// and rebuilds the COM port list; the IP list and its check marks stay between openings.
    /// </summary>
    public static ObservableCollection<SearchDevProps> SearchDevPropList = new ObservableCollection<SearchDevProps>();
    public static ObservableCollection<ComProps> SearchComPortList = new ObservableCollection<ComProps>();
    public static ObservableCollection<IP_Props> Search_IP_List = new ObservableCollection<IP_Props>();
    /// <summary>
    /// Read from MainWindow once, when this class is first initialized; every request sent and
    /// every reply read in this window goes through this reference.
    /// </summary>
    static IMDSerial md_serial = MainWindow.md_serial;

    /// <summary>
    /// Set by button1_Click and cleared by StopSearch. The reply handlers send a request for the
    /// next address only while it is true, so clearing it lets replies already in flight finish
    /// without starting new addresses.
    /// </summary>
    bool search_is_start = false;

    private delegate void UpdateGridDelegate();

    public WindowSearchDevices()
    {
      InitializeComponent();
      button1.Content = Properties.Resources.StartSearchString;
      SearchDevPropList.Clear();
      refr_port_names();
    }

    /// <summary>
    /// GetPorts fills a 255-entry table, and a 1 at index i adds COM(i+1), checked, with speed
    /// index 3. For example, port_met[2] == 1 adds COM3. Entries made before are dropped, so
    /// earlier check marks and speed choices are lost.
    /// </summary>
    private void refr_port_names()
    {
      SearchComPortList.Clear();
      byte[] port_met = new byte[255];
      md_serial.GetPorts(port_met);

      for (int i = 0; i < 255; i++)
      {
        if (port_met[i] == 1)
            SearchComPortList.Add(new ComProps((byte)(i+1), true, 3));
      }
    }

    /// <summary>
    /// Starting locks the input controls, empties the found list, resets each checked entry to
    /// address 1 and sends its first request. Stopping unlocks the controls. ShowSearchAdr runs
    /// either way, so a start with nothing checked stops at once, because zero ended entries equals
    /// zero checked ones.
    /// </summary>
    private void button1_Click(object sender, RoutedEventArgs e)
    {
      if (!search_is_start)
      {

        button2.IsEnabled = false;
        button3.IsEnabled = false;
        button5.IsEnabled = false;
        textBox1.IsEnabled = false;
        textBox2.IsEnabled = false;
        textBox3.IsEnabled = false;
        textBox4.IsEnabled = false;
        textBox5.IsEnabled = false;
        listBox1.IsEnabled = false;

        SearchDevPropList.Clear();
        button1.Content = Properties.Resources.StopSearchString;
        search_is_start = true;

        foreach (ComProps x in SearchComPortList)
        {
          if (x.IsChecked)
          {
            // Must run before the send, because it puts dev_search_adr back to 1 and
            // dev_search_prot back to 0, and the request below reads both.
            x.StartSearch_init();
            // This is the first question in the sequence. The reply handlers send the 319 request
            // and then the 305 request (13 values) to the same address once this one is answered.
            md_serial.Send2PortD_COM(x.dev_search_adr,
                                      3,
                                      304,
                                      1,
                                      x.dev_search_prot,
                                      x.ComNum,
                                      Const.com_speed_mas[x.Speed_idx],
                                      (ushort)REQ_ID.SEARCH_DEVS);
          }
        }
        foreach (IP_Props x in Search_IP_List)
        {
          if (x.IsChecked)
          {
            x.StartSearch_init();
            // IP requests pass 0 where the COM path passes dev_search_prot, and IP_Props has no
            // protocol field, so an IP entry never alternates protocol.
            md_serial.Send2_IP_D(x.dev_search_adr, 3, 304, 1,0, x.i32adr, x.port, (ushort)REQ_ID.SEARCH_DEVS);
          }
        }

      }
      else
      {
        StopSearch();
      }
      ShowSearchAdr();
    }

    /// <summary>
    /// Shows the lowest address still being asked among checked entries, on the progress bar and as
    /// text. For example, a COM entry at 40 and an IP entry at 17 show 17 followed by its Byte2Hex
    /// form. With nothing checked, min_adr stays 255. Ended entries still count toward the minimum,
    /// because their dev_search_adr is left where it stopped.
    /// </summary>
    private void ShowSearchAdr()
    {
      byte min_adr = 255;
      int com_ended = 0;
      int com_checked = 0;
      int ip_checked = 0;
      int ip_ended;

      foreach (ComProps x in SearchComPortList)
      {
        if (x.IsChecked && x.dev_search_is_ended)
          com_ended++;
        if (x.IsChecked)
        {
          if (x.dev_search_adr < min_adr)
            min_adr = x.dev_search_adr;
          com_checked++;
        }
      }
      ip_ended = 0;
      foreach (IP_Props x in Search_IP_List)
      {
        if (x.IsChecked && x.dev_search_is_ended)
          ip_ended++;
        if (x.IsChecked)
        {
          if (x.dev_search_adr < min_adr)
            min_adr = x.dev_search_adr;
          if (x.IsChecked)
            ip_checked++;
        }
      }
      // Stops only when the ended count matches the checked count on both lists. Unchecking an
      // entry during a scan changes the checked count too.
      if ((com_ended == com_checked) && (ip_ended == ip_checked))
      {
        StopSearch();
      }
      progressBar1.Value = min_adr;
      textBlock1.Text = min_adr.ToString() + " (0x" + MyCommonFunc.Byte2Hex(min_adr) + "h)";
    }

    /// <summary>
    /// Unlocks the controls and clears the flag only. It sends nothing and leaves each entry's
    /// state as it is, so the next start relies on StartSearch_init.
    /// </summary>
    private void StopSearch()
    {
      textBox1.IsEnabled = true;
      textBox2.IsEnabled = true;
      textBox3.IsEnabled = true;
      textBox4.IsEnabled = true;
      textBox5.IsEnabled = true;
      listBox1.IsEnabled = true;
      button2.IsEnabled = true;
      button3.IsEnabled = true;
      button5.IsEnabled = true;
      button1.Content = Properties.Resources.StartSearchString;
      search_is_start = false;
    }
    //*********************************************************************************
    public void IP_DataReceaved(UInt16 result, byte len, UInt32 ip_adr, UInt16 port_num)
    {
      foreach (IP_Props x in Search_IP_List)
      {
        if ((x.i32adr == ip_adr) && (x.port == port_num))
        {
          if (result == 0)
          {
            Byte dev_adr;
            Byte mb_function;
            UInt16 reg_adr;
            Int16[] md_get_temp = new Int16[len];
            // Fills md_get_temp with len values; the array is sized from the reply length.
            md_serial.GetDataD_IP(out dev_adr, out mb_function, out reg_adr, len, md_get_temp, ip_adr, port_num);
            // succ_ask_step tells which question this reply answers: 0 is the channel count, 1 is
            // the archive marker, and 2 is the 13-value name. A reply whose length differs from
            // what was asked sets the step to 3, which closes the address below.
            switch (x.succ_ask_step)
            {
              case 0:
                if (len == 1)
                {
                  x.dev_search_chans = md_get_temp[0];
                  x.succ_ask_step++;
                  // Asks the second question only after the channel count is stored, so the steps
                  // always run in order for one address.
                  md_serial.Send2_IP_D(x.dev_search_adr, 3, 319, 1, 0, x.i32adr, x.port, (ushort)REQ_ID.SEARCH_DEVS);
                }
                else
                  x.succ_ask_step = 3;
                break;

              case 1:
                if (len == 1)
                {
                  // Maps the marker to the archive kind that cur_arc2str shows: 1 for the file
                  // marker, 2 for the window marker, and 0 for anything else.
                  if (md_get_temp[0] == Const.file_arc_mark_const)     // PR_file
                    x.dev_search_arc = 1;      // find bufer in ememory - in file
                  else if (md_get_temp[0] == Const.window_arc_mark_const)     // PR_window
                    x.dev_search_arc = 2;
                  else
                    x.dev_search_arc = 0;
                  x.succ_ask_step++;
                  md_serial.Send2_IP_D(x.dev_search_adr, 3, 305, 13, 0, x.i32adr, x.port, (ushort)REQ_ID.SEARCH_DEVS);
                }
                else
                  x.succ_ask_step = 3;
                break;

              case 2:
                if (len == 13)
                {
                  // наименование прибора
                  System.Text.Encoding win1251 =
                  System.Text.Encoding.GetEncoding(1251);
                  Byte[] temp_byte_arr = new Byte[13 * 2];
                  String TResult;

                  // Each 16-bit value carries two bytes, low byte first. A value of 0x4142 gives
                  // 0x42 and then 0x41. The >> 8 on a negative Int16 shifts in sign bits, but the
                  // cast to Byte keeps only the low 8 bits.
                  for (int j = 0; j < 13; j++)
                  {
                    int small_byte = md_get_temp[j] & 0xFF;
                    int big_byte = md_get_temp[j] >> 8;
                    temp_byte_arr[j * 2] = (Byte)small_byte;
                    temp_byte_arr[j * 2 + 1] = (Byte)big_byte;
                  }

                  // The 26 bytes are decoded as code page 1251 and every NUL is then removed, so
                  // text after a zero value is kept and joined onto the text before it.
                  TResult = win1251.GetString(temp_byte_arr);
                  TResult = TResult.Replace("\0", String.Empty);
                  x.dev_searchname = TResult;
                  x.succ_ask_step++;
                }
                else
                  x.succ_ask_step = 3;
                break;
            }
          }
          else
          {
            // A CRC error or timeout ends this entry's whole scan at whatever address it reached.
            // The break leaves the loop before the closing block, so nothing is listed for that
            // address. Any other error closes just this address below.
            if ((result == 13) || (result == 15))  // 13 - crc, 15 - timeout
            {
              x.dev_search_is_ended = true;
              break;
            }
            x.fail_ask_step++;
          }
          // An IP address closes on its first failure or once step 3 is reached. It is listed as
          // found if at least one question was answered: a channel count followed by an error
          // still lists it. The archive, channel and name fields are not reset between addresses,
          // so they keep the last values set.
          if ((x.fail_ask_step > 0) || (x.succ_ask_step >= 3))
          {
            if (x.succ_ask_step > 0)
            {
              SearchDevPropList.Add(new SearchDevProps(x.dev_searchname, x.dev_search_adr, x.dev_search_chans, 0, x.dev_search_arc, true, 1, 1, 1, x.i32adr, x.port));
            }
            x.succ_ask_step = 0;
            x.fail_ask_step = 0;

            if (search_is_start)
            {
              // Addresses run from 1 to 255. At 255 the entry is marked ended instead of letting
              // the byte wrap to 0.
              if (x.dev_search_adr < 255)
              {
                x.dev_search_adr++;
                md_serial.Send2_IP_D(x.dev_search_adr, 3, 304, 1, 0, x.i32adr, x.port, (ushort)REQ_ID.SEARCH_DEVS);
              }
              else
                x.dev_search_is_ended = true;
            }
          }
        }
      }
        ShowSearchAdr();
    }
    //*********************************************************************************
    public void DataReceaved(UInt16 result, byte len, byte com_p)
    {
      foreach (ComProps x in SearchComPortList)
      {
        if (x.ComNum == com_p)
        {
          if (result == 0)
          {
            Byte dev_adr;
            Byte mb_function;
            UInt16 reg_adr;
            Int16[] md_get_temp = new Int16[len];
            md_serial.GetDataD_COM(out dev_adr, out mb_function, out reg_adr, len, md_get_temp, com_p);
            switch (x.succ_ask_step)
            {
              case 0:
                if (len == 1)
                {
                  x.dev_search_chans = md_get_temp[0];
                  x.succ_ask_step++;
                  md_serial.Send2PortD_COM(x.dev_search_adr, 3, 319, 1, x.dev_search_prot, com_p, Const.com_speed_mas[x.Speed_idx], (ushort)REQ_ID.SEARCH_DEVS);
                }
                else
                  x.succ_ask_step = 3;
                break;
              
              case 1:
                if (len == 1)
                {
                  if (md_get_temp[0] == Const.file_arc_mark_const)     // PR_file
                    x.dev_search_arc = 1;      // find bufer in ememory - in file
                  else if (md_get_temp[0] == Const.window_arc_mark_const)     // PR_window
                    x.dev_search_arc = 2;
                  else
                    x.dev_search_arc = 0;
                  x.succ_ask_step++;
                  md_serial.Send2PortD_COM(x.dev_search_adr, 3, 305, 13, x.dev_search_prot, com_p, Const.com_speed_mas[x.Speed_idx], (ushort)REQ_ID.SEARCH_DEVS);
                }
                else
                  x.succ_ask_step = 3;
                break;

              case 2:
                if (len == 13)
                {
                  // наименование прибора
                  System.Text.Encoding win1251 =
                  System.Text.Encoding.GetEncoding(1251);
                  Byte[] temp_byte_arr = new Byte[13 * 2];
                  String TResult;
                  // Once a zero value is met, that value and every later byte are zeroed. The name
                  // therefore ends at the first zero value: values A, 0, B give only A's two
                  // characters.
                  bool NullTerm = false;

                  for (int j = 0; j < 13; j++)
                  {
                    int small_byte = md_get_temp[j] & 0xFF;
                    int big_byte = md_get_temp[j] >> 8;
                    if(md_get_temp[j] == 0)
                    {
                      NullTerm = true;
                    }
                    if(!NullTerm) // Такими костылями обрубаем строку
                         // ибо string.Length не возвращает реальной длины строки до нулевого байта
                    {
                        temp_byte_arr[j * 2] = (Byte)small_byte;
                        temp_byte_arr[j * 2 + 1] = (Byte)big_byte;
                    }
                    else
                    {
                        temp_byte_arr[j * 2] = 0x00;
                        temp_byte_arr[j * 2 + 1] = 0x00;
                    }
                }

                  TResult = win1251.GetString(temp_byte_arr);
                  TResult = TResult.Replace("\0", String.Empty);
                  x.dev_searchname = TResult;
                  x.succ_ask_step++;
                }
                else
                  x.succ_ask_step = 3;
                break;
            }
          }
          else
          {
            // The flip persists. After one failure and then a success, later addresses keep using
            // the other protocol and the found unit is stored with it. After two failures the
            // protocol is back where it started.
            if (x.dev_search_prot == 0)
              x.dev_search_prot = 1;
            else
              x.dev_search_prot = 0;
            // Only the first failure re-sends, asking again the question of the current
            // succ_ask_step. The second failure leaves fail_ask_step at 2, which closes this
            // address below.
            if (x.fail_ask_step == 0)
              md_serial.Send2PortD_COM(x.dev_search_adr, 3, (ushort)(x.succ_ask_step == 0 ? 304 : x.succ_ask_step == 1 ? 319 : 305),
                                       (short)(x.succ_ask_step == 2 ? 13 : 1), x.dev_search_prot, com_p, Const.com_speed_mas[x.Speed_idx], (ushort)REQ_ID.SEARCH_DEVS);
            // Not reset by a successful reply. Once an address has used its retry, the next
            // failure at any step closes it without resending.
            x.fail_ask_step++;
          }
          // Closes after two failures instead of one, because the first failure was spent on the
          // resend above.
          if ((x.fail_ask_step > 1) || (x.succ_ask_step >= 3))
          {
            if (x.succ_ask_step > 0)
            {
                // COM finds are listed with type 0, the port number and the speed index, with 0
                // for the IP address and port.
                SearchDevPropList.Add(new SearchDevProps(x.dev_searchname, x.dev_search_adr, x.dev_search_chans, x.dev_search_prot, x.dev_search_arc, true, 0, com_p, x.Speed_idx, 0, 0));
            }
            x.succ_ask_step = 0;
            x.fail_ask_step = 0;

            if (search_is_start)
            {
              if (x.dev_search_adr < 255)
              {
                x.dev_search_adr++;
                md_serial.Send2PortD_COM(x.dev_search_adr, 3, 304, 1, x.dev_search_prot, com_p, Const.com_speed_mas[x.Speed_idx], (ushort)REQ_ID.SEARCH_DEVS);
              }
              else
                x.dev_search_is_ended = true;
            }
          }
        }
      }
      ShowSearchAdr();
    }





    /// <summary>
    /// A found unit matches an existing one of its type and address, on the same COM number for
    /// type 0, or on the same IP and port for type 1. A match is never added a second time.
    /// </summary>
    private void button2_Click(object sender, RoutedEventArgs e)
    {
      // Only finds with add_check set are used. MainDevList is walked again for each find, after
      // earlier adds, so a second find matching one just added is also treated as identical.
      foreach (SearchDevProps x in SearchDevPropList)
      {
        if (x.add_check)
        {
          Boolean isIdentical = false;

          foreach (DevProps dev in MainWindow.MainDevList)
              {
                  if ((x.type == dev.type) && (x.adress == dev.adress) &&
                      (((x.type == 0) && (x.com_num == dev.com_num)) ||
                      ((x.type == 1) && (x.IP_address == dev.IP_address) && (x.IP_port == dev.IP_port))))
                   {
                     // With equal channel counts, the existing device takes every search field,
                     // including a new picture built from the find's ModelName. With different
                     // counts it is left untouched and a warning is shown. In both cases the find
                     // is not added.
                     if ((dev.channels != x.channels) )
                       {
                         MessageBox.Show("При поиске найден идентичный существующему прибор,\nно с другим количеством каналов.\nНайденный прибор добавлен не будет.",
                       "Внимание!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                       }
                     else
                       {
                          dev.channels = x.channels;
                          dev.protocol = x.protocol;
                          dev.archive = x.archive;
                          dev.type = x.type;
                          dev.com_num = x.com_num;
                          dev.com_speed_id = x.com_speed_id;
                          dev.IP_address = x.IP_address;
                          dev.IP_port = x.IP_port;
                          dev.ModelName = x.ModelName;
                          dev.image = new System.Windows.Media.Imaging.BitmapImage(new Uri(MyCommonFunc.ModelName2picuri(x.ModelName), UriKind.RelativeOrAbsolute));
                       }
                     isIdentical = true;
                   }
                }
              if (!isIdentical)
              {
                // The per-channel arrays are sized by the find's channel count. They start at 0,
                // except the emiss, avg and max arrays, which start at 2. Each channel gets three
                // colours from a single RandomColor.
                int chans;
                chans = x.channels;
                uint[] curr_color_arr = new uint[chans];
                uint[] avg_color_arr = new uint[chans];
                uint[] max_color_arr = new uint[chans];
                int[] Tmin_arr = new int[chans];
                int[] Tmax_arr = new int[chans];
                int[] U_arr = new int[chans];
                int[] emiss_arr = new int[chans];
                int[] avg_arr = new int[chans];
                int[] max_arr = new int[chans];
                float[] curr_arr = new float[chans];

                RandomColor randomColor = new RandomColor();

                for (int i = 0; i < chans; i++)
                {
                  Tmin_arr[i] = 0;
                  Tmax_arr[i] = 0;
                  U_arr[i] = 0;
                  emiss_arr[i] = 2;
                  avg_arr[i] = 2;
                  max_arr[i] = 2;
                  curr_color_arr[i] = MyCommonFunc.Color2ui32(randomColor.NextColor());
                  avg_color_arr[i] = MyCommonFunc.Color2ui32(randomColor.NextColor());
                  max_color_arr[i] = MyCommonFunc.Color2ui32(randomColor.NextColor());
                  curr_arr[i] = 0;
                }
                DevProps DEV = new DevProps(x.ModelName,
                            x.adress,
                            x.channels,
                            x.protocol,
                            x.archive,
                            true,
                            x.type,
                            x.com_num,
                            x.com_speed_id,
                            x.IP_address,
                            x.IP_port,
                            new System.Windows.Media.Imaging.BitmapImage(new Uri(MyCommonFunc.ModelName2picuri(x.ModelName), UriKind.RelativeOrAbsolute)),
                            MyCommonFunc.ModelName2devtype(x.ModelName),
                            0,
                            curr_color_arr,
                            avg_color_arr,
                            max_color_arr,

                            Tmin_arr,
                            Tmax_arr,
                            U_arr,
                            curr_arr,
                            emiss_arr,
                            avg_arr,
                            max_arr);
                // VAC_FLOAT devices get measurement unit 8 and all others get 0. MeasUnits uses
                // this value as an index into Const.meas_arr_str.
                if (DEV.dev_type == DEV_TYPE.VAC_FLOAT)
                {
                    DEV.meas_units = 8;
                }
                else
                    DEV.meas_units = 0;
                MainWindow.MainDevList.Add(DEV);
              }
        }
      }
      // Saves the list and closes even when nothing was added or changed.
      MainWindow.SaveData(MainWindow.listfilename);
      Close();
    }

   

    private void button3_Click(object sender, RoutedEventArgs e)
    {

      Close();
    }

    /// <summary>
    /// Rejects any typed input that is not exactly one digit. Text entered by other means is left
    /// to the TextChanged handlers.
    /// </summary>
    private void DigitTextBoxPreview(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      Regex regex = new Regex("^[0-9]$");
      Match match = regex.Match(e.Text);
      if (!match.Success) e.Handled = true;
    }

    /// <summary>
    /// Keeps the port within 1..65535. An empty box becomes 1, and pasted text that does not parse
    /// becomes 65535. Setting Text here raises TextChanged again, which stops once the value needs
    /// no change.
    /// </summary>
    private void Box2TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox text_box = sender as TextBox;
      UInt32 port;
      if (text_box.Text.Length == 0)
        text_box.Text = "1";
      else
      {
        // Text above the UInt32 range fails TryParse and is clamped to 65535, the same as a parsed
        // value above 65535.
        if (!UInt32.TryParse(text_box.Text, out port) || port > 65535)
          text_box.Text = "65535";
        else if (port == 0)
          text_box.Text = "1";
      }
    }
    /// <summary>
    /// Keeps an address octet within 0..255. An empty box becomes 1, and pasted text that does not
    /// parse becomes 255.
    /// </summary>
    private void Box1TextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox text_box = sender as TextBox;
      UInt16 octet;
      if (text_box.Text.Length == 0)
        text_box.Text = "1";
      else
      {
        if (!UInt16.TryParse(text_box.Text, out octet) || octet > 255)
          text_box.Text = "255";
      }
    }

    /// <summary>
    /// Rebuilds the COM list, which loses the current check marks and speed choices.
    /// </summary>
    private void button4_Click(object sender, RoutedEventArgs e)
    {
      refr_port_names();
    }

   

    /// <summary>
    /// A new entry is a duplicate only if all four octets and the port match an existing one. New
    /// entries start checked and keep default scan state until a scan resets them.
    /// </summary>
    private void button5_Click(object sender, RoutedEventArgs e)   //add static ip
    {
      bool exist_in_list = false;
      foreach(var ip in Search_IP_List)
      {
        if ((byte.Parse(textBox1.Text) == ip.adr1) &&
             (byte.Parse(textBox2.Text) == ip.adr2) &&
             (byte.Parse(textBox3.Text) == ip.adr3) &&
             (byte.Parse(textBox4.Text) == ip.adr4) &&
             (UInt16.Parse(textBox5.Text) == ip.port)
             )
        {
          exist_in_list = true;
          break;
        }
      }
      if(!exist_in_list)
      {
      Search_IP_List.Add(new IP_Props(Byte.Parse(textBox1.Text),
                                                Byte.Parse(textBox2.Text),
                                                Byte.Parse(textBox3.Text),
                                                Byte.Parse(textBox4.Text),
                                                UInt16.Parse(textBox5.Text),
                                                true));
      }
      else
        MessageBox.Show("Нельзя добавить данный вариант, т.к. он уже присутствует в списке.",
                       "Внимание!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
    }

    /// <summary>
    /// Removes the selected item of the ListBox the context menu was opened on. With no selection,
    /// Remove gets null, finds nothing and the list is unchanged.
    /// </summary>
    private void list_IP_delete(object sender, RoutedEventArgs e)
    {
      ListBox parent = (ListBox)IP_list_context_menu.PlacementTarget;
      IP_Props element = (IP_Props)parent.SelectedItem;
      Search_IP_List.Remove(element);

    }
    
    #region Множественное выделение строк DataGrid
    /// <summary>
    /// On mouse down over a cell that is not read-only and not being edited, focuses the cell. It
    /// then selects the cell, or its row when the grid selects full rows, and adds to any current
    /// selection without clearing it.
    /// </summary>
    private void DataGridCell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
            DataGridCell cell = sender as DataGridCell;
            if((cell != null) && (!cell.IsEditing) && (!cell.IsReadOnly))
            {
              if(!cell.IsFocused)
              {
                cell.Focus();
              }
              DataGrid datagrid = FindVisualParent<DataGrid>(cell);
              if (datagrid != null)
              {
                if(datagrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                  if(!cell.IsSelected) cell.IsSelected = true;
                }
                else
                {
                  DataGridRow row = FindVisualParent<DataGridRow>(cell);
                  if(row != null && !row.IsSelected)
                  {
                    row.IsSelected = true;
                  }
                }
              }
            }
        }
        /// <summary>
        /// Starts at element itself and walks up the visual tree. It returns null when no ancestor
        /// is a T or when a parent is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T: UIElement
        {
          UIElement parent = element;
          while(parent != null)
          {
            T correctlyTyped = parent as T;
            if(correctlyTyped != null)
            {
              return correctlyTyped;
            }
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent) as UIElement;
          }
          return null;
        }
    #endregion
  }


  //***************************************************
  public class ComProps
  {
    /// <summary>
    /// The public fields are the scan state the COM reply handler reads and advances. succ_ask_step
    /// counts answered questions and closes the address at 3. fail_ask_step counts failed replies
    /// at the current address. dev_search_prot is the protocol being tried.
    /// </summary>
    private Byte comnum;
    private bool ischecked;
    private UInt16 speed_idx;
    public Byte fail_ask_step;
    public Byte succ_ask_step;
    public Byte dev_search_prot;
    public Byte dev_search_adr;
    public Byte dev_search_arc;
    public Int16 dev_search_chans;
    public String dev_searchname;

    public bool dev_search_is_ended;

    /// <summary>
    /// Starts at address 1 with protocol 0, the same values StartSearch_init sets.
    /// </summary>
    public ComProps(Byte _comnum, bool _ischecked, UInt16 _speed_idx)
    {
      fail_ask_step = 0;
      succ_ask_step = 0;
      dev_search_prot = 0;
      dev_search_adr = 1;
      dev_search_arc = 0;
      dev_search_chans = 0;
      dev_searchname = "";

      comnum = _comnum; ischecked = _ischecked; speed_idx = _speed_idx;
      dev_search_is_ended = false;
    }
    /// <summary>
    /// Display text such as " COM3"; the setter ignores assignments.
    /// </summary>
    public String ComNumStr
    {
      get { return " COM" + comnum.ToString(); }
      set { }
    }

    public Byte ComNum
    {
      get { return comnum; }
      set { comnum = value; }
    }


    public bool IsChecked
    {
      get { return ischecked; }
      set { ischecked = value; }
    }

    /// <summary>
    /// Index into Const.com_speed_mas, used for every request on this port and stored with each
    /// find.
    /// </summary>
    public UInt16 Speed_idx
    {
      get { return speed_idx; }
      set { speed_idx = value; }
    }
    /// <summary>
    /// Resets all scan state, including the protocol, so a flip left from an earlier scan does not
    /// carry into the next one.
    /// </summary>
    public void StartSearch_init()
    {
      fail_ask_step = 0;
      succ_ask_step = 0;
      dev_search_prot = 0;
      dev_search_adr = 1;
      dev_search_arc = 0;
      dev_search_chans = 0;
      dev_searchname = "";
      dev_search_is_ended = false;
    }
  }
  public class IP_Props
  {
    /// <summary>
    /// The four octets and the port identify the entry, both for duplicate checks when adding and
    /// for matching replies.
    /// </summary>
    public byte adr1;
    public byte adr2;
    public byte adr3;
    public byte adr4;
    private bool ischecked;
    public UInt16 port;
    
    public Byte fail_ask_step;
    public Byte succ_ask_step;
    public Byte dev_search_adr;
    public Byte dev_search_arc;
    public Int16 dev_search_chans;
    public String dev_searchname;

    public bool dev_search_is_ended;

    /// <summary>
    /// The same reset as ComProps.StartSearch_init, minus the protocol, which IP entries do not
    /// keep.
    /// </summary>
    public void StartSearch_init()
    {
      fail_ask_step = 0;
      succ_ask_step = 0;

      dev_search_is_ended = false;
      dev_search_adr = 1;
      dev_search_arc = 0;
      dev_search_chans = 0;
      dev_searchname = "";
    }

    public IP_Props(byte _adr1, byte _adr2, byte _adr3, byte _adr4, UInt16 _port, bool _ischecked)
    {
      adr1 = _adr1; adr2 = _adr2; adr3 = _adr3; adr4 = _adr4;
      port = _port;
      ischecked = _ischecked;
      
      fail_ask_step = 0;
      succ_ask_step = 0;

      dev_search_is_ended = false;
      dev_search_adr = 1;
      dev_search_arc = 0;
      dev_search_chans = 0;
      dev_searchname = "";
    }
    ////////////////////
    public UInt32 i32adr
    {
      // Recomputed from the octets on every read; assignments are ignored.
      get { return MyCommonFunc.IPs_to_UInt32(adr1, adr2, adr3, adr4); }
      set { }
    }
    public String IPNumStr
    {
      get { return adr1.ToString() + "." + adr2.ToString() + "." + adr3.ToString() + "." + adr4.ToString(); }
      set {}
    }
    public String PortStr
    {
        get { return ": " + port.ToString(); }
        set { }
    }
    public bool IsChecked
    {
      get { return ischecked; }
      set { ischecked = value; }
    }
  }

  //***************************************************
  [Serializable]
  public class SearchDevProps : DevPropsSimple, INotifyPropertyChanged
  {
    /// <summary>
    /// Leaves add_check false and cur_status 0, which Status_str shows as the last text.
    /// </summary>
    public SearchDevProps()
    {
    }

    /// <summary>
    /// Callers pass type 0 for COM finds, with com_num and com_speed_id, and type 1 for IP finds,
    /// with IP_address and IP_port. cur_status 2 and add_check true make each find start stopped
    /// and preselected for adding.
    /// </summary>
    public SearchDevProps(String _model, Byte _adress, Int16 _chans, Byte _prot, Byte _arc,
      Boolean _asking, Byte _type, Byte _com_num, int _com_speed_id,
      UInt32 _IP_address, UInt16 _IP_port)
    {
      modelname = _model; adress = _adress; channels = _chans; protocol = _prot;
      archive = _arc;
      asking = _asking; type = _type;
      com_num = _com_num; com_speed_id = _com_speed_id;
      IP_address = _IP_address;
      IP_port = _IP_port;
      cur_status = 2;
      add_check = true;
    }

    public bool add_check { get; set; }

    /// <summary>
    /// Type 0 gives the COM port and speed lines. Any other type gives the IP address and port
    /// lines.
    /// </summary>
    public String add_data()
    {
      String tmp2;
      if (type == 0)
        tmp2 = "Порт:\t\tCOM" + com_num.ToString() +
                  "\nСкорость:\t" + Const.com_speed_mas[com_speed_id].ToString();
      else
        tmp2 = "IP:\t\t" + MyCommonFunc.UInt32_to_IPstr(IP_address) + "\nПорт:\t\t" + IP_port.ToString();
      return tmp2;
    }
    public String ToolTipData
    {
      get
      {
        String tmp2 = add_data();
        return "Имя:\t\t" + modelname +
                "\n" + tmp2 +
                "\nАдрес:\t\t" + Adress.ToString() +
                "\nКаналов:\t" + Channels.ToString() +
                "\nПротокол:\t" + cur_prot2str(protocol) +
                "\nАрхив:\t\t" + cur_arc2str(archive) +
                "\nСтатус:\t\t" + Status_str;
                
      }
      // Assigning ToolTipData writes modelname, not the tooltip text.
      set { modelname = value; }
    }

    Byte _cur_status;
    public Byte cur_status
    {
      get { return _cur_status; }
      // Raises change events only when the value differs, and only for ToolTipData and Status_str.
      // The other properties raise no notification.
      set 
               
                { 
                  if (value != _cur_status)
                    {
                      _cur_status = value;
                      OnPropertyChanged("ToolTipData"); OnPropertyChanged("Status_str");
                    }
          }
    }

    public String Status_str
    {
      get 
      { 
        // Maps 2, 1, 3 and 4 to their texts. 0 and any other value fall through to the last text.
        if (_cur_status == 2)
          return "Остановлен";
        else if (_cur_status == 1)
          return "Отвечает";
        else if (_cur_status == 3)
          return "Запрос данных";
        else if (_cur_status == 4)
          return "Остановлен (лимит ошибок)";
        return "Не отвечает";
      }
      set { }
      
    }
    
    //********  REALIZE INotifyPropertyChanged  *********
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    //*************************************************

    public Byte Adress
    {
      get { return adress; }
      set { adress = value; }
    }
    public Int16 Channels
    {
      get { return channels; }
      set { channels = value; }
    }
    public Byte Protocol
    {
      get { return protocol; }
      set { protocol = value; }
    }
    
    public String Protocol_str
    {
      get { return cur_prot2str(protocol); }
      set { protocol = protstr2byte(value); }
    }

    public Byte Archive
    {
      get { return archive; }
      set { archive = value; }
    }
    public Byte Type
    {
      get { return type; }
      set { type = value; }
    }

    public String Archive_str
    {
      get { return cur_arc2str(archive); }
      set { archive = arcstr2byte(value); }
    }

    public String MeasUnits
    {
      get { return Const.meas_arr_str[meas_units]; }
      set {  }
    }

    /// <summary>
    /// Maps 0, 1 and 3 to their resource strings. Any other value, including 2, gets the same
    /// string as 0.
    /// </summary>
    public String cur_prot2str(Byte prot)
    {
      if (prot == 0)
        return Properties.Resources.mb_ascii_str;
      else if (prot == 1)
        return Properties.Resources.mb_rtu_str;
      else if (prot == 3)
        return Properties.Resources.termodat_prot_str;
      else return Properties.Resources.mb_ascii_str;
    }

    public String cur_arc2str(Byte arc)
    {
      if (arc == 0)
        return Properties.Resources.table_arc_str;
      else if (arc == 1)
        return Properties.Resources.file_arc_str;
      else if (arc == 2)
        return Properties.Resources.window_arc_str;
      else return Properties.Resources.table_arc_str;
    }
    /// <summary>
    /// Only the two Modbus strings map back, to 0 and 1. Any other string, including the one
    /// cur_prot2str gives for 3, becomes 0, so Protocol_str does not round-trip 3.
    /// </summary>
    public Byte protstr2byte(String prot_str)
    {
      if (prot_str == Properties.Resources.mb_ascii_str)  // mb_ascii_str
        return 0;
      else if (prot_str == Properties.Resources.mb_rtu_str) // mb_rtu_str
        return 1;
      else 
        return 0;
    }
    /// <summary>
    /// Inverse of cur_arc2str for the three known strings. An unknown string becomes 0.
    /// </summary>
    public Byte arcstr2byte(String arc_str)
    {
      if (arc_str == Properties.Resources.table_arc_str)  // table_arc_str
        return 0;
      else if (arc_str == Properties.Resources.file_arc_str) // file_arc_str
        return 1;
      else if (arc_str == Properties.Resources.window_arc_str) // window_arc_str
        return 2;
      else
        return 0;
    }
   
  }


}
