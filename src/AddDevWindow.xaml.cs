/*
 * Adds a new device to MainWindow.MainDevList or edits an existing one in place, depending on
 * which constructor built the window. The add_new flag set there picks the branch in
 * button1_Click. That handler checks that the name is not empty and rejects duplicate addresses,
 * then builds or updates the DevProps and saves the whole list to MainWindow.listfilename. The
 * TextChanged handlers keep the numeric boxes within byte or ushort range. type_sel_change
 * switches the form between COM port and IP fields, and the port list comes from
 * md_serial.GetPorts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

namespace mn2
{
  /// <summary>
  /// Interaction logic for AddDevWindow.xaml
  /// </summary>
  public partial class AddDevWindow : Window
  {
    /// <summary>
    /// The static initializer copies MainWindow.md_serial when this class is first used, so that
    /// field must be set before the first window opens; later reassignments are not seen here.
    /// </summary>
    static MDSerialTypeLib.IMDSerial md_serial = MainWindow.md_serial;
    /// <summary>
    /// True only when the parameterless constructor built the window; it picks between adding a
    /// device and updating loc_dev_prop in button1_Click.
    /// </summary>
    bool add_new;
    /// <summary>
    /// The device being edited; on confirm its fields are overwritten in place, so other holders of
    /// the same object see the changes.
    /// </summary>
    DevProps loc_dev_prop;

    public AddDevWindow(DevProps dev_prop)
    {
      InitializeComponent();
      // The port list is filled first, because the saved port is looked up in comboBox4's items
      // below.
      refr_port_names();
      textBox1.Text = dev_prop.ModelName;
      textBox2.Text = dev_prop.adress.ToString();
      textBox3.Text = dev_prop.channels.ToString();
      // The device's stored codes serve directly as combo indexes, so item order in each combo
      // must match those numeric values.
      comboBox1.SelectedIndex = (int)dev_prop.protocol;
      comboBox2.SelectedIndex = (int)dev_prop.archive;
      comboBox3.SelectedIndex = (int)dev_prop.type;
      // If the saved port is no longer reported, the first listed port is selected; for example, a
      // saved COM7 that is now missing falls back to item 0.
      string saved_com = "COM" + dev_prop.com_num.ToString();
      if (comboBox4.Items.Contains(saved_com))
        comboBox4.SelectedValue = saved_com;
      else comboBox4.SelectedIndex = 0;
      comboBox5.SelectedIndex = dev_prop.com_speed_id;
      this.Title = "Свойства прибора";
      button1.Content = "Изменить";
      add_new = false;
      loc_dev_prop = dev_prop;
      string box1, box2, box3, box4;
      // Splits the stored 32-bit address into the four octet boxes.
      MyCommonFunc.UInt32_to_IP_box(dev_prop.IP_address,out box1, out box2, out box3, out box4);
      textBox4.Text = box1;
      textBox5.Text = box2;
      textBox6.Text = box3;
      textBox7.Text = box4;
      textBox8.Text = dev_prop.IP_port.ToString();
      textBox3.IsEnabled = false; //Запрет повторной конфигурации каналов и групп
      // In edit mode the SP_setts panel starts collapsed; the checkBox_SP_enable handlers show or
      // hide it.
      SP_setts.Visibility = Visibility.Collapsed;     
      meas_comboBox.Items.Clear();
      // The unit list is rebuilt from Const.meas_arr_str so that the stored meas_units can serve
      // as an index into it.
      for (int i = 0; i < Const.meas_arr_str.Length; ++i)
      {
        meas_comboBox.Items.Add(Const.meas_arr_str[i]);
      }
      meas_comboBox.SelectedIndex = (int)dev_prop.meas_units;
    }

    public AddDevWindow()
    {
      InitializeComponent();
      refr_port_names();
      textBox1.Text = "";
      textBox2.Text = "1";
      textBox3.Text = "1";
      comboBox1.SelectedIndex = 0;
      comboBox2.SelectedIndex = 0;
      comboBox3.SelectedIndex = 0;
      comboBox4.SelectedIndex = 0;
      // The new-device default speed is the fourth entry of comboBox5.
      comboBox5.SelectedIndex = 3;
      this.Title = "Добавить прибор";
      add_new = true; // Новый прибор
      checkBox_SP_enable.IsChecked = false;
      meas_comboBox.Items.Clear();
      for (int i = 0; i < Const.meas_arr_str.Length; ++i)
      {
        meas_comboBox.Items.Add(Const.meas_arr_str[i]);
      }
      meas_comboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Validates the form and commits it. Every rejection returns before anything is written or
    /// saved, and the window stays open; success saves the list and closes.
    /// </summary>
    private void button1_Click(object sender, RoutedEventArgs e)
    {      
      if (textBox1.Text.Length == 0)
      {
        MessageBox.Show("Поле <Имя прибора> не может быть пустым");
        return;
      }

      // The IP is computed for serial devices too, but it only matters in the duplicate check when
      // the type is not 0.
      uint ip_address = MyCommonFunc.IP_boxes_to_UInt32(textBox4.Text, textBox5.Text,
          textBox6.Text, textBox7.Text);

      // Falls back to port 1 when no port is selected, for example when GetPorts reported none.
      byte com_num = 1;
      if (comboBox4.SelectedItem != null)
        com_num = MyCommonFunc.COM_str_to_byte(comboBox4.SelectedItem.ToString());
      // textBox2_TextChanged keeps this text between 0 and 255, so it parses as a byte.
      byte device_addr = byte.Parse(textBox2.Text);

      if (add_new)
      {
        // A serial device (type 0) clashes when the COM number and bus address match. A network
        // device (type 1) clashes when the IP and address match; IP_port is not compared. Devices
        // of different types never clash, so COM3 address 5 and an IP device with address 5 can
        // coexist.
        if (comboBox3.SelectedIndex == 0)
        {
          foreach (DevProps d in MainWindow.MainDevList)
          {
            if (d.com_num == com_num && d.type == 0 && d.adress == device_addr)
            {
              MessageBox.Show("Прибор с таким адресом уже есть в списке.\nПожалуйста введите другой.", "Внимание!");
              return;
            }
          }
        }
        else
        {
          foreach (DevProps d in MainWindow.MainDevList)
          {
            if ((d.IP_address == ip_address) && d.type == 1 && d.adress == device_addr)
            {
              MessageBox.Show("Прибор с таким адресом уже есть в списке.\nПожалуйста введите другой.", "Внимание!");
              return;
            }
          }
        }     
        byte num_of_chn = byte.Parse(textBox3.Text);
        // Builds one entry per channel: three random colors for the value, high and low lines,
        // limit settings of 3, and bounds and values of 0.
        int[] in_use_bounds = new int[num_of_chn];
        int[] in_use_hi_bounds = new int[num_of_chn];
        int[] in_use_lo_bounds = new int[num_of_chn];
        uint[] chn_color = new uint[num_of_chn];
        uint[] chn_hi_color = new uint[num_of_chn];
        uint[] chn_lo_color = new uint[num_of_chn];
        RandomColor rc = new RandomColor();
        int[] in_use_active_lim = new int[num_of_chn];
        int[] in_use_hi_active_lim = new int[num_of_chn];
        int[] in_use_lo_active_lim = new int[num_of_chn];        
        float[] chns_value = new float[num_of_chn];
        for (int i = 0; i < num_of_chn; ++i)
        {
          // Each NextColor call returns the next color, so each channel and each line gets its own
          // color.
          chn_color[i] = MyCommonFunc.Color2ui32(rc.NextColor());
          chn_hi_color[i] = MyCommonFunc.Color2ui32(rc.NextColor());
          chn_lo_color[i] = MyCommonFunc.Color2ui32(rc.NextColor());
          in_use_active_lim[i] = 3;
          in_use_hi_active_lim[i] = 3;
          in_use_lo_active_lim[i] = 3;
          in_use_bounds[i] = 0;
          in_use_hi_bounds[i] = 0;
          in_use_lo_bounds[i] = 0;
          chns_value[i] = 0;
        }
        // The picture URI and device kind are both derived from the model name text.
        MainWindow.MainDevList.Add(
          new DevProps(
            textBox1.Text,
            byte.Parse(textBox2.Text),       //Address
            num_of_chn,                       // Num of channels
            (byte)comboBox1.SelectedIndex, // Protocol           
            (byte)comboBox2.SelectedIndex, //Archive
            true,                         //Arch_state
            (byte)comboBox3.SelectedIndex, //Type
            com_num,                      //Com_num           
            comboBox5.SelectedIndex,       //Com_speed_id
            ip_address, // IP_address
            ushort.Parse(textBox8.Text), //IP_port
            new BitmapImage(new Uri(MyCommonFunc.ModelName2picuri(textBox1.Text), UriKind.RelativeOrAbsolute)),
            MyCommonFunc.ModelName2devtype(textBox1.Text),
            (byte)meas_comboBox.SelectedIndex,
            chn_color,
            chn_hi_color,
            chn_lo_color,
            in_use_bounds,
            in_use_hi_bounds,
            in_use_lo_bounds,
            chns_value,
            in_use_active_lim,
            in_use_hi_active_lim,
            in_use_lo_active_lim
          ));
      }
      else
      {
        // Uses the same duplicate rules as the add branch, but skips the device being edited, so
        // saving it with its own address is allowed.
        if (comboBox3.SelectedIndex == 0)
        {
          foreach (DevProps d in MainWindow.MainDevList)
          {
            if (d != loc_dev_prop)
            {
              if (d.com_num == com_num && d.type == 0 && d.adress == device_addr)
              {
                MessageBox.Show("Прибор с таким адресом уже есть в списке.\nПожалуйста введите другой.", "Внимание!");
                return;
              }
            }
          }
        }
        else
        {
          foreach (DevProps d in MainWindow.MainDevList)
          {
            if (d != loc_dev_prop)
            {
              if ((d.IP_address == ip_address) && d.type == 1 && d.adress == device_addr)
              {
                MessageBox.Show("Прибор с таким адресом уже есть в списке.\nПожалуйста введите другой.", "Внимание!");
                return;
              }
            }
          }
        }
        //Проверяем не изменилось ли количество каналов прибора
        if (byte.Parse(textBox3.Text) != loc_dev_prop.channels)
        {
          // Cancel returns before any field is written, so the device keeps all of its old
          // settings.
          if ((MessageBox.Show("Количество каналов изменилось.\nЭто изменение повлечет за собой удаление всех данных.\nВы уверены что хотите изменить количество каналов?",
            "Внимание!",
            MessageBoxButton.OKCancel))==MessageBoxResult.OK)
          {
            loc_dev_prop.channels = byte.Parse(textBox3.Text);
            // Runs after channels is updated, so the per-channel arrays are rebuilt for the new
            // count.
            loc_dev_prop.RecreateBounds(); //Переформировываем боундовые массивы
          }
          else
            return;
        }
      
        // The remaining fields are copied only after every check has passed.
        loc_dev_prop.adress = byte.Parse(textBox2.Text);
        loc_dev_prop.protocol = (byte)comboBox1.SelectedIndex;                     
        loc_dev_prop.archive = (byte)comboBox2.SelectedIndex; 
        loc_dev_prop.Type = (byte)comboBox3.SelectedIndex;         
        loc_dev_prop.com_num = com_num;        
        loc_dev_prop.com_speed_id = comboBox5.SelectedIndex;
        loc_dev_prop.IP_address = ip_address;
        loc_dev_prop.IP_port = ushort.Parse(textBox8.Text);
        loc_dev_prop.ModelName = textBox1.Text;
        loc_dev_prop.meas_units = (byte)meas_comboBox.SelectedIndex;
  
      }

      // Both branches save the whole list before closing.
      MainWindow.SaveData(MainWindow.listfilename);
      this.Close();
    }
  
    private void button2_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Blocks any typed input that is not a single digit; pasted text and text set by code bypass
    /// this filter.
    /// </summary>
    private void digit_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      Regex regex = new Regex("^[0-9]$");
      Match match = regex.Match(e.Text);
      
      if (!match.Success)
        e.Handled = true;      
    }

    private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
    {
      // An emptied box is refilled with "1" at once; for example, "300" becomes "255".
      if (textBox2.Text.Length == 0)
        textBox2.Text = "1";
      else
      {
        // Pasted text bypasses the digit filter: text that does not parse is set to "255" too.
        ushort adr;
        if (!ushort.TryParse(textBox2.Text, out adr) || adr > 255) textBox2.Text = "255";
      }         
    }

    private void chans_textBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // An emptied box is refilled with "1" at once, so the later byte.Parse never sees empty
      // text.
      if (textBox3.Text.Length == 0)
        textBox3.Text = "1";
      else
      {
        // Caps the channel count at 128; for example, typing "200" becomes "128". Pasted text
        // that does not parse becomes "128" too.
        ushort chans;
        if (!ushort.TryParse(textBox3.Text, out chans) || chans > 128) textBox3.Text = "128";
      }    
    }

    /// <summary>
    /// GetPorts fills a 255-byte array in which entry i-1 equal to 1 means COMi is listed; for
    /// example, port[2] == 1 adds "COM3".
    /// </summary>
    private void refr_port_names()
    {   
      comboBox4.Items.Clear();
      byte[] port = new byte[255];
      md_serial.GetPorts(port);
      for (int i = 1; i <= 255; ++i)
      {
        if (port[i-1] == 1)
        comboBox4.Items.Add("COM" + i.ToString());        
      }
    }

    private void refresh_port_names(object sender, EventArgs e)
    {
      refr_port_names();
    }

    /// <summary>
    /// Type 1 shows the four octet boxes and the TCP port box, and type 0 shows the COM port and
    /// speed combos. label7 and label8 are relabelled for each layout, and any other index changes
    /// nothing.
    /// </summary>
    private void type_sel_change(object sender, SelectionChangedEventArgs e)
    {
      if (comboBox3.SelectedIndex == 0)
      {
        textBox4.Visibility = Visibility.Hidden;
        textBox5.Visibility = Visibility.Hidden;
        textBox6.Visibility = Visibility.Hidden;
        textBox7.Visibility = Visibility.Hidden;
        textBox8.Visibility = Visibility.Hidden;
        comboBox4.Visibility = Visibility.Visible;
        comboBox5.Visibility = Visibility.Visible;
        label7.Content = "Порт";
        label8.Content = "Скорость";
      }
      else if(comboBox3.SelectedIndex == 1)
      {
        textBox4.Visibility = Visibility.Visible;
        textBox5.Visibility = Visibility.Visible;
        textBox6.Visibility = Visibility.Visible;
        textBox7.Visibility = Visibility.Visible;
        textBox8.Visibility = Visibility.Visible;
        comboBox4.Visibility = Visibility.Hidden;
        comboBox5.Visibility = Visibility.Hidden;
        label7.Content = "IP";
        label8.Content = "Порт";
      }
    }

    private void DigitTextBoxPreview(object sender, TextCompositionEventArgs e)
    {
      // Same single-digit filter as digit_PreviewTextInput.
      Regex regex = new Regex("^[0-9]$");
      Match match = regex.Match(e.Text);
      if (!match.Success) e.Handled = true;      
    }

    private void IP_BoxTextChanged(object sender, TextChangedEventArgs e)
    {
      // Acts on whichever TextBox raised the event, so one handler can serve several octet boxes.
      TextBox tbox = sender as TextBox;      
      if (tbox.Text.Length == 0)
        tbox.Text = "1";
      else
      {
        // Each octet is capped at 255, as is pasted text that does not parse; an empty octet
        // becomes "1".
        ushort octet;
        if (!ushort.TryParse(tbox.Text, out octet) || octet > 255) tbox.Text = "255";
      }     
    }
    private void port_IP_BoxTextChanged(object sender, TextChangedEventArgs e)
    {
      TextBox tbox = sender as TextBox;      
      // The TCP port box is refilled with "1" when empty and capped at 65535, as is pasted text
      // that does not parse, so the port always fits a ushort.
      ushort port;
      if (tbox.Text.Length == 0)
        tbox.Text = "1";    
      else if (!ushort.TryParse(tbox.Text, out port)) tbox.Text = "65535";
    }
    /// <summary>
    /// Whenever the selection is cleared, as Items.Clear in refr_port_names does, the first item is
    /// reselected so a port stays chosen.
    /// </summary>
    private void ComPortNumSelChange(object sender, SelectionChangedEventArgs e)
    {
      ComboBox cbox = sender as ComboBox;
      if (cbox.SelectedIndex < 0)
        cbox.SelectedIndex = 0;
    }


    private void checkBox_SP_enable_Checked(object sender, RoutedEventArgs e)
    {
      SP_setts.Visibility = Visibility.Visible;
    }

    private void checkBox_SP_enable_Unchecked(object sender, RoutedEventArgs e)
    {
      SP_setts.Visibility = Visibility.Collapsed;
    }
  }
}
