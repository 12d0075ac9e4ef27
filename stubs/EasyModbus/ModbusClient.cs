// Stands in for EasyModbus's ModbusClient (a Modbus master), which no registry serves. Written from what 032 and 051
// call: Modbus TCP (MBAP header) or Modbus RTU on a serial line (unit id + PDU + CRC-16), the read and write function
// codes 1, 2, 3, 4, 5, 6, 15 and 16, and the static register converters. Multi-register values keep their lowest
// 16 bits in the first register; strings hold two characters per register, the first one in the high byte.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using EasyModbus.Exceptions;

namespace EasyModbus
{
    public class ModbusClient
    {
        private TcpClient tcpClient;
        private NetworkStream stream;
        private readonly SerialPort serialport;
        private ushort transactionIdentifier;
        private readonly object transactionLock = new object();

        /// <summary>Last frame received from the slave.</summary>
        public byte[] receiveData = new byte[0];
        /// <summary>Last frame sent to the slave.</summary>
        public byte[] sendData = new byte[0];

        public ModbusClient()
        {
        }

        public ModbusClient(string ipAddress, int port)
        {
            IPAddress = ipAddress;
            Port = port;
        }

        public ModbusClient(string serialPort)
        {
            serialport = new SerialPort(serialPort, 9600, Parity.Even, 8, StopBits.One);
        }

        public string IPAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 502;
        public byte UnitIdentifier { get; set; } = 1;
        /// <summary>Connect and read/write timeout in milliseconds.</summary>
        public int ConnectionTimeout { get; set; } = 1000;
        public bool Connected { get; private set; }

        public int Baudrate
        {
            get { return serialport?.BaudRate ?? 9600; }
            set { if (serialport != null) serialport.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return serialport?.Parity ?? Parity.Even; }
            set { if (serialport != null) serialport.Parity = value; }
        }

        public StopBits StopBits
        {
            get { return serialport?.StopBits ?? StopBits.One; }
            set { if (serialport != null) serialport.StopBits = value; }
        }

        public void Connect()
        {
            if (serialport != null)
            {
                if (!serialport.IsOpen)
                {
                    serialport.ReadTimeout = ConnectionTimeout;
                    serialport.WriteTimeout = ConnectionTimeout;
                    serialport.Open();
                }
                Connected = true;
                return;
            }

            Disconnect();
            tcpClient = new TcpClient();
            try
            {
                if (!tcpClient.ConnectAsync(IPAddress, Port).Wait(ConnectionTimeout))
                    throw new TimeoutException("No connection to " + ToString() + " within " + ConnectionTimeout + " ms");
            }
            catch (AggregateException e)
            {
                tcpClient.Close();
                tcpClient = null;
                throw e.InnerException;
            }
            catch
            {
                tcpClient.Close();
                tcpClient = null;
                throw;
            }
            tcpClient.ReceiveTimeout = ConnectionTimeout;
            tcpClient.SendTimeout = ConnectionTimeout;
            stream = tcpClient.GetStream();
            stream.ReadTimeout = ConnectionTimeout;
            stream.WriteTimeout = ConnectionTimeout;
            Connected = true;
        }

        public void Disconnect()
        {
            if (serialport != null)
            {
                if (serialport.IsOpen)
                    serialport.Close();
            }
            stream?.Close();
            tcpClient?.Close();
            stream = null;
            tcpClient = null;
            Connected = false;
        }

        public override string ToString()
        {
            return serialport != null ? serialport.PortName : IPAddress + ":" + Port;
        }

        #region Function codes
        public bool[] ReadCoils(int startingAddress, int quantity)
        {
            return ReadBits(1, startingAddress, quantity);
        }

        public bool[] ReadDiscreteInputs(int startingAddress, int quantity)
        {
            return ReadBits(2, startingAddress, quantity);
        }

        public int[] ReadHoldingRegisters(int startingAddress, int quantity)
        {
            return ReadRegisters(3, startingAddress, quantity);
        }

        public int[] ReadInputRegisters(int startingAddress, int quantity)
        {
            return ReadRegisters(4, startingAddress, quantity);
        }

        public void WriteSingleCoil(int startingAddress, bool value)
        {
            Transact(5, Words(startingAddress, value ? 0xFF00 : 0x0000));
        }

        public void WriteSingleRegister(int startingAddress, int value)
        {
            Transact(6, Words(startingAddress, value));
        }

        public void WriteMultipleCoils(int startingAddress, bool[] values)
        {
            byte[] packed = PackBits(values);
            byte[] data = new byte[5 + packed.Length];
            Array.Copy(Words(startingAddress, values.Length), data, 4);
            data[4] = (byte)packed.Length;
            Array.Copy(packed, 0, data, 5, packed.Length);
            Transact(15, data);
        }

        public void WriteMultipleRegisters(int startingAddress, int[] values)
        {
            byte[] data = new byte[5 + values.Length * 2];
            Array.Copy(Words(startingAddress, values.Length), data, 4);
            data[4] = (byte)(values.Length * 2);
            for (int i = 0; i < values.Length; i++)
            {
                data[5 + i * 2] = (byte)(values[i] >> 8);
                data[6 + i * 2] = (byte)values[i];
            }
            Transact(16, data);
        }

        private bool[] ReadBits(byte functionCode, int startingAddress, int quantity)
        {
            byte[] answer = Transact(functionCode, Words(startingAddress, quantity));
            bool[] result = new bool[quantity];
            for (int i = 0; i < quantity; i++)
                result[i] = (answer[1 + i / 8] & (1 << (i % 8))) != 0;
            return result;
        }

        private int[] ReadRegisters(byte functionCode, int startingAddress, int quantity)
        {
            byte[] answer = Transact(functionCode, Words(startingAddress, quantity));
            int[] result = new int[quantity];
            for (int i = 0; i < quantity; i++)
                result[i] = (short)((answer[1 + i * 2] << 8) | answer[2 + i * 2]);
            return result;
        }

        internal static byte[] PackBits(bool[] values)
        {
            byte[] packed = new byte[(values.Length + 7) / 8];
            for (int i = 0; i < values.Length; i++)
                if (values[i])
                    packed[i / 8] |= (byte)(1 << (i % 8));
            return packed;
        }

        private static byte[] Words(int first, int second)
        {
            return new byte[] { (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second };
        }
        #endregion

        #region Framing
        /// <summary>
        /// Sends one request PDU (function code + data) and returns the data of the answer, without its function code.
        /// </summary>
        private byte[] Transact(byte functionCode, byte[] data)
        {
            if (!Connected)
                throw new InvalidOperationException("Not connected to " + ToString());

            lock (transactionLock)
            {
                byte[] pdu = serialport != null ? TransactRtu(functionCode, data) : TransactTcp(functionCode, data);
                if (pdu[0] == (functionCode | 0x80))
                {
                    byte code = pdu.Length > 1 ? pdu[1] : (byte)0;
                    if (code == 1)
                        throw new FunctionCodeNotSupportedException("Function code " + functionCode + " not supported by " + ToString());
                    throw new ModbusException(code, "Slave " + ToString() + " answered function code " + functionCode + " with exception code " + code);
                }
                if (pdu[0] != functionCode)
                    throw new IOException("Answer of " + ToString() + " has function code " + pdu[0] + " instead of " + functionCode);
                byte[] answer = new byte[pdu.Length - 1];
                Array.Copy(pdu, 1, answer, 0, answer.Length);
                return answer;
            }
        }

        private byte[] TransactTcp(byte functionCode, byte[] data)
        {
            ushort id = unchecked(++transactionIdentifier);
            int length = 2 + data.Length;
            byte[] frame = new byte[6 + length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)(length >> 8);
            frame[5] = (byte)length;
            frame[6] = UnitIdentifier;
            frame[7] = functionCode;
            Array.Copy(data, 0, frame, 8, data.Length);
            sendData = frame;

            try
            {
                stream.Write(frame, 0, frame.Length);
                byte[] header = ReadExactly(stream, 7);
                int answerLength = (header[4] << 8) | header[5];
                if (answerLength < 2)
                    throw new IOException("Malformed Modbus TCP header from " + ToString());
                byte[] pdu = ReadExactly(stream, answerLength - 1);
                byte[] received = new byte[7 + pdu.Length];
                Array.Copy(header, received, 7);
                Array.Copy(pdu, 0, received, 7, pdu.Length);
                receiveData = received;
                if (header[0] != frame[0] || header[1] != frame[1])
                    throw new IOException("Transaction identifier mismatch from " + ToString());
                return pdu;
            }
            catch (IOException)
            {
                Disconnect();
                throw;
            }
        }

        private byte[] TransactRtu(byte functionCode, byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            frame[0] = UnitIdentifier;
            frame[1] = functionCode;
            Array.Copy(data, 0, frame, 2, data.Length);
            ushort crc = CalculateCrc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            sendData = frame;

            serialport.DiscardInBuffer();
            serialport.Write(frame, 0, frame.Length);

            Stream port = serialport.BaseStream;
            MemoryStream answer = new MemoryStream();
            byte[] head = ReadExactly(port, 2);
            answer.Write(head, 0, 2);
            byte[] body;
            if ((head[1] & 0x80) != 0)
                body = ReadExactly(port, 1);
            else if (head[1] <= 4)
            {
                byte[] count = ReadExactly(port, 1);
                answer.Write(count, 0, 1);
                body = ReadExactly(port, count[0]);
            }
            else
                body = ReadExactly(port, 4);
            answer.Write(body, 0, body.Length);
            answer.Write(new byte[2], 0, 2);
            byte[] received = answer.ToArray();
            byte[] crcBytes = ReadExactly(port, 2);
            received[received.Length - 2] = crcBytes[0];
            received[received.Length - 1] = crcBytes[1];
            receiveData = received;

            ushort expected = CalculateCrc(received, received.Length - 2);
            if (crcBytes[0] != (byte)expected || crcBytes[1] != (byte)(expected >> 8))
                throw new IOException("CRC check failed on the answer of " + ToString());
            if (received[0] != UnitIdentifier)
                throw new IOException("Answer from unit " + received[0] + " instead of " + UnitIdentifier);

            byte[] pdu = new byte[received.Length - 3];
            Array.Copy(received, 1, pdu, 0, pdu.Length);
            return pdu;
        }

        internal static byte[] ReadExactly(Stream source, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = source.Read(buffer, offset, count - offset);
                if (read <= 0)
                    throw new IOException("Connection closed by the remote side");
                offset += read;
            }
            return buffer;
        }

        /// <summary>Modbus RTU CRC-16 (polynomial 0xA001, start 0xFFFF), sent low byte first.</summary>
        public static ushort CalculateCrc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
        #endregion

        #region Converters
        public static int ConvertRegistersToInt(int[] registers)
        {
            return ((registers[1] & 0xFFFF) << 16) | (registers[0] & 0xFFFF);
        }

        public static long ConvertRegistersToLong(int[] registers)
        {
            long result = 0;
            for (int i = 3; i >= 0; i--)
                result = (result << 16) | (long)(registers[i] & 0xFFFF);
            return result;
        }

        public static float ConvertRegistersToFloat(int[] registers)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(ConvertRegistersToInt(registers)), 0);
        }

        public static double ConvertRegistersToDouble(int[] registers)
        {
            return BitConverter.Int64BitsToDouble(ConvertRegistersToLong(registers));
        }

        public static string ConvertRegistersToString(int[] registers, int offset, int stringLength)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < stringLength; i++)
            {
                int register = registers[offset + i / 2];
                char c = (char)(i % 2 == 0 ? (register >> 8) & 0xFF : register & 0xFF);
                if (c == '\0')
                    break;
                result.Append(c);
            }
            return result.ToString();
        }

        public static int[] ConvertIntToRegisters(int value)
        {
            return new int[] { (short)(value & 0xFFFF), (short)(value >> 16) };
        }

        public static int[] ConvertLongToRegisters(long value)
        {
            int[] registers = new int[4];
            for (int i = 0; i < 4; i++)
                registers[i] = (short)((value >> (16 * i)) & 0xFFFF);
            return registers;
        }

        public static int[] ConvertFloatToRegisters(float value)
        {
            return ConvertIntToRegisters(BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        }

        public static int[] ConvertDoubleToRegisters(double value)
        {
            return ConvertLongToRegisters(BitConverter.DoubleToInt64Bits(value));
        }

        public static int[] ConvertStringToRegisters(string value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(value ?? "");
            int[] registers = new int[(bytes.Length + 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
                registers[i / 2] |= i % 2 == 0 ? bytes[i] << 8 : bytes[i];
            for (int i = 0; i < registers.Length; i++)
                registers[i] = (short)registers[i];
            return registers;
        }
        #endregion
    }
}
