/*
 * A serializable record of one picture block: the device channel and value kind, name, position
 * and size, value range, block type, and the background and text colours stored as separate alpha,
 * red, green and blue bytes.
 */
using System;
using System.Windows;

namespace mn2 {    
    #region ADD_WIND_STRUCTURES

    [Serializable]
    public class SimpleObj4Scada {
        public int curr_type;
        public int curr_chan;
        public string name;
        public double xpos;
        public double ypos;
        public double w1;
        public double h1;
        public int main_idx1;
        public float MaxT;
        public float MinT;
        public byte backColor_r;
        public byte backColor_g;
        public byte backColor_b;
        public byte backColor_a;
        public byte textColor_r;
        public byte textColor_g;
        public byte textColor_b;
        public byte textColor_a;
        public int block_type;

    }
    #endregion
}
