using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace MDSerialTypeLib
{
/// <summary>
/// интерфейс объекта MDSerial.dll для работы с портами ПК - RS232, USB. Ethernet
/// </summary>
[ Guid( "31DF34CD-A46A-45D2-BB80-995330FFA79D" ), 
  ComImport, 
  InterfaceType( ComInterfaceType.InterfaceIsIUnknown ) ]
	public interface IMDSerial
	{
		/// <summary>
		/// запросить номера доступных портов ПК
		/// </summary>
		/// возвращается массив номеров портов // ( массив должен содержать единицы=подключено, нули=не подключено )
		[PreserveSig]
		void GetPorts( [Out, MarshalAs( UnmanagedType.LPArray, SizeConst = 255 )] Byte[] port_arr);

		// ### СОЗДАНИЕ ЗАПРОСА ###
		// создать запрос - запрос на передачу 2-байтных данных в непосылочную логику контроллера чере заранее выбранный порт, вызывается из внешнего кода на том же устройстве ///
	
		/// <summary>
		/// создать запрос на изменение 1 регистра Modbus
		/// </summary>
		/// создать запрос - запрос на передачу 2-байтных данных в непосылочную логику контроллера чере заранее выбранный порт, вызывается из внешнего кода на том же устройстве 		
		[PreserveSig]
		void Send2_IP_D( [In] Byte Dev_adr,        [In] Byte MB_function, [In] UInt16 RegAdr, [In] Int16 value, [In] Byte protocol, [In] UInt32 IP_adr, [In] UInt16 port, [In] UInt16 req_id);
		
		/// <summary>
		/// создать запрос на изменение нескольких регистров Modbus
		/// </summary>
		[PreserveSig]
		void Send2_IP_D_array( [In] Byte Dev_adr,  [In] Byte MB_function, [In] UInt16 RegAdr, [In] UInt16 in_len, [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3)] Int16[] valueOut, [In] Byte protocol, [In] UInt32 IP_adr, [In] UInt16 port, [In] UInt16 req_id);
		
		/// <summary>
		/// создать строкового запрос через выбранный IP порт
		/// </summary>
		[PreserveSig]
		 void Send2_IP_S( [In] string szIn, [In] UInt32 IP_adr, [In] UInt16 port, [In] UInt16 req_id);
		
		// ### ДОСТУП К ПОЛЯМ КЛАССА ### 
		// запросить - количество новых данных для программы	///
		/// <summary>
		/// запросить количество новых данных от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataNum_IP( out System.UInt16 num, [In] uint IP_adr, [In] ushort port);
		
		// запросить - длина полученных из последней посылки данных		///
		/// <summary>
		/// запросить информацию о длине последней посылки и её типе от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataInfo_IP( out UInt16 result, out Byte len_erc, [In] uint ip_adr, [In] ushort port, out ushort req_id);
		
		/// <summary>
		/// запросить данные от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataD_IP( out Byte Dev_adr, out Byte MB_function, out UInt16 RegAdr, [In] UInt16 array_size, [Out, MarshalAs( UnmanagedType.LPArray, SizeParamIndex=3)] Int16[] arrayOut, [In] uint IP_adr, [In] UInt16 port);
		
		/// <summary>
		/// запросить строку от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataS_IP([MarshalAs( UnmanagedType.LPWStr)] out string szOut, [In] uint IP_adr, [In] ushort port );
		
		/// <summary>
		/// создать запрос на изменение 1 регистра Modbus
		/// </summary>
		[PreserveSig]
		void Send2PortD_COM(   [In] Byte Dev_adr, [In] Byte MB_function, [In] UInt16 RegAdr, [In] Int16 value, [In] Byte protocol, [In] Byte com, [In] UInt32 speed, [In] UInt16 req_id);
		
		/// <summary>
		/// создать запрос на изменение нескольких регистров Modbus
		/// </summary>
		[PreserveSig]
		void Send2PortD_array_COM(   [In] Byte Dev_adr, [In] Byte MB_function, [In] UInt16 RegAdr, [In] UInt16 in_len, [In, MarshalAs( UnmanagedType.LPArray, SizeParamIndex = 3)] System.Int16[] valueOut, [In] System.Byte protocol, [In] System.Byte com, [In] System.UInt32 speed, [In] System.UInt16 req_id);
		
		/// <summary>
		/// создать строкового запрос через выбранный COM порт
		/// </summary>
		[PreserveSig]
		 void Send2PortS_COM(   [In] string szIn, [In] System.Byte com, [In] System.UInt32 speed, [In] System.UInt16 req_id);
		
		// ### ДОСТУП К ПОЛЯМ КЛАССА ### 
		// запросить - количество новых данных для программы	///
		/// <summary>
		/// запросить количество новых данных от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataNum_COM( out System.UInt16 num, [In] ushort com );
		
		// запросить - длина полученных из последней посылки данных		///
		/// <summary>
		/// запросить информацию о длине последней посылки и её типе от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataInfo_COM( out System.UInt16 result, out System.Byte len_erc, [In] ushort com, out ushort req_id);
		
		/// <summary>
		/// запросить данные от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataD_COM( out System.Byte Dev_adr, out System.Byte MB_function, out System.UInt16 RegAdr, [In] System.UInt16 array_size, [Out , MarshalAs( UnmanagedType.LPArray, SizeParamIndex=3)] System.Int16[] arrayOut, [In] System.UInt16 com );
		
		/// <summary>
		/// запросить строку от внешнего устройства
		/// </summary>
		[PreserveSig]
		void GetDataS_COM( [MarshalAs( UnmanagedType.LPWStr)] out string szOut, [In] System.UInt16 com );

		// ### ДОПОЛНИТЕЛЬНЫЕ ДЕЙСТВИЯ ###
		/// <summary>
		/// вызвать окно настройки устройства и ответить при помощи коллбэка
		/// </summary>
		[PreserveSig]
		void ShowPortSettings();
				
		// связывает с объектом, содержащим события.
		/// <summary>
		/// связывает объект с внешним объектом обработки событий
		/// </summary>
		[PreserveSig]
		void Advise( [In] IMDSerialEvents pEvents );
		
		// отсоединяет объект от текущей управляющей программы.
		/// <summary>
		/// отсоединяет объект от внешнего объекта обработки событий
		/// </summary>
		[PreserveSig]
		void Unadvise();	
	}
}
