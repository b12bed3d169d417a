using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace MDSerialTypeLib
{
	/// <summary>
	/// интерфейс объекта при обработке событий объекта MDSerial.dll . Является обертками вокруг аналогичных событий модуля MDSerial.dll, которые помещают в событие нужный аргумент.
	/// </summary>
	[ Guid( "591EF260-A92F-40BD-A02E-2438BBE2A03E" ),
	  ComImport,
	  InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
	  public interface IMDSerialEvents
	  {
			// запрос через COM в объект
		/// <summary>
		/// вызов этого метода внутренним объектом заставляет произойти событие приёма данных по Com
		/// </summary>
		[PreserveSig]
		void ComDataReady( [In] Byte com_num );
		
			// запрос через Ethernet в объект
		/// <summary>
		/// вызов этого метода внутренним объектом заставляет произойти событие приёма данных по Ethernet
		/// </summary>
		[PreserveSig]
		void IpDataReady( [In] UInt32 ip_num, [In] UInt16 port_num );
	}
	
		/// <summary>
		/// обработчик события использования данных Ethernet
		/// </summary>	
	public delegate void IP_EventHandler( object sender, uint ip_num, ushort port_num);
}
