using System;

namespace mn2
{
    /// <summary>
    /// One step of a controller program: registers 354..362 in their order. A class, so that the
    /// program array and a step control share one object.
    /// </summary>
    [Serializable]
    public class STEP_DATA
    {
        public short prg_step_type;
        public short prg_hold_time;
        public short prg_sp;
        public short prg_stepend;
        public short enable_add_prg;
        public short prg_kp_num;
        public short prg_ki_num;
        public short prg_kd_num;
        public short prg_pmax_num;
    }
}
