namespace Ixvera.IFace.Swup
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;

    internal class ServerSessionProxy : IServerSession, IProxy
    {
        /// <summary>
        /// Id of the matching stub on the server. It is written first in every request and is also
        /// the key used to remove this proxy from the handler.
        /// </summary>
        internal int StubId { get; private set; }
        /// <summary>
        /// Set once references have been released, so the finalizer does not send a second
        /// remove-ref message.
        /// </summary>
        private bool mDisposed = false;
        /// <summary>
        /// Starts at 1 for the reference that created this proxy, and each IncreaseReferenceCount
        /// adds one. For example, after two increments the count is 3, and ReleaseReferences tells
        /// the server to drop 3 in a single message.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        /// <summary>
        /// Module number looked up once for "swup" and written right after the stub id in every
        /// request.
        /// </summary>
        private byte mModuleId;

        internal ServerSessionProxy(int stubId, ConnectionHandler connectionHandler)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mModuleId = mConnectionHandler.GetModuleId("swup");
        }

        /// <summary>
        /// Runs only if ReleaseReferences was not called explicitly. Exceptions are swallowed
        /// because an unhandled exception on the finalizer thread would terminate the process.
        /// </summary>
        ~ServerSessionProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the proxy disposed before any I/O, so a failing send still stops the finalizer
        /// from retrying. The remove-ref message is sent only while connected, but the proxy is
        /// removed from the handler in both cases.
        /// </summary>
        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // The 13 bytes are the 9-byte header (4-byte stub id, 1-byte module id, 4-byte
                // function id) plus the 4-byte reference count.
                ByteStream sendBuffer = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(sendBuffer.Writer, mReferenceCount, mConnectionHandler);
                // Blocks until the server acknowledges; the reply carries nothing to decode and is
                // freed at once.
                ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
                mConnectionHandler.Free(responseBuffer);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // The increment is done under a lock on the proxy so that concurrent increments are
            // not lost.
            lock (this)
            {
                mReferenceCount++;
            }
        }

        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }

        /// <summary>
        /// The request body is the header plus the listener as encoded by
        /// RuInstallationNotificationsMarshaller. The call blocks until the server-side method
        /// returns and has no result to decode.
        /// </summary>
        public void SubscribeRuInstallation(IRuInstallationNotifications listener)
        {
	        // Each request starts with the 9-byte header, and argument sizes are added on top so
	        // Allocate receives the exact encoded length.
	        int size = 9;
            size += RuInstallationNotificationsMarshaller.SizeOf(listener);
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_SUBSCRIBE_RU_INSTALLATION, mConnectionHandler);
            RuInstallationNotificationsMarshaller.Encode(sendBuffer.Writer, listener, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            // Keeps the listener and this proxy reachable until the server has answered. Without
            // this, the finalizer could run ReleaseReferences while the call is still in flight.
            GC.KeepAlive(listener);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Header-only request; the reply holds the configuration as written by the server's
        /// BstConfigMarshaller.
        /// </summary>
        public IBstConfig GetBstConfiguration()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_GET_BST_CONFIGURATION, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            // Send returns null if the connection is lost mid-call. A method with a result cannot
            // continue without a reply, so this is asserted before decoding.
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.GetBstConfiguration' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 114, "GetBstConfiguration");
            // Decoded before Free, because the reader reads from the reply buffer.
            IBstConfig ret_value = BstConfigMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// Sends the package name list followed by the reply callback. The buffer size is the
        /// header plus the encoded size of each argument, and the stub decodes the arguments in
        /// this same order.
        /// </summary>
        public void Upgrade(List<string> upgradePackages, IUpgradeReply reply)
        {
	        int size = 9;
            size += PackageListMarshaller.SizeOf(upgradePackages);
            size += UpgradeReplyMarshaller.SizeOf(reply);
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_UPGRADE, mConnectionHandler);
            PackageListMarshaller.Encode(sendBuffer.Writer, upgradePackages, mConnectionHandler);
            UpgradeReplyMarshaller.Encode(sendBuffer.Writer, reply, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            // Keeps the reply callback and this proxy reachable until the server has answered.
            GC.KeepAlive(reply);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same wire layout as Upgrade; only the function id differs, so the stub dispatches to
        /// UpgradeMicrosoftPatch instead.
        /// </summary>
        public void UpgradeMicrosoftPatch(List<string> upgradePackages, IUpgradeReply reply)
        {
	        int size = 9;
            size += PackageListMarshaller.SizeOf(upgradePackages);
            size += UpgradeReplyMarshaller.SizeOf(reply);
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_UPGRADE_MICROSOFT_PATCH, mConnectionHandler);
            PackageListMarshaller.Encode(sendBuffer.Writer, upgradePackages, mConnectionHandler);
            UpgradeReplyMarshaller.Encode(sendBuffer.Writer, reply, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(reply);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Header-only request whose reply is a single bool decoded with BoolMarshaller.
        /// </summary>
        public bool IsPreviousVersionAvailable()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_IS_PREVIOUS_VERSION_AVAILABLE, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.IsPreviousVersionAvailable' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 175, "IsPreviousVersionAvailable");
            bool ret_value = BoolMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// The reply carries one string, decoded with StringMarshaller.
        /// </summary>
        public string GetPreviousVersionAvailable()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_GET_PREVIOUS_VERSION_AVAILABLE, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.GetPreviousVersionAvailable' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 194, "GetPreviousVersionAvailable");
            string ret_value = StringMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// The only argument is the reply callback, so the size is 9 plus its encoded size.
        /// </summary>
        public void DowngradeToPreviousVersion(IUpgradeReply reply)
        {
	        int size = 9;
            size += UpgradeReplyMarshaller.SizeOf(reply);
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_DOWNGRADE_TO_PREVIOUS_VERSION, mConnectionHandler);
            UpgradeReplyMarshaller.Encode(sendBuffer.Writer, reply, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(reply);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The patch id is encoded before the reply callback, and the stub reads them back in that
        /// order. With a 4-byte int, the size is 9 + 4 + the reply's size.
        /// </summary>
        public void DowngradeMsPatch(int id, IUpgradeReply reply)
        {
	        int size = 9;
            size += IntMarshaller.SizeOf(id);
            size += UpgradeReplyMarshaller.SizeOf(reply);
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_DOWNGRADE_MS_PATCH, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, id, mConnectionHandler);
            UpgradeReplyMarshaller.Encode(sendBuffer.Writer, reply, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(reply);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same request and reply shape as IsPreviousVersionAvailable, with its own function id.
        /// </summary>
        public bool IsUpgradeActive()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_IS_UPGRADE_ACTIVE, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.IsUpgradeActive' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 253, "IsUpgradeActive");
            bool ret_value = BoolMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// The reply is decoded as a list of InstalledPatch. GetInstalledMsPatches below uses the
        /// same marshaller and differs only in function id.
        /// </summary>
        public List<InstalledPatch> GetInstalledIxveraPatches()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_GET_INSTALLED_IXVERA_PATCHES, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.GetInstalledIxveraPatches' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 272, "GetInstalledIxveraPatches");
            List<InstalledPatch> ret_value = InstalledPatchesMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        public List<InstalledPatch> GetInstalledMsPatches()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_GET_INSTALLED_MS_PATCHES, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.GetInstalledMsPatches' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 291, "GetInstalledMsPatches");
            List<InstalledPatch> ret_value = InstalledPatchesMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// No arguments and no result; the call still blocks until the server-side method has
        /// returned.
        /// </summary>
        public void ResetHansiplast()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_RESET_HANSIPLAST, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Decoding the reply yields a proxy for the server's upgrade control.
        /// SoftwareUpgradeControlMarshaller.Decode creates it, or reuses an existing one, from the
        /// stub id found in the reply.
        /// </summary>
        public ISoftwareUpgradeControl GetSoftwareUpgradeControl()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_GET_SOFTWARE_UPGRADE_CONTROL, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            Dus.Assert(
		responseBuffer != null, 
		 "The connection was lost unexpectedly during method call but 'ServerSession.GetSoftwareUpgradeControl' has a return value or out params!",
            "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionProxy.cs", 326, "GetSoftwareUpgradeControl");
            ISoftwareUpgradeControl ret_value = SoftwareUpgradeControlMarshaller.Decode(responseBuffer.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
            return ret_value;
        }

        /// <summary>
        /// Header-only call with no result. It leaves mReferenceCount untouched, so the references
        /// are still returned only by ReleaseReferences.
        /// </summary>
        public void UnregisterClient()
        {
	        int size = 9;
            ByteStream sendBuffer = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(sendBuffer.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(sendBuffer.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(sendBuffer.Writer, (int)FunctionID.SERVERSESSION_UNREGISTER_CLIENT, mConnectionHandler);
            ByteStream responseBuffer = mConnectionHandler.Send(sendBuffer, waitForReturn: true);
            mConnectionHandler.Free(responseBuffer);
            GC.KeepAlive(this);
        }
    }
}
