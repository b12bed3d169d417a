// Stand-in for the outside driver MDSerial.dll (a COM server) that the program reaches through
// MDSerialTypeLib.IMDSerial. This is a small Modbus master written for the program: Modbus ASCII
// and Modbus RTU over COM ports, Modbus TCP over Ethernet. It is compiled into the program.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MDSerialTypeLib
{
    /// <summary>
    /// Modbus master behind IMDSerial. Every COM port and every IP endpoint has its own request
    /// queue and worker thread, so requests on one line go out one at a time and in order. Each
    /// finished request is kept on its line and announced through the advised IMDSerialEvents;
    /// GetDataInfo_* then hands over the oldest one and GetDataD_* gives its words.
    /// </summary>
    public class SerialManager : IMDSerial
    {
        /// <summary>
        /// Time to wait for an answer, on top of the time the frames take on the wire.
        /// </summary>
        const int TimeoutMs = 1000;

        // Result codes read by the program.
        const ushort RES_OK = 0;
        const ushort RES_BAD_FRAME = 13;   // bad CRC/LRC or frame
        const ushort RES_NO_ANSWER = 15;   // no answer within the timeout

        const byte PROT_ASCII = 0;
        const byte PROT_RTU = 1;

        private volatile IMDSerialEvents events;
        private readonly Dictionary<byte, Line> com_lines = new Dictionary<byte, Line>();
        private readonly Dictionary<ulong, Line> ip_lines = new Dictionary<ulong, Line>();

        class Request
        {
            public byte Dev_adr;
            public byte Function;
            public ushort RegAdr;
            public ushort Count;       // function 3: registers to read
            public short[] Values;    // function 6: one value, function 16: the values
            public byte Protocol;
            public uint Speed;
            public ushort ReqId;
        }

        class Answer
        {
            public ushort Result;
            public byte Dev_adr;
            public byte Function;
            public ushort RegAdr;
            public short[] Words = new short[0];
            public ushort ReqId;
        }

        /// <summary>
        /// One COM port or one IP endpoint: its queue, its finished requests and its connection.
        /// </summary>
        class Line
        {
            public bool IsCom;
            public byte Com;
            public uint Ip;
            public ushort Port;
            public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();
            public readonly Queue<Answer> Answers = new Queue<Answer>();
            public Answer Current;
            public SerialPort Serial;
            public TcpClient Tcp;
            public ushort TransId;
        }

        // ### ПОРТЫ ###

        public void GetPorts(byte[] port_arr)
        {
            for (int i = 0; i < port_arr.Length; i++) port_arr[i] = 0;
            foreach (int n in ComNumbers())
            {
                if (n <= port_arr.Length) port_arr[n - 1] = 1;
            }
        }

        private static List<int> ComNumbers()
        {
            List<int> nums = new List<int>();
            foreach (string name in SerialPort.GetPortNames())
            {
                int n;
                if (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(3), out n) && n >= 1 && n <= 255 && !nums.Contains(n))
                    nums.Add(n);
            }
            nums.Sort();
            return nums;
        }

        public void ShowPortSettings()
        {
            List<int> nums = ComNumbers();
            string ports = nums.Count == 0 ? "нет" : "COM" + string.Join(", COM", nums);
            string msg = "Порты, найденные драйвером: " + ports + "\n" +
                         "Формат COM: 8 бит данных, без чётности, 1 стоп-бит\n" +
                         "Протоколы: Modbus ASCII, Modbus RTU, Modbus TCP\n" +
                         "Таймаут ответа: " + TimeoutMs.ToString() + " мс (плюс время передачи кадра)";
            System.Windows.Forms.MessageBox.Show(msg, "Настройки портов");
        }

        public void Advise(IMDSerialEvents pEvents)
        {
            events = pEvents;
        }

        public void Unadvise()
        {
            events = null;
        }

        // ### ЗАПРОСЫ ###

        public void Send2PortD_COM(byte Dev_adr, byte MB_function, ushort RegAdr, short value, byte protocol, byte com, uint speed, ushort req_id)
        {
            Request r = SingleRequest(Dev_adr, MB_function, RegAdr, value, req_id);
            r.Protocol = protocol;
            r.Speed = speed;
            GetComLine(com).Requests.Add(r);
        }

        public void Send2PortD_array_COM(byte Dev_adr, byte MB_function, ushort RegAdr, ushort in_len, short[] valueOut, byte protocol, byte com, uint speed, ushort req_id)
        {
            Request r = ArrayRequest(Dev_adr, MB_function, RegAdr, in_len, valueOut, req_id);
            r.Protocol = protocol;
            r.Speed = speed;
            GetComLine(com).Requests.Add(r);
        }

        /// <summary>
        /// protocol is not used: Ethernet requests always go as Modbus TCP.
        /// </summary>
        public void Send2_IP_D(byte Dev_adr, byte MB_function, ushort RegAdr, short value, byte protocol, uint IP_adr, ushort port, ushort req_id)
        {
            GetIpLine(IP_adr, port).Requests.Add(SingleRequest(Dev_adr, MB_function, RegAdr, value, req_id));
        }

        public void Send2_IP_D_array(byte Dev_adr, byte MB_function, ushort RegAdr, ushort in_len, short[] valueOut, byte protocol, uint IP_adr, ushort port, ushort req_id)
        {
            GetIpLine(IP_adr, port).Requests.Add(ArrayRequest(Dev_adr, MB_function, RegAdr, in_len, valueOut, req_id));
        }

        /// <summary>
        /// Function 3 reads value registers from RegAdr, function 6 writes value to RegAdr.
        /// </summary>
        private static Request SingleRequest(byte Dev_adr, byte MB_function, ushort RegAdr, short value, ushort req_id)
        {
            Request r = new Request { Dev_adr = Dev_adr, Function = MB_function, RegAdr = RegAdr, ReqId = req_id };
            if (MB_function == 3) r.Count = (ushort)value;
            else if (MB_function == 6) r.Values = new short[] { value };
            else throw new NotSupportedException("Функция Modbus " + MB_function.ToString() + " не поддерживается");
            return r;
        }

        /// <summary>
        /// Function 16 writes in_len values from RegAdr. The values are copied, so the caller may
        /// reuse its array.
        /// </summary>
        private static Request ArrayRequest(byte Dev_adr, byte MB_function, ushort RegAdr, ushort in_len, short[] valueOut, ushort req_id)
        {
            if (MB_function != 16) throw new NotSupportedException("Функция Modbus " + MB_function.ToString() + " не поддерживается");
            short[] vals = new short[in_len];
            Array.Copy(valueOut, vals, in_len);
            return new Request { Dev_adr = Dev_adr, Function = MB_function, RegAdr = RegAdr, Count = in_len, Values = vals, ReqId = req_id };
        }

        // ### ОТВЕТЫ ###

        public void GetDataInfo_COM(out ushort result, out byte len_erc, ushort com, out ushort req_id)
        {
            TakeAnswer(FindLine(com_lines, (byte)com), out result, out len_erc, out req_id);
        }

        public void GetDataInfo_IP(out ushort result, out byte len_erc, uint ip_adr, ushort port, out ushort req_id)
        {
            TakeAnswer(FindLine(ip_lines, IpKey(ip_adr, port)), out result, out len_erc, out req_id);
        }

        public void GetDataD_COM(out byte Dev_adr, out byte MB_function, out ushort RegAdr, ushort array_size, short[] arrayOut, ushort com)
        {
            GiveWords(FindLine(com_lines, (byte)com), out Dev_adr, out MB_function, out RegAdr, array_size, arrayOut);
        }

        public void GetDataD_IP(out byte Dev_adr, out byte MB_function, out ushort RegAdr, ushort array_size, short[] arrayOut, uint IP_adr, ushort port)
        {
            GiveWords(FindLine(ip_lines, IpKey(IP_adr, port)), out Dev_adr, out MB_function, out RegAdr, array_size, arrayOut);
        }

        /// <summary>
        /// Makes the oldest finished request of the line the current one. len_erc is the number of
        /// words in it: the registers read for function 3, 1 for functions 6 and 16 (the echoed
        /// value or count), 0 for an error. With nothing finished it gives result 15 and req_id 0.
        /// </summary>
        private static void TakeAnswer(Line line, out ushort result, out byte len_erc, out ushort req_id)
        {
            Answer a = null;
            if (line != null)
            {
                lock (line.Answers)
                {
                    if (line.Answers.Count > 0) a = line.Answers.Dequeue();
                    line.Current = a;
                }
            }
            if (a == null)
            {
                result = RES_NO_ANSWER;
                len_erc = 0;
                req_id = 0;
                return;
            }
            result = a.Result;
            len_erc = (byte)a.Words.Length;
            req_id = a.ReqId;
        }

        private static void GiveWords(Line line, out byte Dev_adr, out byte MB_function, out ushort RegAdr, ushort array_size, short[] arrayOut)
        {
            Answer a = null;
            if (line != null)
            {
                lock (line.Answers) a = line.Current;
            }
            if (a == null)
            {
                Dev_adr = 0;
                MB_function = 0;
                RegAdr = 0;
                return;
            }
            Dev_adr = a.Dev_adr;
            MB_function = a.Function;
            RegAdr = a.RegAdr;
            int n = Math.Min(Math.Min((int)array_size, arrayOut.Length), a.Words.Length);
            Array.Copy(a.Words, arrayOut, n);
        }

        // ### ЛИНИИ И ПОТОКИ ###

        private static ulong IpKey(uint ip, ushort port)
        {
            return ((ulong)ip << 16) | port;
        }

        private Line FindLine<TKey>(Dictionary<TKey, Line> lines, TKey key)
        {
            lock (lines)
            {
                Line line;
                lines.TryGetValue(key, out line);
                return line;
            }
        }

        private Line GetComLine(byte com)
        {
            lock (com_lines)
            {
                Line line;
                if (!com_lines.TryGetValue(com, out line))
                {
                    line = new Line { IsCom = true, Com = com };
                    com_lines.Add(com, line);
                    StartWorker(line);
                }
                return line;
            }
        }

        private Line GetIpLine(uint ip, ushort port)
        {
            lock (ip_lines)
            {
                Line line;
                if (!ip_lines.TryGetValue(IpKey(ip, port), out line))
                {
                    line = new Line { IsCom = false, Ip = ip, Port = port };
                    ip_lines.Add(IpKey(ip, port), line);
                    StartWorker(line);
                }
                return line;
            }
        }

        private void StartWorker(Line line)
        {
            Thread t = new Thread(() => Work(line));
            t.IsBackground = true;
            t.Name = line.IsCom ? "MDSerial COM" + line.Com.ToString() : "MDSerial " + ToIPAddress(line.Ip).ToString() + ":" + line.Port.ToString();
            t.Start();
        }

        /// <summary>
        /// Worker of one line: sends the queued requests one by one, keeps each finished request
        /// and announces it from this thread.
        /// </summary>
        private void Work(Line line)
        {
            foreach (Request r in line.Requests.GetConsumingEnumerable())
            {
                Answer a = line.IsCom ? ExchangeCom(line, r) : ExchangeIp(line, r);
                a.ReqId = r.ReqId;
                lock (line.Answers) line.Answers.Enqueue(a);

                IMDSerialEvents ev = events;
                if (ev != null)
                {
                    if (line.IsCom) ev.ComDataReady(line.Com);
                    else ev.IpDataReady(line.Ip, line.Port);
                }
            }
        }

        // ### MODBUS ###

        /// <summary>
        /// Request PDU: function code and data, without address and check sum.
        /// </summary>
        private static byte[] RequestPdu(Request r)
        {
            List<byte> pdu = new List<byte> { r.Function, (byte)(r.RegAdr >> 8), (byte)r.RegAdr };
            if (r.Function == 3)
            {
                pdu.Add((byte)(r.Count >> 8));
                pdu.Add((byte)r.Count);
            }
            else if (r.Function == 6)
            {
                pdu.Add((byte)(r.Values[0] >> 8));
                pdu.Add((byte)r.Values[0]);
            }
            else
            {
                pdu.Add((byte)(r.Count >> 8));
                pdu.Add((byte)r.Count);
                pdu.Add((byte)(r.Count * 2));
                foreach (short v in r.Values)
                {
                    pdu.Add((byte)(v >> 8));
                    pdu.Add((byte)v);
                }
            }
            return pdu.ToArray();
        }

        /// <summary>
        /// Length of the normal answer PDU for a request.
        /// </summary>
        private static int AnswerPduLength(Request r)
        {
            return r.Function == 3 ? 2 + 2 * r.Count : 5;
        }

        /// <summary>
        /// A request that ended without a proper answer.
        /// </summary>
        private static Answer Failed(Request r, ushort result)
        {
            return new Answer { Result = result, Dev_adr = r.Dev_adr, Function = r.Function, RegAdr = r.RegAdr };
        }

        /// <summary>
        /// Checks an answer PDU against its request. An exception answer (function | 0x80) gives
        /// result = its exception code and no words.
        /// </summary>
        private static Answer ParsePdu(Request r, byte adr, byte[] pdu)
        {
            Answer a = new Answer { Result = RES_BAD_FRAME, Dev_adr = adr, RegAdr = r.RegAdr };
            if (adr != r.Dev_adr || pdu.Length < 2) return a;
            a.Function = pdu[0];
            if (pdu[0] == (r.Function | 0x80))
            {
                if (pdu.Length == 2 && pdu[1] != 0) a.Result = pdu[1];
                return a;
            }
            if (pdu[0] != r.Function) return a;
            if (r.Function == 3)
            {
                int bytes = pdu[1];
                if (bytes % 2 != 0 || pdu.Length != 2 + bytes) return a;
                a.Words = new short[bytes / 2];
                for (int i = 0; i < a.Words.Length; i++) a.Words[i] = (short)((pdu[2 + 2 * i] << 8) | pdu[3 + 2 * i]);
            }
            else
            {
                if (pdu.Length != 5) return a;
                a.RegAdr = (ushort)((pdu[1] << 8) | pdu[2]);
                a.Words = new short[] { (short)((pdu[3] << 8) | pdu[4]) };
            }
            a.Result = RES_OK;
            return a;
        }

        private static ushort Crc16(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private static byte Lrc(byte[] buf, int len)
        {
            byte sum = 0;
            for (int i = 0; i < len; i++) sum += buf[i];
            return (byte)(-sum);
        }

        // ### COM: MODBUS ASCII / RTU ###

        /// <summary>
        /// One request on a COM port. protocol 1 is Modbus RTU, any other value Modbus ASCII. The
        /// port is opened on first use as COMn, 8 data bits, no parity, 1 stop bit, and stays open;
        /// the speed is set from each request.
        /// </summary>
        private Answer ExchangeCom(Line line, Request r)
        {
            Answer no_answer = Failed(r, RES_NO_ANSWER);
            bool rtu = r.Protocol == PROT_RTU;
            byte[] pdu = RequestPdu(r);
            byte[] adu = new byte[pdu.Length + 1];
            adu[0] = r.Dev_adr;
            Array.Copy(pdu, 0, adu, 1, pdu.Length);

            byte[] frame;
            if (rtu)
            {
                ushort crc = Crc16(adu, adu.Length);
                frame = new byte[adu.Length + 2];
                Array.Copy(adu, frame, adu.Length);
                frame[adu.Length] = (byte)crc;
                frame[adu.Length + 1] = (byte)(crc >> 8);
            }
            else
            {
                StringBuilder sb = new StringBuilder(":");
                foreach (byte b in adu) sb.Append(b.ToString("X2"));
                sb.Append(Lrc(adu, adu.Length).ToString("X2"));
                sb.Append("\r\n");
                frame = Encoding.ASCII.GetBytes(sb.ToString());
            }

            // Answer time: the timeout plus both frames on the wire (11 bits a byte).
            int answer_bytes = AnswerPduLength(r) + 3;
            if (!rtu) answer_bytes = answer_bytes * 2 + 1;
            int speed = (int)r.Speed;
            long wait_ms = TimeoutMs + (frame.Length + answer_bytes) * 11000L / speed;

            try
            {
                if (line.Serial == null)
                {
                    line.Serial = new SerialPort("COM" + line.Com.ToString(), speed, Parity.None, 8, StopBits.One);
                    line.Serial.Open();
                }
                if (line.Serial.BaudRate != speed) line.Serial.BaudRate = speed;
                line.Serial.DiscardInBuffer();
                line.Serial.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                // The port is missing or busy: the request counts as not answered, and the port
                // is opened again for the next request.
                if (line.Serial != null) line.Serial.Dispose();
                line.Serial = null;
                return no_answer;
            }

            DateTime deadline = DateTime.UtcNow.AddMilliseconds(wait_ms);
            return rtu ? ReadRtu(line.Serial, r, deadline) : ReadAscii(line.Serial, r, deadline);
        }

        /// <summary>
        /// Reads count bytes into buf from offset, until the deadline. Returns the bytes read.
        /// </summary>
        private static int ReadSerial(SerialPort sp, byte[] buf, int offset, int count, DateTime deadline)
        {
            int got = 0;
            while (got < count)
            {
                int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0) break;
                sp.ReadTimeout = left;
                try { got += sp.Read(buf, offset + got, count - got); }
                catch (TimeoutException) { break; }
            }
            return got;
        }

        /// <summary>
        /// RTU answer: address and function first, then the rest by its known length; an
        /// exception answer is 5 bytes. A part of a frame is a bad frame, nothing at all is no
        /// answer.
        /// </summary>
        private static Answer ReadRtu(SerialPort sp, Request r, DateTime deadline)
        {
            byte[] buf = new byte[256 + 8];
            int got = ReadSerial(sp, buf, 0, 2, deadline);
            if (got == 0) return Failed(r, RES_NO_ANSWER);
            int total;
            if (got < 2) total = -1;
            else if ((buf[1] & 0x80) != 0) total = 5;
            else if (buf[1] == 3)
            {
                if (ReadSerial(sp, buf, 2, 1, deadline) < 1) total = -1;
                else
                {
                    got = 3;
                    total = 5 + buf[2];
                }
            }
            else total = 8;

            if (total < 0 || ReadSerial(sp, buf, got, total - got, deadline) < total - got || Crc16(buf, total - 2) != (buf[total - 2] | (buf[total - 1] << 8)))
                return new Answer { Result = RES_BAD_FRAME, Dev_adr = buf[0], Function = buf[1], RegAdr = r.RegAdr };

            byte[] pdu = new byte[total - 3];
            Array.Copy(buf, 1, pdu, 0, pdu.Length);
            return ParsePdu(r, buf[0], pdu);
        }

        /// <summary>
        /// ASCII answer: ':' then hex pairs (address, PDU, LRC) up to CR LF.
        /// </summary>
        private static Answer ReadAscii(SerialPort sp, Request r, DateTime deadline)
        {
            StringBuilder sb = new StringBuilder();
            byte[] one = new byte[1];
            bool started = false;
            bool ended = false;
            while (!ended && ReadSerial(sp, one, 0, 1, deadline) == 1)
            {
                char c = (char)one[0];
                if (c == ':')
                {
                    started = true;
                    sb.Clear();
                }
                else if (started)
                {
                    if (c == '\n') ended = true;
                    else if (c != '\r') sb.Append(c);
                }
            }
            if (!started) return Failed(r, RES_NO_ANSWER);

            Answer bad = Failed(r, RES_BAD_FRAME);
            string hex = sb.ToString();
            if (!ended || hex.Length % 2 != 0 || hex.Length < 6) return bad;
            byte[] adu = new byte[hex.Length / 2];
            for (int i = 0; i < adu.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out adu[i])) return bad;
            }
            if (Lrc(adu, adu.Length - 1) != adu[adu.Length - 1]) return bad;

            byte[] pdu = new byte[adu.Length - 2];
            Array.Copy(adu, 1, pdu, 0, pdu.Length);
            return ParsePdu(r, adu[0], pdu);
        }

        // ### ETHERNET: MODBUS TCP ###

        /// <summary>
        /// a.b.c.d is kept as (a &lt;&lt; 24) | (b &lt;&lt; 16) | (c &lt;&lt; 8) | d.
        /// </summary>
        private static IPAddress ToIPAddress(uint ip)
        {
            return new IPAddress(new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip });
        }

        private static void CloseTcp(Line line)
        {
            if (line.Tcp != null) line.Tcp.Close();
            line.Tcp = null;
        }

        /// <summary>
        /// One request as Modbus TCP. The connection is kept between requests and dropped after
        /// any request that did not end with a proper answer, so a late answer never meets the
        /// next request.
        /// </summary>
        private Answer ExchangeIp(Line line, Request r)
        {
            Answer no_answer = Failed(r, RES_NO_ANSWER);
            byte[] pdu = RequestPdu(r);
            line.TransId++;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(line.TransId >> 8);
            frame[1] = (byte)line.TransId;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = r.Dev_adr;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);

            NetworkStream ns;
            try
            {
                // A connection the device has closed while idle reads as readable with no data.
                if (line.Tcp != null && line.Tcp.Client.Poll(0, SelectMode.SelectRead) && line.Tcp.Client.Available == 0)
                    CloseTcp(line);
                if (line.Tcp == null)
                {
                    TcpClient tcp = new TcpClient();
                    IAsyncResult ar = tcp.BeginConnect(ToIPAddress(line.Ip), line.Port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(TimeoutMs))
                    {
                        tcp.Close();
                        return no_answer;
                    }
                    tcp.EndConnect(ar);
                    tcp.NoDelay = true;
                    line.Tcp = tcp;
                }
                ns = line.Tcp.GetStream();
                ns.ReadTimeout = TimeoutMs;
                ns.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                CloseTcp(line);
                return no_answer;
            }

            byte[] head = new byte[7];
            int got = ReadTcp(ns, head, 7);
            if (got == 0)
            {
                CloseTcp(line);
                return no_answer;
            }
            Answer bad = Failed(r, RES_BAD_FRAME);
            int len = (head[4] << 8) | head[5];
            if (got < 7 || head[0] != frame[0] || head[1] != frame[1] || head[2] != 0 || head[3] != 0 || len < 2 || len > 258)
            {
                CloseTcp(line);
                return bad;
            }
            byte[] answer_pdu = new byte[len - 1];
            if (ReadTcp(ns, answer_pdu, answer_pdu.Length) < answer_pdu.Length)
            {
                CloseTcp(line);
                return bad;
            }
            Answer a = ParsePdu(r, head[6], answer_pdu);
            if (a.Result == RES_BAD_FRAME) CloseTcp(line);
            return a;
        }

        /// <summary>
        /// Reads count bytes; stops early on timeout or when the other side closes.
        /// </summary>
        private static int ReadTcp(NetworkStream ns, byte[] buf, int count)
        {
            int got = 0;
            try
            {
                while (got < count)
                {
                    int n = ns.Read(buf, got, count - got);
                    if (n == 0) break;
                    got += n;
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            return got;
        }

        // ### НЕ ИСПОЛЬЗУЕТСЯ ПРОГРАММОЙ ###

        public void Send2_IP_S(string szIn, uint IP_adr, ushort port, ushort req_id)
        {
            throw new NotSupportedException();
        }

        public void GetDataNum_IP(out ushort num, uint IP_adr, ushort port)
        {
            throw new NotSupportedException();
        }

        public void GetDataS_IP(out string szOut, uint IP_adr, ushort port)
        {
            throw new NotSupportedException();
        }

        public void Send2PortS_COM(string szIn, byte com, uint speed, ushort req_id)
        {
            throw new NotSupportedException();
        }

        public void GetDataNum_COM(out ushort num, ushort com)
        {
            throw new NotSupportedException();
        }

        public void GetDataS_COM(out string szOut, ushort com)
        {
            throw new NotSupportedException();
        }
    }
}
