using System;
using Xi.Common.Support;

namespace OPCExpertServer
{
    /// <summary>
    /// This class is used to encode an OPC-DA status code from the OPC quality and the result code
    /// </summary>
    public struct XiStatusCodeFromOpcCOM
    {
        /// <summary>
        /// Layout, as used by the getters: bits 24-31 hold the status byte, bits 16-23 the flags
        /// byte and bits 0-15 the detail.
        /// </summary>
        uint _statusCode;

        /// <summary>
        /// Use to encode a StatusCode from an OPC COM status code and OPC quality.
        /// </summary>
        /// <param name="opcDaQuality">Bits 0-7 are the quality bits from the 16 bit quality code returned from an OPC COM server and include extended information.</param>
        /// <param name="hResult">This is the return hresult from an OPC COM server.</param>
        public XiStatusCodeFromOpcCOM(
            ushort opcDaQuality,
            uint hResult)
        {
            // Initialize with an invalid status code
            _statusCode = 0x94004005u;

            // If the result code indicates a failure
            if ((hResult & 0x80000000u) != 0)
            {
                // A failed hResult ignores the quality completely, and the whole hResult goes to
                // the encoder.
                _statusCode = XiStatusCodeEncoder.EncodeFailedHResultToStatusCode(hResult);
                return;
            }

            // Add the DA bits first
            _statusCode = (uint)opcDaQuality << 24;

            // If the result needs a secondary code
            if (hResult != 0)
            {
                // The switch picks the flags byte from bits 16-25 of hResult. Every case also
                // copies the low 16 bits in as the detail.
                switch (hResult & 0x03FF0000u)
                {
                    case 0x00000000:
                        _statusCode |= 0x00020000u;
                        _statusCode |= (hResult & 0xffff);
                        break;

                    case 0x00040000:
                        // Bit 30 of hResult chooses between two flag values. For example, quality
                        // 0xC0 with hResult 0x00040005 gives 0xC0050005.
                        if ((hResult & 0x40000000) == 0)
                        {
                            _statusCode |= 0x00050000u;
                            _statusCode |= (hResult & 0xffff);
                        }
                        else
                        {
                            _statusCode |= 0x00040000u;
                            _statusCode |= (hResult & 0xffff);
                        }
                        break;

                    case 0x00070000:
                        _statusCode |= 0x00060000u;
                        _statusCode |= (hResult & 0xffff);
                        break;

                    case 0x03770000:
                    case 0x07770000:
                        _statusCode |= 0x00030000u;
                        _statusCode |= (hResult & 0xffff);
                        break;

                    default:
                        // An unmatched value sets no flag bits and keeps only the detail.
                        _statusCode |= (hResult & 0xffff);
                        break;

                }
            }            
        }

        /// <summary>
        /// Gets the status code.
        /// </summary>
        public uint StatusCode
        {
            get { return _statusCode; }
        }

        /// <summary>
        /// Gets the status byte.
        /// </summary>
        public byte StatusByte
        {
            get
            {
                return (byte)((_statusCode >> 24) & 0xff);
            }
        }

        /// <summary>
        /// Gets the flags byte.
        /// </summary>
        public byte FlagsByte
        {
            get
            {
                return (byte)((_statusCode >> 16) & 0xff);
            }
        }

        /// <summary>
        /// Gets the detail bits.
        /// </summary>
        public UInt16 AdditionalDetail
        {
            get
            {
                return (UInt16)(_statusCode & 0xffff);
            }
        }
    }
}
