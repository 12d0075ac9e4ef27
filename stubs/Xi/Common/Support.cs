// Stand-in for the Xi SDK support library (Xi.Common.Support): status code encoding/decoding and fault helpers.
// Only the members the project calls.
using System.ServiceModel;
using Xi.Contracts.Data;

namespace Xi.Common.Support
{
    /// <summary>Turns HRESULTs into Xi status codes.</summary>
    public static class XiStatusCodeEncoder
    {
        /// <summary>Flags byte that marks a status code built from a failed HRESULT.</summary>
        public const byte FailedHResultFlag = 0x80;

        /// <summary>Bad quality (status byte 0), the failed-HRESULT flag, and the HRESULT's code as the detail.</summary>
        public static uint EncodeFailedHResultToStatusCode(uint hResult)
        {
            return XiStatusCode.MakeStatusCode(0, FailedHResultFlag, (ushort)(hResult & 0xFFFF));
        }
    }

    /// <summary>Reads the parts of an Xi status code.</summary>
    public class XiStatusCodeDecoder
    {
        private readonly uint _statusCode;
        public XiStatusCodeDecoder(uint statusCode) { _statusCode = statusCode; }

        public uint StatusCode { get { return _statusCode; } }
        /// <summary>The status byte is the OPC DA quality (quality bits and limit bits).</summary>
        public ushort OpcDaQuality { get { return (ushort)((_statusCode >> 24) & 0xFF); } }
        public byte FlagsByte { get { return (byte)((_statusCode >> 16) & 0xFF); } }
        public ushort AdditionalDetail { get { return (ushort)(_statusCode & 0xFFFF); } }
    }

    /// <summary>Builds the faults an Xi server throws, and tests result codes.</summary>
    public static class FaultHelpers
    {
        public const uint E_FAIL = 0x80004005;

        public static FaultException<XiFault> Create(uint errorCode, string errorText)
        {
            return new FaultException<XiFault>(new XiFault(errorCode, errorText), new FaultReason(errorText));
        }

        public static FaultException<XiFault> Create(string errorText)
        {
            return Create(E_FAIL, errorText);
        }

        /// <summary>True for a result code (HRESULT) whose severity bit is clear.</summary>
        public static bool Succeeded(uint resultCode) { return (resultCode & 0x80000000u) == 0; }
        public static bool Succeeded(long resultCode) { return Succeeded((uint)resultCode); }
    }
}
