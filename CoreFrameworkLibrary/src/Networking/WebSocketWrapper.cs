/*
 * Builds a WebSocket frame around a whole payload: a byte holding the FIN bit and the opcode, a
 * length in 7, 16 or 64 bits, then the payload copied in, with no masking key.
 */
using System;

namespace CoreFrameworkLibrary.Networking
{
    public static class WebSocketWrapper
    {
        /// <summary>
        /// The frame opcodes of RFC 6455, section 5.2.
        /// </summary>
        public enum OPCODE_DType : byte
        {
            CONTINUATION_FRAME = 0x0,
            TEXT_FRAME = 0x1,
            BINARY_FRAME = 0x2,
            CONNECTION_CLOSE = 0x8,
            PING = 0x9,
            PONG = 0xA
        }

        public class RFC_6455
        {
            /// <summary>
            /// Frames Data as one final, unmasked frame, as a server sends it to a client.
            /// </summary>
            public static byte[] GetWrappedData(byte[] Data, OPCODE_DType OpCode)
            {
                // Example: 100 bytes need a 2-byte header, 300 bytes a 4-byte one (126, 0x01,
                // 0x2C), and 70000 bytes a 10-byte one (127, then eight length bytes, most
                // significant first).
                int HeaderSize = Data.Length < 126 ? 2 : (Data.Length <= UInt16.MaxValue ? 4 : 10);
                byte[] Frame = new byte[HeaderSize + Data.Length];
                // 0x80 is the FIN bit, so a text frame starts with 0x81; the mask bit in byte 1
                // stays 0.
                Frame[0] = (byte)(0x80 | (byte)OpCode);
                if (HeaderSize == 2)
                {
                    Frame[1] = (byte)Data.Length;
                }
                else if (HeaderSize == 4)
                {
                    Frame[1] = 126;
                    Frame[2] = (byte)(Data.Length >> 8);
                    Frame[3] = (byte)Data.Length;
                }
                else
                {
                    Frame[1] = 127;
                    ulong Length = (ulong)Data.Length;
                    for (int i = 0; i < 8; i++)
                        Frame[2 + i] = (byte)(Length >> (8 * (7 - i)));
                }
                Array.Copy(Data, 0, Frame, HeaderSize, Data.Length);
                return Frame;
            }
        }
    }
}
