using System;
using System.Linq;
using System.Text;

namespace CoreFrameworkLibrary.Networking
{
    using System.Net.Sockets;
    using CoreFrameworkLibrary.Interfaces;

    public class NetworkPacketSequencer : CoreClass 
    {
        private byte[] DataBuffer;       // this should be initialized by size
        private UInt32 PacketLength;     // packets are populated to this buffer stream continuously
        private UInt32 BufferLength;     // until a valid packet is read.
 
        public UInt32 LengthFieldSize { get; set; }
        public UInt32 LengthFieldPosition { get; set; }
        public Boolean IsByteSwapRequired { get; set; }
        public UInt32 OuterHeaderSize { get; set; }
        
        public Boolean IsValidPacket
        {
            // A packet is ready only once the length has been decoded and at least that many bytes
            // are buffered.
            get { return (PacketLength > 0) && (BufferLength >= PacketLength); }
        }

        public void SetLengthField(UInt32 Length, UInt32 Position, bool ByteSwap = false, UInt32 HeaderSize = 0)
        {
            LengthFieldSize = Length;
            LengthFieldPosition = Position;
            IsByteSwapRequired = ByteSwap;
            OuterHeaderSize = HeaderSize;
        }

        // Generic function to re-assemble variable length packets to fixed length.
        // We take a fixed length buffer object in this object constructor and use that to
        // copy data from the socket to this buffer. 
        // This function has logic to fetch single or multiple packets from the incoming
        // data stream. This function will auto adjust the packets that are not assembled.
        // Output of this function is a valid packet (assembled if incoming are splitted)
        // The End of packet is determined by PacketBufferLength field. With out this parameter
        // we cannot create a packet from this object. I.e when the value of this parameter
        // is not assigned we cannot create a packet from this object.
        public void ProcessPacket(Byte[] Buffer,UInt32 Length)
        {
            // Chunks must be strictly smaller than the buffer. When the data buffered with the
            // chunk would overflow it, the buffer grows to hold both.
            if (!(Length < DataBuffer.Length)) throw new NotSupportedException("Length: " + Length.ToString() + " >= Buffer length " + DataBuffer.Length.ToString());
            try
            {
                if (BufferLength + Length > DataBuffer.Length) Array.Resize(ref DataBuffer, (int)(BufferLength + Length));
                Array.Copy(Buffer, 0, DataBuffer, BufferLength, Length);
                BufferLength += Length;
                // The length is decoded only once the whole length field has arrived, and only
                // once per packet.
                if((PacketLength == 0) && (BufferLength >= LengthFieldEnd))
                {
                    AssignPacketLength();
                }

            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + ": Exception while processing packet. " + e.Message, LogType.Exception);
            }
        }

        // Where the length field ends: size 5's text is OuterHeaderSize characters long.
        private UInt32 LengthFieldEnd
        {
            get { return LengthFieldPosition + (LengthFieldSize == 5 ? OuterHeaderSize : LengthFieldSize); }
        }

        public void Clear()
        {
            BufferLength = 0;
            PacketLength = 0;
        }

        // before using this Object we have to ensure that the Buffer length is set already
        public void SetBufferSize(int BufferLength)
        {
            // Resizing would drop buffered bytes, so a new size is refused while data is pending.
            if (this.BufferLength != 0) throw new NotSupportedException("Already buffer available in sequencer. Clear that first.");

            DataBuffer = new byte[BufferLength];
            Clear();
        }
     
        // To read the buffer stream call the GetValidPacket() method. If this function returns NULL 
        // then there is packet available some thing wrong with the input. So ignore it.
        public Byte[] GetValidPacket(out UInt32 piPacketSize)
        {
            // A zero field size means SetLengthField was never called, and no packet boundary can
            // be found.
            Assertion.Check(LengthFieldSize != 0, "Length Field can not be zero");

            piPacketSize = 0;
            if (IsValidPacket)
            {
                try
                {
                    Byte[] ReturnValue = new Byte[PacketLength];
                    Array.Copy(DataBuffer, 0, ReturnValue, 0, PacketLength);
                    piPacketSize = PacketLength;

                    // Copy the Data to the front, we have to use the packet size property to copy the correct
                    // length.
                    Array.Copy(DataBuffer, PacketLength, DataBuffer, 0, DataBuffer.Length - PacketLength);
                    // if the buffer length is more then we have to reset the length

                    BufferLength -= PacketLength;
                    PacketLength = 0;

                    // if the buffer length is available enough to assemble the packet lenght field then assign the length field
                    if (BufferLength >= LengthFieldEnd)
                    {
                        AssignPacketLength();
                    }

                    return ReturnValue;
                }
                catch (Exception e)
                {
                    this.Logger.WriteLog(this.ToString() + ": Exception in GetValidPacket. " + e.Message, Interfaces.LogType.Exception );
                    // Rethrowing with "throw e" resets the stack trace to this method.
                    throw e;
                }
            }
            else
            {
                return null;
            }
        }

        // Binary data available in the buffer need to be extracted here. We only hnadle UInt16 and UInt32 here.
        // Can add the byte length here.
        // Assuming that our packet buffer type starts from 0 index.
        private void AssignPacketLength()
        {
            // The decoded value counts the bytes after the outer header. For example, with
            // HeaderSize 4 and a field value of 100, the packet is 104 bytes long.
            switch (LengthFieldSize)
            {
                case 1:
                    {
                        PacketLength = DataBuffer[LengthFieldPosition] + OuterHeaderSize;
                        break;
                    }
                case 2:
                    {
                        UInt16 packetsize = BitConverter.ToUInt16(DataBuffer, (int)LengthFieldPosition);
                        if(IsByteSwapRequired)
                        {
                            // BitConverter uses machine byte order, so a swap reads a big-endian
                            // field on a little-endian host.
                            packetsize = BitConverter.ToUInt16(BitConverter.GetBytes(packetsize).Reverse().ToArray(), 0);
                        }

                        PacketLength = packetsize + OuterHeaderSize;
                        break;
                    }
                            
                case 4:
                    {
                        // Copies the larger field (int32) to the uint32 variable
                        PacketLength = BitConverter.ToUInt32(DataBuffer, (int)LengthFieldPosition);
                        if (IsByteSwapRequired)
                        {
                            PacketLength = BitConverter.ToUInt32(BitConverter.GetBytes(PacketLength).Reverse().ToArray(), 0);
                        }
                        // The sum is computed in 64 bits so that a huge length cannot wrap past
                        // the buffer-size check.
                        if ((UInt64)PacketLength + OuterHeaderSize > (UInt64)DataBuffer.Length)
                        {
                            PacketLength = 0;
                        }
                        else
                        {
                            PacketLength += OuterHeaderSize;
                        }

                        break;
                    }
                // Size 5 marks an ASCII decimal length. Its text is OuterHeaderSize characters
                // long starting at the field position; text that is not a number gives 0.
                case 5:
                    {
                        UInt32 TextLength;
                        PacketLength = UInt32.TryParse(Encoding.ASCII.GetString(DataBuffer, (int)LengthFieldPosition, (int)OuterHeaderSize), out TextLength) ? TextLength + OuterHeaderSize : 0;
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("Field Size greater than 4 is not supported.");
                    }
            }

            // A length that is zero or cannot fit in the buffer can never form a packet,
            // so the buffered data is dropped to keep the stream moving.
            if (PacketLength == 0 || PacketLength > DataBuffer.Length)
            {
                Logger.WriteLog(this.ToString() + ": Invalid packet length " + PacketLength.ToString() + ", buffered data discarded.", LogType.Exception);
                Clear();
            }
        }

        /// <summary>
        /// The buffer starts at 8192 bytes until SetBufferSize replaces it; the length field stays
        /// unset until SetLengthField is called.
        /// </summary>
        public NetworkPacketSequencer():
            base(null, null)
        {
            DataBuffer = new Byte[8192];
            BufferLength = 0;
            PacketLength = 0;

            LengthFieldSize = 0;
            LengthFieldPosition = 0;
        }
    }

   

   
}
