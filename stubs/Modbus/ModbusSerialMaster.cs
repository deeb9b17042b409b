// Stand-in for the NModbus library (not served by the package registry here): the part of
// Modbus.Device.ModbusSerialMaster the configurator calls, a working Modbus RTU master.
using System;
using System.IO;
using System.IO.Ports;
using Argo.Checksums;

namespace Modbus.Device
{
    public class ModbusTransport
    {
        /// <summary>
        /// This ReadTimeout is a value of its own (default 1000 ms) that Exchange spreads over its
        /// reads. In NModbus it is the serial port's own read timeout.
        /// </summary>
        public int ReadTimeout { get; set; } = 1000;
    }

    public class ModbusSerialMaster
    {
        private readonly SerialPort _port;

        private ModbusSerialMaster(SerialPort port)
        {
            _port = port;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort port)
        {
            return new ModbusSerialMaster(port);
        }

        public ModbusTransport Transport { get; } = new ModbusTransport();

        /// <summary>
        /// The count is not checked here, unlike NModbus, which rejects numberOfPoints outside 1 to
        /// 125 with an ArgumentException.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 3, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(slaveAddress, 4, startAddress, numberOfPoints);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            byte[] answer = Exchange(slaveAddress, 6, registerAddress, value, 8);
            if (answer[4] != (byte)(value >> 8) || answer[5] != (byte)value)
                throw new IOException("Modbus: ответ не совпадает с записанным значением");
        }

        private ushort[] ReadRegisters(byte slave, byte function, ushort start, ushort count)
        {
            byte[] answer = Exchange(slave, function, start, count, 5 + count * 2);
            if (answer[2] != count * 2)
                throw new IOException("Modbus: неверная длина ответа");
            ushort[] res = new ushort[count];
            for (int i = 0; i < count; i++)
                res[i] = (ushort)(answer[3 + i * 2] << 8 | answer[4 + i * 2]);
            return res;
        }

        /// <summary>Запрос [адрес, функция, 2 байта, 2 байта, CRC]; ответ проверяется по адресу, функции и CRC.</summary>
        private byte[] Exchange(byte slave, byte function, ushort a, ushort b, int answerLength)
        {
            byte[] query = { slave, function, (byte)(a >> 8), (byte)a, (byte)(b >> 8), (byte)b, 0, 0 };
            Array.Copy(ModbusCRC16.Compute(query, 0, 6), 0, query, 6, 2);
            _port.DiscardInBuffer();
            _port.Write(query, 0, query.Length);

            byte[] answer = new byte[answerLength];
            int count = 0;
            DateTime end = DateTime.Now.AddMilliseconds(Transport.ReadTimeout);
            while (count < answerLength)
            {
                int wait = (int)(end - DateTime.Now).TotalMilliseconds;
                if (wait <= 0)
                    throw new TimeoutException("Modbus: нет ответа от устройства " + slave);
                _port.ReadTimeout = wait;
                count += _port.Read(answer, count, answerLength - count);
                if (count >= 5 && answer[1] == (function | 0x80))
                {
                    answerLength = 5;
                    break;
                }
            }
            byte[] crc = ModbusCRC16.Compute(answer, 0, answerLength - 2);
            if (answer[0] != slave || crc[0] != answer[answerLength - 2] || crc[1] != answer[answerLength - 1])
                throw new IOException("Modbus: ошибка контрольной суммы ответа");
            // NModbus reports an exception reply as SlaveException, not IOException.
            if (answer[1] == (function | 0x80))
                throw new IOException("Modbus: устройство вернуло исключение " + answer[2]);
            return answer;
        }
    }
}
