using System.IO.Ports;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace mn2
{
/// <summary>
/// тип устройств
/// </summary>
public enum DEV_TYPE : byte
	{
		TERMODAT_INT = 0,		// термодат
		VAC_FLOAT = 1,			// вакууметр
		EVLETRA_INT = 0			// термодат (значение, уставка, мощность)
	};

	/// <summary>
	/// для обещоватия о приходе ответа от внешнего устройства
	/// </summary>
	public delegate void DelegFunc( ushort result, byte len, byte com_p );
	
	/// <summary>
	/// для обещоватия о приходе ответа от внешнего устройства
	/// </summary>
	public delegate void IP_DelegFunc( ushort result, byte len, uint ip_adr, ushort port_num );

	/// <summary>
	/// общая память для числа с плавающей точкой, 32-битного целого и двух 16-битных половин
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	struct LikeAUnion
	{
		/// <summary>
		/// All four fields share the same four bytes, so a float can be split into two 16-bit
		/// halves and sent as two Modbus registers. ui1 is the low half on little-endian machines.
		/// </summary>
		[FieldOffset(0)]
		public float f32;
		[FieldOffset(0)]
		public uint ui32;
		[FieldOffset(0)]
		public short ui1;
		[FieldOffset(2)]
		public short ui2;	
	}

/// <summary>
/// ID отсылаемого запроса
/// </summary>
public enum REQ_ID : uint
{
	NO_REQUEST = 0,    // нет запроса
	
	SEARCH_DEVS = 1,    // зарезервировано
	ASK_SOME  = 2,    // зарезервировано
	TEST=3,   // зарезервировано
	
	/// <summary>
	/// Ranges 100–355 and 356–611 each hold 256 ids, so the offset from the start fits in one byte.
	/// </summary>
	DEV_ASK_START = 100,
	DEV_ASK_END = 355,
	DEV_ARC_START = 356,
	DEV_ARC_END = 611,
	
	DEV_PRG_START_READ = 612,
	DEV_PRG_START_WRITE = 613
}
}
