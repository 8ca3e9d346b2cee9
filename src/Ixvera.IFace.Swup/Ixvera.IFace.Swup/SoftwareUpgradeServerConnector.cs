/*
 * Connects clients to the SWUP software-upgrade server and carries the server object's calls in
 * the same request format as the settings interface. A server publishes its ISoftwareUpgradeServer
 * with RegisterServer, giving the connector a factory that wraps it in a
 * SoftwareUpgradeServerStub. A client calls Connect, which opens the connection, asks the
 * singleton object for a reference and the server version, and returns a proxy. Calls on
 * SoftwareUpgradeServerProxy become a 9-byte header plus arguments, and the stub's Receive decodes
 * them and calls the real server. Returned ISettings and IServerSession objects cross as ids only,
 * becoming stubs on the server and proxies on the client.
 */
namespace Ixvera.IFace.Swup
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;




    public class SoftwareUpgradeServerConnector : Connector
    {
        #region Version
        /// <summary>
        /// Compared in Connect with the version string the server sends back. It must equal
        /// SERVER_VERSION in the stub.
        /// </summary>
        private const string CLIENT_VERSION="6.2.0";
        #endregion

        #region Interface
        //Server registeration
        public static void RegisterServer(ISoftwareUpgradeServer instance)
        {
            // Registers for local use only, since allowRemote is passed as false.
            RegisterServer( instance, false );
        }
        
        
        public static void RegisterServer(ISoftwareUpgradeServer instance, bool allowRemote)
        {
            // Hands the connector a fixed protocol checksum before registering. The string is used
            // as given.
            sInstance.SetProtocolChksum( "43C903CCB65027DE39861E3E504B81EF" );

            List<string> dependencies = new List<string>();
            // "swup" is the same module name that proxies look up for their module id.
            dependencies.Add("swup");

            // Registers under the name "SWUP". The lambda is the factory the connector calls with
            // a stub id, a handler and the registered instance, and it wraps the instance in a
            // stub.
            sInstance.RegisterServerImpl( "SWUP", allowRemote, typeof( ISoftwareUpgradeServer ), instance, ( int id, ConnectionHandler ch, object inst ) =>
            {
                return new SoftwareUpgradeServerStub( (ISoftwareUpgradeServer) inst, id, ch );
            }, dependencies );
        }

        public static void UnregisterServer()
        {
            // Undoes RegisterServer through the shared connector instance.
            sInstance.UnregisterServerImpl();

        }

        //Client connection

        public static ISoftwareUpgradeServer Connect()
        {
            // A null host is passed on to ConnectImpl as is.
            return Connect(null);
        }

        public static ISoftwareUpgradeServer Connect(string host)
        {
            List<string> dependencies = new List<string>();
            dependencies.Add("swup");

            // Uses the same name and dependency list that RegisterServer gives on the server side.
            ConnectionHandler returnHandler = sInstance.ConnectImpl( "SWUP", host, dependencies );
            //Call interface startup function and read answer override system negociated version number
                ByteStream tmpByte = returnHandler.Allocate(9);
                IntMarshaller.Encode( tmpByte.Writer, (int) ObjectID.SINGLETON_OBJECT, returnHandler );
                ByteMarshaller.Encode( tmpByte.Writer, 0, returnHandler );
                IntMarshaller.Encode( tmpByte.Writer, (int) FunctionID.SOFTWAREUPGRADESERVER__CONNECT, returnHandler );
                // The reply is read in the order the stub writes it. First comes the 4-byte
                // reference, which becomes a proxy here, then the version string.
                ByteStream tmpByte2 = returnHandler.Send(tmpByte, true);
                ISoftwareUpgradeServer singleton = SoftwareUpgradeServerMarshaller.Decode(tmpByte2.Reader, returnHandler);
                string serverVersion = StringMarshaller.Decode( tmpByte2.Reader, returnHandler );
                // The reply is freed only after both fields are decoded.
                returnHandler.Free(tmpByte2);

            // Compares the server's version with CLIENT_VERSION. The message shows both, for
            // example 6.1.0 != 6.2.0.
            Dus.Assert( serverVersion == CLIENT_VERSION , "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ISoftwareUpgradeServer.cs", 80, "Connect" );

            return singleton;

        }

        public static void Disconnect(ISoftwareUpgradeServer connectorProxy)
        {
            // The argument must be a proxy from Connect, since it is cast to IProxy to reach its
            // connection handler. Closing goes through that handler.
            sInstance.DisconnectImpl( ( (IProxy) connectorProxy ).GetConnectionHandler() );
        }
        #endregion

        #region Internal
        /// <summary>
        /// Created when the type initializes, before any static method here uses it. All
        /// registration and connection calls go through this one instance.
        /// </summary>
        private static SoftwareUpgradeServerConnector sInstance = new SoftwareUpgradeServerConnector();

        #endregion
    }

    //Marshaller par Objet
    public static class SoftwareUpgradeServerMarshaller
    {
        //****Pour tous les types

        public static int SizeOf(ISoftwareUpgradeServer value)
        {
            return 4;
        }

        /// <summary>
        /// Same scheme as SettingsMarshaller.Encode. The server writes the id of a stub found or
        /// made for the instance, and the client writes the StubId of its proxy.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ISoftwareUpgradeServer softwareUpgradeServer, ConnectionHandler ch)
        {
            if (ch.IsServer)
            {
                    
                //Derriere = Serveur
                SoftwareUpgradeServerStub stub = (SoftwareUpgradeServerStub)ch.GetOrCreateStub( softwareUpgradeServer, typeof( ISoftwareUpgradeServer), ( int id ) =>
                {
                    return new SoftwareUpgradeServerStub( softwareUpgradeServer, id, ch );
                } );

                toSend.Write( stub.Id );
            }
            else
            {
                //Devant = Client
                SoftwareUpgradeServerProxy proxy = (SoftwareUpgradeServerProxy) softwareUpgradeServer;

                toSend.Write( proxy.StubId );
            }
        }

        /// <summary>
        /// The server gets back its real object through the stub. The client gets a
        /// SoftwareUpgradeServerProxy for that id from the handler.
        /// </summary>
        public static ISoftwareUpgradeServer Decode(BinaryReader data, ConnectionHandler ch)
        {
            ISoftwareUpgradeServer result = null;

            int proxyStubId = data.ReadInt32();
            if (ch.IsServer)
            {
                result = ( (ISoftwareUpgradeServer) ch.GetStub( proxyStubId ).Instance );
            }
            else
            {

                result = (ISoftwareUpgradeServer) ch.GetOrCreateProxy( proxyStubId, () =>
                {
                    return new SoftwareUpgradeServerProxy( proxyStubId, ch );
                } );
            }

            return result;
        }

    }
    //Proxies & Stubs
    //Code d'un Proxy/Stub
    internal class SoftwareUpgradeServerProxy : ISoftwareUpgradeServer, IProxy
    {
        internal int StubId { get; private set; }
        /// <summary>
        /// Begins at 1. The total is returned to the server in one REMOVE_REF.
        /// </summary>
        private int mReferenceCount = 1;
        /// <summary>
        /// Keeps the finalizer from sending a second release.
        /// </summary>
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private byte mModuleId;

        internal SoftwareUpgradeServerProxy(int stubId, ConnectionHandler connectionHandler)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mModuleId = mConnectionHandler.GetModuleId("swup");
        }

        /// <summary>
        /// Releases the server-side reference when a proxy is dropped without ReleaseReferences.
        /// Exceptions are swallowed because one escaping a finalizer ends the process.
        /// </summary>
        ~SoftwareUpgradeServerProxy()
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

        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {

                // 9-byte header plus the 4-byte count, 13 bytes in all.
                ByteStream remoteMsg = mConnectionHandler.Allocate( 9 + 4 );

                IntMarshaller.Encode( remoteMsg.Writer, StubId, mConnectionHandler );
                ByteMarshaller.Encode( remoteMsg.Writer, mModuleId, mConnectionHandler );
                IntMarshaller.Encode( remoteMsg.Writer, (int) FunctionID.SOFTWAREUPGRADESERVER__REMOVE_REF, mConnectionHandler );

                IntMarshaller.Encode( remoteMsg.Writer, mReferenceCount, mConnectionHandler );

                ByteStream result = mConnectionHandler.Send( remoteMsg, true );

                mConnectionHandler.Free( result );
            }
            // Removes the proxy from the handler even when disconnected and no message was sent.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // The lock keeps concurrent increments from being lost.
            lock ( this )
            {
                mReferenceCount++;

            }
        }
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }

        /// <summary>
        /// The result arrives as an ISettings id. SettingsMarshaller turns it into a SettingsProxy
        /// bound to this same handler, so later settings calls travel over this connection.
        /// </summary>
        public ISettings GetSettingsServer(string name)
        {
            int bufferSize = 9;
            // For the name "abc", the request is 9 + 4 + 3 = 16 bytes.
            bufferSize += StringMarshaller.SizeOf( name );

            ByteStream dataToSend = mConnectionHandler.Allocate( bufferSize );
            IntMarshaller.Encode( dataToSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( dataToSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( dataToSend.Writer, (int) FunctionID.SOFTWAREUPGRADESERVER_GET_SETTINGS_SERVER, mConnectionHandler );

            StringMarshaller.Encode( dataToSend.Writer, name, mConnectionHandler );

            ByteStream dataToReceive = mConnectionHandler.Send( dataToSend, true );

            // A null reply means the connection dropped. It is checked because a result must be
            // decoded.
            Dus.Assert(dataToReceive != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeServer.GetSettingsServer' has a return value or out params!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SoftwareUpgradeServerProxy.cs", 97, "GetSettingsServer");

            ISettings result = SettingsMarshaller.Decode( dataToReceive.Reader, mConnectionHandler );
            mConnectionHandler.Free( dataToReceive );
            // Keeps this proxy alive until decoding is done, so the finalizer cannot release the
            // stub mid-call.
            GC.KeepAlive( this );

            return result;
        }

        /// <summary>
        /// Sends clientName and gets back the session as an id, which ServerSessionMarshaller
        /// decodes on this side.
        /// </summary>
        public IServerSession RegisterClient(string clientName)
        {
            int bufferSize = 9;
            bufferSize += StringMarshaller.SizeOf( clientName );

            ByteStream dataToSend = mConnectionHandler.Allocate( bufferSize );
            IntMarshaller.Encode( dataToSend.Writer, StubId, mConnectionHandler );
            ByteMarshaller.Encode( dataToSend.Writer, mModuleId, mConnectionHandler );
            IntMarshaller.Encode( dataToSend.Writer, (int) FunctionID.SOFTWAREUPGRADESERVER_REGISTER_CLIENT, mConnectionHandler );

            StringMarshaller.Encode( dataToSend.Writer, clientName, mConnectionHandler );

            ByteStream dataToReceive = mConnectionHandler.Send( dataToSend, true );

            Dus.Assert(dataToReceive != null, "The connection was lost unexpectedly during method call but 'SoftwareUpgradeServer.RegisterClient' has a return value or out params!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SoftwareUpgradeServerProxy.cs", 118, "RegisterClient");

            IServerSession result = ServerSessionMarshaller.Decode( dataToReceive.Reader, mConnectionHandler );
            mConnectionHandler.Free( dataToReceive );
            GC.KeepAlive( this );

            return result;
        }
    }

    /// <summary>
    /// Server-side end that dispatches requests to the registered ISoftwareUpgradeServer. Besides
    /// the interface methods, it answers the CONNECT handshake.
    /// </summary>
    internal class SoftwareUpgradeServerStub : IStub
    {
        public int Id { get; private set; }
        public object Instance { get { return mInstance; } }

        private ISoftwareUpgradeServer mInstance;
        private int mReferenceCount = 1;

        private ConnectionHandler mConnection;

        internal SoftwareUpgradeServerStub(ISoftwareUpgradeServer instance, int id, ConnectionHandler ch)
        {
            mInstance = instance;
            mConnection = ch;
            Id = id;
        }

        public bool LogCall(int methodId)
        {
            return true;
        }

        /// <summary>
        /// Sent back in the CONNECT reply. It must equal CLIENT_VERSION, or the client's Connect
        /// assertion fails.
        /// </summary>
        private const string SERVER_VERSION="6.2.0";

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream result = null;

            // The module byte is read and discarded. Reading is expected to start just past the
            // stub id.
            ByteMarshaller.Decode( data.Reader, ch );

            int functionIdAsInt = IntMarshaller.Decode( data.Reader, ch );
            FunctionID functionId = (FunctionID) functionIdAsInt;

            switch ( functionId )
            {
                // CONNECT carries no arguments. The reply is the 4-byte reference to this server
                // plus the version string: 4 + 4 + 5 = 13 bytes for "6.2.0". Encoding goes through
                // GetOrCreateStub, so the client receives a stub id for the server object.
                case FunctionID.SOFTWAREUPGRADESERVER__CONNECT:
                    int bufferSize1 = 0;
                    bufferSize1 += SoftwareUpgradeServerMarshaller.SizeOf( this.mInstance );
                    bufferSize1 += StringMarshaller.SizeOf( SERVER_VERSION );
                    result = ch.Allocate(bufferSize1);
                    ch.Free(data);
                    SoftwareUpgradeServerMarshaller.Encode( result.Writer, this.mInstance, ch );
                    StringMarshaller.Encode( result.Writer, SERVER_VERSION, ch );
                    break;
                // Proxies track references locally and send no ADD_REF, so one arriving is fatal.
                case FunctionID.SOFTWAREUPGRADESERVER__ADD_REF:
                    Dus.Fatal( "ADD_REF should not occur!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SoftwareUpgradeServerStub.cs", 65, "Receive");
                    break;
                case FunctionID.SOFTWAREUPGRADESERVER__REMOVE_REF:
                    int referenceCount = IntMarshaller.Decode( data.Reader, ch );

                    // Subtracts the proxy's whole count at once through the handler.
                    DecreaseReferenceCountLocked( referenceCount );

                    //Answer - void
                    result = ch.Allocate( 0 );

                    ch.Free( data );
                    break;
                case FunctionID.SOFTWAREUPGRADESERVER_GET_SETTINGS_SERVER:
                    string name = StringMarshaller.Decode( data.Reader, ch );

                    // The request is freed once the argument is read, before the implementation
                    // runs.
                    ch.Free( data );

                    //Call end implementation
                    ISettings value = mInstance.GetSettingsServer( name );

                    //Answer - value
                    int bufferSize2 = 0;

                    // The ISettings result is written as a stub id through SettingsMarshaller,
                    // which gets or creates a SettingsStub for it.
                    bufferSize2 += SettingsMarshaller.SizeOf( value );
                    result = ch.Allocate( bufferSize2 );

                    SettingsMarshaller.Encode( result.Writer, value, ch );

                    break;
                case FunctionID.SOFTWAREUPGRADESERVER_REGISTER_CLIENT:
                    string clientName = StringMarshaller.Decode( data.Reader, ch );

                    ch.Free( data );

                    //Call end implementation
                    IServerSession value1 = mInstance.RegisterClient( clientName );

                    //Answer - value
                    int bufferSize3 = 0;

                    bufferSize3 += ServerSessionMarshaller.SizeOf( value1 );
                    result = ch.Allocate( bufferSize3 );

                    ServerSessionMarshaller.Encode( result.Writer, value1, ch );

                    break;

                default:
                    // Any other function id is fatal, and the raw number is reported.
                    Dus.Fatal("Unsupported method: " + functionIdAsInt, "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SoftwareUpgradeServerStub.cs", 122, "Receive");
                    break;
            }

            return result;
        }
        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }
        /// <summary>
        /// Subtracts the amount and returns the remainder, for example 2 - 2 = 0. A negative result
        /// fails the assertion.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert( mReferenceCount >= 0, "Negative reference count", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\SoftwareUpgradeServerStub.cs", 140, "DecreaseReferenceCount");

            return mReferenceCount;
        }
        /// <summary>
        /// Hands this stub, the amount and the interface type to the handler, which adjusts the
        /// count.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount( this, amount, typeof(ISoftwareUpgradeServer) );
        }

    }

    //Marshaller par Objet
    public static class ServerSessionMarshaller
    {
        //****Pour tous les types

        public static int SizeOf(IServerSession value)
        {
            // Fixed at 4 bytes, because only the id is written, whatever the session holds.
            return 4;
        }

        /// <summary>
        /// The server writes the id of the stub for the session. The client requires a
        /// ServerSessionProxy, or the cast throws, and writes its StubId.
        /// </summary>
        public static void Encode(BinaryWriter toSend, IServerSession serverSession, ConnectionHandler ch)
        {
            if (ch.IsServer)
            {
                    
                //Derriere = Serveur
                ServerSessionStub stub = (ServerSessionStub)ch.GetOrCreateStub( serverSession, typeof( IServerSession), ( int id ) =>
                {
                    return new ServerSessionStub( serverSession, id, ch );
                } );

                toSend.Write( stub.Id );
            }
            else
            {
                //Devant = Client
                ServerSessionProxy proxy = (ServerSessionProxy) serverSession;

                toSend.Write( proxy.StubId );
            }
        }

        /// <summary>
        /// The server resolves the id to the real session. The client obtains a ServerSessionProxy
        /// for it from the handler.
        /// </summary>
        public static IServerSession Decode(BinaryReader data, ConnectionHandler ch)
        {
            IServerSession result = null;

            int proxyStubId = data.ReadInt32();
            if (ch.IsServer)
            {
                result = ( (IServerSession) ch.GetStub( proxyStubId ).Instance );
            }
            else
            {

                result = (IServerSession) ch.GetOrCreateProxy( proxyStubId, () =>
                {
                    return new ServerSessionProxy( proxyStubId, ch );
                } );
            }

            return result;
        }

    }
}
