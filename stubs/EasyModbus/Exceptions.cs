// Stands in for the exception types of the EasyModbus library (namespace EasyModbus.Exceptions), which no registry
// serves. 051 catches FunctionCodeNotSupportedException; the client throws ModbusException for the other exception
// codes a slave answers with.
using System;

namespace EasyModbus.Exceptions
{
    /// <summary>A slave answered a request with a Modbus exception code.</summary>
    public class ModbusException : Exception
    {
        public ModbusException(byte exceptionCode, string message) : base(message)
        {
            ExceptionCode = exceptionCode;
        }

        public byte ExceptionCode { get; }
    }

    /// <summary>A slave answered with exception code 1 (illegal function).</summary>
    public class FunctionCodeNotSupportedException : ModbusException
    {
        public FunctionCodeNotSupportedException(string message) : base(1, message)
        {
        }
    }
}
