/*
 * Holds the saved settings of one device as public fields of a serializable class. The full
 * constructor copies each argument straight into its field, keeping the given arrays by reference,
 * and allocates the three colour arrays with one zero entry per channel. Setting ModelName
 * rebuilds db_name from the model name, the link text of FullAdress and the bus address, then
 * calls the ModelName_changed hook. Setting meas_units calls MeasUnits_changed. Both hooks are
 * virtual and empty here, so a derived class can react to either change.
 */
using System;
using System.IO;

namespace mn2
{
    /// <summary>
    /// The settings of one device that are saved to the device list file; base of SearchDevProps
    /// and so of DevProps.
    /// </summary>
    [Serializable]
    public class DevPropsSimple
    {
        public string modelname = "";
        public byte adress;
        public short channels;
        public byte protocol;
        public byte archive;
        public bool asking;
        public byte type;           // 0 - COM, 1 - Ethernet
        public byte com_num;
        public int com_speed_id;
        public uint IP_address;
        public ushort IP_port;
        public DateTime last_db_write;
        public int[] chan_ls_marker_type;
        public int[] SP_ls_marker_type;
        public int[] P_ls_marker_type;
        public int[] chan_ls_marker_size;
        public int[] SP_ls_marker_size;
        public int[] P_ls_marker_size;
        public float[] my_sp_vals;
        public uint[] UI32_chan_colors;
        public uint[] UI32_SP_colors;
        public uint[] UI32_P_colors;
        public string db_name = "";
        public string old_db_name = "";
        byte meas_units_value;

        public DevPropsSimple()
        {
        }

        /// <summary>
        /// Fields are set directly instead of through ModelName and meas_units, so neither hook
        /// runs and db_name stays empty until ModelName is assigned.
        /// </summary>
        public DevPropsSimple(string _model, byte _adress, short _chans, byte _prot, byte _arc, bool _asking, byte _type, byte _com_num, int _com_speed_id, uint _IP_address, ushort _IP_port, byte _meas_units, DateTime _last_db_write, int[] _chan_ls_marker_type, int[] _SP_ls_marker_type, int[] _P_ls_marker_type, float[] _my_sp_vals, int[] _chan_ls_marker_size, int[] _SP_ls_marker_size, int[] _P_ls_marker_size)
        {
            modelname = _model; adress = _adress; channels = _chans; protocol = _prot; archive = _arc;
            asking = _asking; type = _type; com_num = _com_num; com_speed_id = _com_speed_id;
            IP_address = _IP_address; IP_port = _IP_port; meas_units_value = _meas_units; last_db_write = _last_db_write;
            chan_ls_marker_type = _chan_ls_marker_type; SP_ls_marker_type = _SP_ls_marker_type; P_ls_marker_type = _P_ls_marker_type;
            my_sp_vals = _my_sp_vals;
            chan_ls_marker_size = _chan_ls_marker_size; SP_ls_marker_size = _SP_ls_marker_size; P_ls_marker_size = _P_ls_marker_size;
            // Zero entries are ARGB 0, which UI32_to_Color turns into fully transparent black.
            UI32_chan_colors = new uint[channels];
            UI32_SP_colors = new uint[channels];
            UI32_P_colors = new uint[channels];
        }

        /// <summary>
        /// A new name gives a new database file name; ModelName_changed then does the rest.
        /// </summary>
        public string ModelName
        {
            get { return modelname; }
            set
            {
                modelname = value;
                // The hook runs after db_name is rebuilt, so it already sees the new name. db_name
                // is rebuilt only here, so a later change of link or address leaves it unchanged.
                db_name = db_name_generator();
                ModelName_changed();
            }
        }

        public byte meas_units
        {
            get { return meas_units_value; }
            set { meas_units_value = value; MeasUnits_changed(); }
        }

        /// <summary>
        /// The device's database file name (no folder), from its model name, link and bus address.
        /// </summary>
        public string db_name_generator()
        {
            string name = modelname + "_" + FullAdress + "_" + adress.ToString();
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name + ".mdb";
        }

        /// <summary>
        /// The link of the device: "COMn" or "a.b.c.d:port".
        /// </summary>
        public string FullAdress
        {
            get
            {
                // Any type other than 0 is taken as Ethernet, not only 1.
                if (type == 0) return "COM" + com_num.ToString();
                return MyCommonFunc.UInt32_to_IPstr(IP_address) + ":" + IP_port.ToString();
            }
        }

        public virtual void ModelName_changed()
        {
        }

        public virtual void MeasUnits_changed()
        {
        }
    }
}
