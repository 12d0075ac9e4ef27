// Stands in for the ModbusServer (Modbus TCP slave) of the EasyModbus fork that 033 was built against; no registry
// serves it. Written from 033's calls: four register tables indexed as the library keeps them (Modbus address n at index n + 1), Listen and
// StopListening on Port, the CoilsChanged and HoldingRegistersChanged events after a master writes, the request and
// response log ModbusLogData (newest first), and the fork's demo mode, in which discreteBool toggles and
// registerCounter counts up once a second.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EasyModbus
{
    /// <summary>One logged Modbus request or response.</summary>
    public class ModbusProtocol
    {
        public DateTime timeStamp;
        public bool request;
        public bool response;
        public ushort transactionIdentifier;
        public byte unitIdentifier;
        public byte functionCode;
        public ushort startingAdress;
        public ushort quantity;
        public byte byteCount;
        public ushort startingAddressRead;
        public ushort quantityRead;
        public ushort startingAddressWrite;
        public ushort quantityWrite;
        public ushort[] receiveCoilValues;
        public ushort[] receiveRegisterValues;
        public bool[] sendCoilValues;
        public short[] sendRegisterValues;
        public byte errorCode;
        public byte exceptionCode;
    }

    public class ModbusServer
    {
        private const int LogSize = 100;
        private readonly object tableLock = new object();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private Thread listenerThread;
        private Timer demoTimer;

        public bool[] coils = new bool[65536];
        public bool[] discreteInputs = new bool[65536];
        public short[] holdingRegisters = new short[65536];
        public short[] inputRegisters = new short[65536];

        /// <summary>Requests and responses, newest first; unused slots are null.</summary>
        public ModbusProtocol[] ModbusLogData = new ModbusProtocol[LogSize];

        /// <summary>Demo-mode bit, toggled every second while demo mode is on.</summary>
        public bool discreteBool;
        /// <summary>Demo-mode counter, counted up every second while demo mode is on.</summary>
        public int registerCounter;

        public int Port { get; set; } = 502;

        public delegate void CoilsChangedHandler(int coil, int numberOfCoils);
        public event CoilsChangedHandler CoilsChanged;

        public delegate void HoldingRegistersChangedHandler(int register, int numberOfRegisters);
        public event HoldingRegistersChangedHandler HoldingRegistersChanged;

        public void Listen()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();
            listenerThread = new Thread(AcceptClients) { IsBackground = true, Name = "Modbus server " + Port };
            listenerThread.Start();
        }

        public void StopListening()
        {
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
            SetDemoMode(false);
        }

        public void SetDemoMode(bool demoMode)
        {
            demoTimer?.Dispose();
            demoTimer = null;
            if (demoMode)
                demoTimer = new Timer(_ =>
                {
                    discreteBool = !discreteBool;
                    registerCounter = registerCounter >= short.MaxValue ? 0 : registerCounter + 1;
                }, null, 1000, 1000);
        }

        private void AcceptClients()
        {
            TcpListener current = listener;
            while (current != null)
            {
                TcpClient client;
                try
                {
                    client = current.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (clients)
                    clients.Add(client);
                new Thread(() => ServeClient(client)) { IsBackground = true }.Start();
            }
        }

        private void ServeClient(TcpClient client)
        {
            try
            {
                IPEndPoint remote = (IPEndPoint)client.Client.RemoteEndPoint;
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] header = ModbusClient.ReadExactly(stream, 7);
                    int length = (header[4] << 8) | header[5];
                    if (length < 2 || length > 254)
                        return;
                    byte[] pdu = ModbusClient.ReadExactly(stream, length - 1);
                    byte[] frame = new byte[7 + pdu.Length];
                    Array.Copy(header, frame, 7);
                    Array.Copy(pdu, 0, frame, 7, pdu.Length);
                    HandleRequest(new NetworkConnectionParameter { stream = stream, bytes = frame, portIn = remote.Port, ipAddressIn = remote.Address });
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>Answers one Modbus TCP request frame (MBAP header + PDU) and raises the change events.</summary>
        private void HandleRequest(NetworkConnectionParameter connection)
        {
            byte[] frame = connection.bytes;
            byte functionCode = frame[7];
            byte[] data = new byte[frame.Length - 8];
            Array.Copy(frame, 8, data, 0, data.Length);

            ModbusProtocol request = new ModbusProtocol
            {
                timeStamp = DateTime.Now,
                request = true,
                transactionIdentifier = (ushort)((frame[0] << 8) | frame[1]),
                unitIdentifier = frame[6],
                functionCode = functionCode
            };
            ModbusProtocol response = new ModbusProtocol
            {
                timeStamp = DateTime.Now,
                response = true,
                transactionIdentifier = request.transactionIdentifier,
                unitIdentifier = request.unitIdentifier,
                functionCode = functionCode
            };

            Action changed = null;
            byte[] answer;
            byte exception = 0;
            lock (tableLock)
                answer = Execute(functionCode, data, request, response, ref changed, ref exception);
            if (exception != 0)
            {
                answer = new byte[] { (byte)(functionCode | 0x80), exception };
                response.errorCode = answer[0];
                response.exceptionCode = exception;
                changed = null;
            }

            byte[] reply = new byte[7 + answer.Length];
            Array.Copy(frame, reply, 4);
            reply[4] = (byte)((answer.Length + 1) >> 8);
            reply[5] = (byte)(answer.Length + 1);
            reply[6] = frame[6];
            Array.Copy(answer, 0, reply, 7, answer.Length);
            connection.stream.Write(reply, 0, reply.Length);

            AddLog(request);
            AddLog(response);
            changed?.Invoke();
        }

        private byte[] Execute(byte functionCode, byte[] data, ModbusProtocol request, ModbusProtocol response, ref Action changed, ref byte exception)
        {
            int Word(int index) => index * 2 + 1 < data.Length ? (data[index * 2] << 8) | data[index * 2 + 1] : -1;
            int start = Word(0);
            int second = Word(1);
            request.startingAdress = (ushort)Math.Max(start, 0);
            request.quantity = (ushort)Math.Max(second, 0);
            response.startingAdress = request.startingAdress;
            response.quantity = request.quantity;
            // EasyModbus keeps its tables from index 1: address n is at index n + 1, and its events report that index.
            start++;

            switch (functionCode)
            {
                case 1:
                case 2:
                    {
                        if (second < 1 || second > 2000) { exception = 3; return null; }
                        if (start + second > 65536) { exception = 2; return null; }
                        bool[] table = functionCode == 1 ? coils : discreteInputs;
                        bool[] values = new bool[second];
                        Array.Copy(table, start, values, 0, second);
                        byte[] packed = ModbusClient.PackBits(values);
                        byte[] answer = new byte[2 + packed.Length];
                        answer[0] = functionCode;
                        answer[1] = (byte)packed.Length;
                        Array.Copy(packed, 0, answer, 2, packed.Length);
                        response.byteCount = (byte)packed.Length;
                        response.sendCoilValues = values;
                        return answer;
                    }
                case 3:
                case 4:
                    {
                        if (second < 1 || second > 125) { exception = 3; return null; }
                        if (start + second > 65536) { exception = 2; return null; }
                        short[] table = functionCode == 3 ? holdingRegisters : inputRegisters;
                        short[] values = new short[second];
                        Array.Copy(table, start, values, 0, second);
                        response.byteCount = (byte)(second * 2);
                        response.sendRegisterValues = values;
                        return RegisterAnswer(functionCode, values);
                    }
                case 5:
                    {
                        if (second != 0x0000 && second != 0xFF00) { exception = 3; return null; }
                        if (start < 1) { exception = 2; return null; }
                        coils[start] = second == 0xFF00;
                        request.receiveCoilValues = new ushort[] { (ushort)second };
                        response.receiveCoilValues = request.receiveCoilValues;
                        int coil = start;
                        changed = () => CoilsChanged?.Invoke(coil, 1);
                        return Echo(functionCode, data, 4);
                    }
                case 6:
                    {
                        if (start < 1 || second < 0) { exception = 3; return null; }
                        holdingRegisters[start] = (short)second;
                        request.receiveRegisterValues = new ushort[] { (ushort)second };
                        response.receiveRegisterValues = request.receiveRegisterValues;
                        int register = start;
                        changed = () => HoldingRegistersChanged?.Invoke(register, 1);
                        return Echo(functionCode, data, 4);
                    }
                case 15:
                    {
                        if (second < 1 || second > 1968 || data.Length < 5 || data[4] != (second + 7) / 8 || data.Length < 5 + data[4]) { exception = 3; return null; }
                        if (start + second > 65536) { exception = 2; return null; }
                        request.byteCount = data[4];
                        request.receiveCoilValues = new ushort[(data[4] + 1) / 2];
                        for (int i = 0; i < data[4]; i++)
                            request.receiveCoilValues[i / 2] |= (ushort)(data[5 + i] << (i % 2 == 0 ? 0 : 8));
                        for (int i = 0; i < second; i++)
                            coils[start + i] = (data[5 + i / 8] & (1 << (i % 8))) != 0;
                        int coil = start, count = second;
                        changed = () => CoilsChanged?.Invoke(coil, count);
                        return Echo(functionCode, data, 4);
                    }
                case 16:
                    {
                        if (second < 1 || second > 123 || data.Length < 5 || data[4] != second * 2 || data.Length < 5 + data[4]) { exception = 3; return null; }
                        if (start + second > 65536) { exception = 2; return null; }
                        request.byteCount = data[4];
                        request.receiveRegisterValues = new ushort[second];
                        for (int i = 0; i < second; i++)
                        {
                            request.receiveRegisterValues[i] = (ushort)((data[5 + i * 2] << 8) | data[6 + i * 2]);
                            holdingRegisters[start + i] = (short)request.receiveRegisterValues[i];
                        }
                        int register = start, count = second;
                        changed = () => HoldingRegistersChanged?.Invoke(register, count);
                        return Echo(functionCode, data, 4);
                    }
                case 23:
                    {
                        int writeStart = Word(2) + 1, writeCount = Word(3);
                        if (second < 1 || second > 125 || writeCount < 1 || writeCount > 121 || data.Length < 9 || data[8] != writeCount * 2 || data.Length < 9 + data[8]) { exception = 3; return null; }
                        if (start + second > 65536 || writeStart + writeCount > 65536) { exception = 2; return null; }
                        request.startingAddressRead = (ushort)start;
                        request.quantityRead = (ushort)second;
                        request.startingAddressWrite = (ushort)writeStart;
                        request.quantityWrite = (ushort)writeCount;
                        request.byteCount = data[8];
                        request.receiveRegisterValues = new ushort[writeCount];
                        for (int i = 0; i < writeCount; i++)
                        {
                            request.receiveRegisterValues[i] = (ushort)((data[9 + i * 2] << 8) | data[10 + i * 2]);
                            holdingRegisters[writeStart + i] = (short)request.receiveRegisterValues[i];
                        }
                        short[] values = new short[second];
                        Array.Copy(holdingRegisters, start, values, 0, second);
                        response.byteCount = (byte)(second * 2);
                        response.sendRegisterValues = values;
                        int register = writeStart, count = writeCount;
                        changed = () => HoldingRegistersChanged?.Invoke(register, count);
                        return RegisterAnswer(functionCode, values);
                    }
                default:
                    exception = 1;
                    return null;
            }
        }

        private static byte[] RegisterAnswer(byte functionCode, short[] values)
        {
            byte[] answer = new byte[2 + values.Length * 2];
            answer[0] = functionCode;
            answer[1] = (byte)(values.Length * 2);
            for (int i = 0; i < values.Length; i++)
            {
                answer[2 + i * 2] = (byte)(values[i] >> 8);
                answer[3 + i * 2] = (byte)values[i];
            }
            return answer;
        }

        private static byte[] Echo(byte functionCode, byte[] data, int count)
        {
            byte[] answer = new byte[1 + count];
            answer[0] = functionCode;
            Array.Copy(data, 0, answer, 1, count);
            return answer;
        }

        private void AddLog(ModbusProtocol entry)
        {
            lock (ModbusLogData)
            {
                Array.Copy(ModbusLogData, 0, ModbusLogData, 1, ModbusLogData.Length - 1);
                ModbusLogData[0] = entry;
            }
        }
    }
}
