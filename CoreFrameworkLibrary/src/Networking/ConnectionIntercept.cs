using System;

namespace CoreFrameworkLibrary.Networking
{
    using System.Net.Sockets;

    // An abstract base class to intercept communication before going to the data processor in
    // client endpoint. Mainly will be used for filtering the data coming out the class
    // on event, or alter the data before being transmitted to the Util class.
    public abstract class ConnectionIntercept : CoreClass
    {
        // for network streams to recognize patterns and mark frames, so that 
        // the remaining application logic will work on the frame objects instead of
        // working off the strams directly.
        NetworkPacketSequencer _sequencer;

        /// <summary>
        /// The sequencer is created lazily on first access and reused after that, so each intercept
        /// owns one sequencer.
        /// </summary>
        public NetworkPacketSequencer PacketSequencer 
        { 
            get
            {
                if (!Assertion.Assigned(_sequencer, false))
                {
                    _sequencer = GetPacketSequencer();
                }

                return _sequencer;
            }
        }

        protected abstract NetworkPacketSequencer GetPacketSequencer();

        public Boolean UsePacketSequencer { get; set; }

        public Boolean UseInterceptReadAndWrite { get; set; }

        /// <summary>
        /// The default read and write pass the data through unchanged. Subclasses can filter or
        /// transform it, and they report the new size in OutputSize.
        /// </summary>
        public virtual Byte[] ProcessRead(Byte[] Data, UInt32 SourceSize,out UInt32 OutputSize)
        {
            OutputSize = SourceSize;
            return Data;
        }

        public virtual Byte[] ProcessWrite(Byte[] Data, UInt32 SourceSize, out UInt32 OutputSize)
        {
            OutputSize = SourceSize;
            return Data;
        }

        public ConnectionIntercept():
            base(null, null)
        {
            // By default, incoming data is split into length-prefixed packets and left
            // untransformed.
            UsePacketSequencer = true;
            UseInterceptReadAndWrite = false;
        }

        ~ConnectionIntercept()
        {
            if (Assertion.Assigned(_sequencer, false))
            {
                _sequencer.Clear();
            }
        }
    }
}
