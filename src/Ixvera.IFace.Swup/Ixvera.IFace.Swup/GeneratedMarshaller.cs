/*
 * Turns values into bytes and back for the swup settings interface. Primitive marshallers write
 * fixed-size little-endian values and length-prefixed UTF-8 strings, while SettingsMarshaller
 * sends an object as a 4-byte id only. On the client side, a call on SettingsProxy writes a 9-byte
 * header (stub id, module id byte, function id) and then its arguments, sends it through the
 * ConnectionHandler and decodes the reply. On the server side, SettingsStub.Receive reads the
 * module byte and function id, decodes the same arguments, calls the real ISettings and encodes
 * the result. Nothing on the wire marks field boundaries, so both sides must write and read fields
 * in identical order and size. The proxy counts references locally and reports the total in one
 * REMOVE_REF message, which the stub subtracts through the connection handler.
 */
namespace Ixvera.IFace.Swup
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;




    /// <summary>
    /// Writes and reads one raw byte. The request header's module id goes through it on both sides.
    /// </summary>
    internal static class ByteMarshaller
    {
        internal static int SizeOf(byte value)
        {
            return 1;
        }

        internal static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write( value );
        }

        internal static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }
    /// <summary>
    /// BinaryWriter stores a bool as one byte (1 or 0), and ReadBoolean treats any nonzero byte as
    /// true, which is why SizeOf is 1.
    /// </summary>
    internal static class BoolMarshaller
    {
        internal static int SizeOf(bool value)
        {
            return 1;
        }

        internal static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write( value );
        }

        internal static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }
    /// <summary>
    /// BinaryWriter writes an int as four little-endian bytes. Stub ids, function ids and reference
    /// counts in message headers all pass through here.
    /// </summary>
    internal static class IntMarshaller
    {
        internal static int SizeOf(int value)
        {
            return 4;
        }

        internal static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write( value );
        }

        internal static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }
    internal static class LongMarshaller
    {
        internal static int SizeOf(long value)
        {
            return 8;
        }

        internal static void Encode(BinaryWriter toSend, long value, ConnectionHandler ch)
        {
            toSend.Write( value );
        }

        internal static long Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt64();
        }
    }
    /// <summary>
    /// A double travels as its 8-byte IEEE 754 bit pattern, so values come back exactly as sent.
    /// </summary>
    internal static class DoubleMarshaller
    {
        internal static int SizeOf(double value)
        {
            return 8;
        }

        internal static void Encode(BinaryWriter toSend, double value, ConnectionHandler ch)
        {
            toSend.Write( value );
        }

        internal static double Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadDouble();
        }
    }
    /// <summary>
    /// A string travels as a 4-byte byte count followed by that many UTF-8 bytes, with no
    /// terminator.
    /// </summary>
    internal static class StringMarshaller
    {
        internal static int SizeOf(string value)
        {
            // Counts encoded bytes, not characters: "abc" gives 4 + 3 = 7, while "é" gives 4 + 2 =
            // 6. Callers size buffers from this, so it must agree with Encode.
            return 4 + System.Text.Encoding.UTF8.GetByteCount(value);
        }

        internal static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            // The prefix is the UTF-8 byte count, matching SizeOf, so the reader knows how many
            // bytes to take.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes( value );
            toSend.Write( bytes.Length );
            toSend.Write( bytes );
        }

        internal static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            Stream stream = data.BaseStream;
            // Rejects a negative prefix. When the stream can seek, it also rejects a prefix larger
            // than the bytes left, so a corrupt length throws InvalidDataException before any
            // array is allocated. On a non-seekable stream only the sign is checked.
            if ( length < 0 || ( stream.CanSeek && length > stream.Length - stream.Position ) )
            {
                throw new InvalidDataException( "Invalid string length: " + length );
            }
            byte[] bytes = data.ReadBytes( length );
            return System.Text.Encoding.UTF8.GetString( bytes );
        }
    }

    //Marshaller par Objet
    public static class SettingsMarshaller
    {
        //****Pour tous les types

        public static int SizeOf(ISettings value)
        {
            return 4;
        }

        /// <summary>
        /// Only an id crosses the wire. On the server, the real object is mapped to a stub through
        /// GetOrCreateStub and the stub id is written. On the client, the value must be a
        /// SettingsProxy, or the cast throws InvalidCastException, and the id of the stub it stands
        /// for is written.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ISettings settings, ConnectionHandler ch)
        {
            if (ch.IsServer)
            {
                    
                //Derriere = Serveur
                SettingsStub stub = (SettingsStub)ch.GetOrCreateStub( settings, typeof( ISettings), ( int id ) =>
                {
                    return new SettingsStub( settings, id, ch );
                } );

                toSend.Write( stub.Id );
            }
            else
            {
                //Devant = Client
                SettingsProxy proxy = (SettingsProxy) settings;

                toSend.Write( proxy.StubId );
            }
        }

        /// <summary>
        /// Reverse of Encode. The server turns the id back into the real object held by its stub.
        /// The client asks the handler for a proxy for that id, passing a factory that builds a
        /// SettingsProxy when one is needed.
        /// </summary>
        public static ISettings Decode(BinaryReader data, ConnectionHandler ch)
        {
            ISettings result = null;

            int proxyStubId = data.ReadInt32();
            if (ch.IsServer)
            {
                result = ( (ISettings) ch.GetStub( proxyStubId ).Instance );
            }
            else
            {

                result = (ISettings) ch.GetOrCreateProxy( proxyStubId, () =>
                {
                    return new SettingsProxy( proxyStubId, ch );
                } );
            }

            return result;
        }

    }
    //Proxies & Stubs
    //Code d'un Proxy/Stub
    internal class SettingsProxy : ISettings, IProxy
    {
        /// <summary>
        /// Id of the server-side stub this proxy forwards to. It is the first field of every
        /// request.
        /// </summary>
        internal int StubId { get; private set; }
        /// <summary>
        /// Starts at 1 for the reference the proxy was created with and grows with
        /// IncreaseReferenceCount. The whole count goes back in one REMOVE_REF.
        /// </summary>
        private int mReferenceCount = 1;
        /// <summary>
        /// Set before the release message goes out, so the finalizer does not send a second release
        /// after an explicit ReleaseReferences.
        /// </summary>
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        /// <summary>
        /// Looked up once under the name "swup" and written as the second header field of each
        /// request.
        /// </summary>
        private byte mModuleId;

        internal SettingsProxy(int stubId, ConnectionHandler connectionHandler)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mModuleId = mConnectionHandler.GetModuleId("swup");
        }

        /// <summary>
        /// Runs on the finalizer thread when the proxy becomes unreachable without
        /// ReleaseReferences having been called. Exceptions are swallowed because one escaping a
        /// finalizer ends the process.
        /// </summary>
        ~SettingsProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }

            }
            catch
            {
                // We don't want exceptions in a destructor
            }
        }

        /// <summary>
        /// Sends REMOVE_REF only while connected. It then removes the proxy from the handler
        /// whether or not the message went out.
        /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {

                // 13 bytes: the 9-byte header (4-byte stub id, 1-byte module id, 4-byte function
                // id) plus the 4-byte count.
                ByteStream remoteMsg = mConnectionHandler.Allocate( 9 + 4 );

                IntMarshaller.Encode( remoteMsg.Writer, StubId, mConnectionHandler );
                ByteMarshaller.Encode( remoteMsg.Writer, mModuleId, mConnectionHandler );
                IntMarshaller.Encode( remoteMsg.Writer, (int) FunctionID.SETTINGS__REMOVE_REF, mConnectionHandler );

                // Sends the count gathered on this side. For example, after two
                // IncreaseReferenceCount calls the count is 3, and the stub subtracts 3 at once.
                IntMarshaller.Encode( remoteMsg.Writer, mReferenceCount, mConnectionHandler );

                ByteStream result = mConnectionHandler.Send( remoteMsg, true );

                // The reply carries no data and is only handed back to the handler.
                mConnectionHandler.Free( result );
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Locked so that concurrent increments are not lost, since ++ alone is not atomic.
            lock ( this )
            {
                mReferenceCount++;

            }
        }
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }

        public List<SettingItem> GetSetting(List<string> keys)
        {
            // Every request starts with the same 9-byte header. Argument sizes are added so the
            // buffer is allocated at its final size.
            int bufferSize = 9;
            bufferSize += SettingKeysMarshaller.SizeOf( keys );

            ByteStream dataToSend = mConnectionHandler.Allocate( bufferSize );
            IntMarshaller.Encode( dataToSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( dataToSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( dataToSend.Writer, (int) FunctionID.SETTINGS_GET_SETTING, mConnectionHandler );

            SettingKeysMarshaller.Encode( dataToSend.Writer, keys, mConnectionHandler );

            ByteStream dataToReceive = mConnectionHandler.Send( dataToSend, true );

            // A null reply means the connection dropped. Because a result must be decoded, this is
            // checked before reading.
            Dus.Assert(dataToReceive != null, "The connection was lost unexpectedly during method call but 'Settings.GetSetting' has a return value or out params!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SettingsProxy.cs", 97, "GetSetting");

            // The reply holds only the encoded list, in the layout the stub writes with
            // SettingItemsMarshaller.
            List<SettingItem> result = SettingItemsMarshaller.Decode( dataToReceive.Reader, mConnectionHandler );
            mConnectionHandler.Free( dataToReceive );
            // Keeps the proxy reachable until the reply is decoded, so the finalizer cannot send
            // REMOVE_REF while the call is in flight.
            GC.KeepAlive( this );

            return result;
        }

        /// <summary>
        /// Same request layout as GetSetting. The reply is empty and is only freed.
        /// </summary>
        public void SetSetting(List<SettingItem> items)
        {
            int bufferSize = 9;
            bufferSize += SettingItemsMarshaller.SizeOf( items );

            ByteStream dataToSend = mConnectionHandler.Allocate( bufferSize );
            IntMarshaller.Encode( dataToSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( dataToSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( dataToSend.Writer, (int) FunctionID.SETTINGS_SET_SETTING, mConnectionHandler );

            SettingItemsMarshaller.Encode( dataToSend.Writer, items, mConnectionHandler );

            ByteStream dataToReceive = mConnectionHandler.Send( dataToSend, true );

            mConnectionHandler.Free( dataToReceive );
            GC.KeepAlive( this );
        }

        public PossibleValues GetPossibleValues(string key)
        {
            int bufferSize = 9;
            // For the key "ab", the request is 9 + 4 + 2 = 15 bytes.
            bufferSize += StringMarshaller.SizeOf( key );

            ByteStream dataToSend = mConnectionHandler.Allocate( bufferSize );
            IntMarshaller.Encode( dataToSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( dataToSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( dataToSend.Writer, (int) FunctionID.SETTINGS_GET_POSSIBLE_VALUES, mConnectionHandler );

            StringMarshaller.Encode( dataToSend.Writer, key, mConnectionHandler );

            ByteStream dataToReceive = mConnectionHandler.Send( dataToSend, true );

            Dus.Assert(dataToReceive != null, "The connection was lost unexpectedly during method call but 'Settings.GetPossibleValues' has a return value or out params!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SettingsProxy.cs", 136, "GetPossibleValues");

            PossibleValues result = PossibleValuesMarshaller.Decode( dataToReceive.Reader, mConnectionHandler );
            mConnectionHandler.Free( dataToReceive );
            GC.KeepAlive( this );

            return result;
        }
    }

    /// <summary>
    /// Server-side end of a SettingsProxy. It holds the real ISettings under an id assigned by the
    /// handler and turns each incoming request into a call on it.
    /// </summary>
    internal class SettingsStub : IStub
    {
        public int Id { get; private set; }
        public object Instance { get { return mInstance; } }

        private ISettings mInstance;
        /// <summary>
        /// Starts at 1 and is lowered by the counts that arrive in REMOVE_REF messages.
        /// </summary>
        private int mReferenceCount = 1;

        private ConnectionHandler mConnection;

        internal SettingsStub(ISettings instance, int id, ConnectionHandler ch)
        {
            mInstance = instance;
            mConnection = ch;
            Id = id;
        }

        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream result = null;

            // Reading starts at the module byte, which is read and ignored. The stream is expected
            // to be positioned just past the stub id that the proxy writes first.
            ByteMarshaller.Decode( data.Reader, ch );

            int functionIdAsInt = IntMarshaller.Decode( data.Reader, ch );
            FunctionID functionId = (FunctionID) functionIdAsInt;

            switch ( functionId )
            {
                // Proxy code only counts references locally and sends no ADD_REF, so its arrival
                // is treated as fatal.
                case FunctionID.SETTINGS__ADD_REF:
                    Dus.Fatal( "ADD_REF should not occur!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SettingsStub.cs", 52, "Receive");
                    break;
                case FunctionID.SETTINGS__REMOVE_REF:
                    int referenceCount = IntMarshaller.Decode( data.Reader, ch );

                    // The count sent by the proxy is subtracted through the connection handler,
                    // not directly.
                    DecreaseReferenceCountLocked( referenceCount );

                    //Answer - void
                    result = ch.Allocate( 0 );

                    // Each case frees the request once its arguments are read. Here that happens
                    // after the empty reply is allocated.
                    ch.Free( data );
                    break;
                case FunctionID.SETTINGS_GET_SETTING:
                    List<string> keys = SettingKeysMarshaller.Decode( data.Reader, ch );

                    // Freed before the implementation is called, since all arguments are already
                    // decoded.
                    ch.Free( data );

                    //Call end implementation
                    List<SettingItem> value = mInstance.GetSetting( keys );

                    //Answer - value
                    int bufferSize = 0;

                    // The reply is sized from SizeOf, so the buffer holds exactly the encoded
                    // result, with no header.
                    bufferSize += SettingItemsMarshaller.SizeOf( value );
                    result = ch.Allocate( bufferSize );

                    SettingItemsMarshaller.Encode( result.Writer, value, ch );

                    break;
                case FunctionID.SETTINGS_SET_SETTING:
                    List<SettingItem> items = SettingItemsMarshaller.Decode( data.Reader, ch );

                    ch.Free( data );

                    //Call end implementation
                    mInstance.SetSetting( items );

                    //Answer - void
                    int bufferSize1 = 0;

                    // A void method still answers with an empty buffer so that the proxy gets a
                    // reply.
                    result = ch.Allocate( bufferSize1 );

                    break;
                case FunctionID.SETTINGS_GET_POSSIBLE_VALUES:
                    string key = StringMarshaller.Decode( data.Reader, ch );

                    ch.Free( data );

                    //Call end implementation
                    PossibleValues value1 = mInstance.GetPossibleValues( key );

                    //Answer - value
                    int bufferSize2 = 0;

                    bufferSize2 += PossibleValuesMarshaller.SizeOf( value1 );
                    result = ch.Allocate( bufferSize2 );

                    PossibleValuesMarshaller.Encode( result.Writer, value1, ch );

                    break;

                default:
                    // Any other function id is fatal, and the raw integer is reported.
                    Dus.Fatal("Unsupported method: " + functionIdAsInt, "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SettingsStub.cs", 125, "Receive");
                    break;
            }

            return result;
        }
        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }
        /// <summary>
        /// Subtracts the amount and returns what is left: a count of 3 lowered by 3 gives 0.
        /// Dropping below 0 fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert( mReferenceCount >= 0, "Negative reference count", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SettingsStub.cs", 143, "DecreaseReferenceCount");

            return mReferenceCount;
        }
        /// <summary>
        /// Goes through the handler, passing this stub and ISettings, instead of changing the count
        /// directly.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount( this, amount, typeof(ISettings) );
        }

    }

}
