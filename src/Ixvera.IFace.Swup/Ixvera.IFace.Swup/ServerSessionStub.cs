/*
 * Server-side receiver for calls made through ServerSessionProxy. For each request, Receive first
 * reads the module byte and function id. It then decodes the arguments in the order the proxy
 * wrote them and frees the request buffer. Next it calls the matching method on the wrapped
 * IServerSession and encodes any result into a newly allocated reply. Calls without a result still
 * return an empty reply, which lets the proxy's blocking Send complete. Remove-ref messages are
 * not applied here directly; they are handed to the connection handler together with this stub.
 */
namespace Ixvera.IFace.Swup
{
    using Ixvera.Proglibs.Dus;
    using Ixvera.Proglibs.Ipc2;
    using System;
    using System.Collections.Generic;

    internal class ServerSessionStub : IStub
    {
        /// <summary>
        /// The id that server-side marshallers write for this stub; the proxy sends it back as its
        /// StubId.
        /// </summary>
        public int Id { get; private set; }

        public Object Instance
        {
            get { return mInstance; }
        }

        private IServerSession mInstance;
        private ConnectionHandler mConnection;
        /// <summary>
        /// Starts at 1 and is asserted never to drop below zero in DecreaseReferenceCount.
        /// </summary>
        private int mReferenceCount = 1;

        internal ServerSessionStub(IServerSession instance, Int32 id, ConnectionHandler ch)
        {
            mInstance = instance;
            mConnection = ch;
            Id = id;
        }

        /// <summary>
        /// Returns true for every method id, without distinguishing between them.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
	        ByteStream ret_val = null;
            // The module byte is read only to move the reader to the function id; its value is not
            // checked.
            ByteMarshaller.Decode(data.Reader, ch);
            int func_id = IntMarshaller.Decode(data.Reader, ch);
            FunctionID fid = (FunctionID)func_id;
            switch (fid)
            {
                case FunctionID.SERVERSESSION__ADD_REF:
					// Add-ref messages are not expected on the wire and end in Dus.Fatal.
					Dus.Fatal("ADD_REF should not occur!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionStub.cs", 52, "Receive");
                break;
                case FunctionID.SERVERSESSION__REMOVE_REF:
					// The amount is the proxy's whole mReferenceCount, sent in one message; for
					// example, a value of 3 lowers this stub's count by 3.
					int referenceCount = IntMarshaller.Decode(data.Reader, ch);

					DecreaseReferenceCountLocked(referenceCount);
					// This empty reply is what the proxy's ReleaseReferences is blocked waiting
					// for.
					ret_val = ch.Allocate (0);

					ch.Free(data);
                break;

                case FunctionID.SERVERSESSION_SUBSCRIBE_RU_INSTALLATION:
					IRuInstallationNotifications  listener = RuInstallationNotificationsMarshaller.Decode(data.Reader, ch);

					// Arguments are decoded before ch.Free(data) because the reader belongs to
					// that buffer. The buffer is released before the call into the session is
					// made.
					ch.Free(data);
					mInstance.SubscribeRuInstallation(listener);

					int outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_GET_BST_CONFIGURATION:
                    // There is nothing to decode, so the request buffer is freed before the
                    // session is called.
                    ch.Free(data);
                
					IBstConfig ret_value = mInstance.GetBstConfiguration();


					outSize = 0;
					
					// The reply size comes from the same marshaller that encodes the value, so
					// Allocate matches exactly what Encode writes.
					outSize += BstConfigMarshaller.SizeOf(ret_value);
					

					ret_val = ch.Allocate(outSize);
					
					BstConfigMarshaller.Encode(ret_val.Writer, ret_value, ch);
					
                break;
                case FunctionID.SERVERSESSION_UPGRADE:
					List<string>  upgradePackages = PackageListMarshaller.Decode(data.Reader, ch);
					IUpgradeReply  reply = UpgradeReplyMarshaller.Decode(data.Reader, ch);

					ch.Free(data);
					mInstance.Upgrade(upgradePackages, reply);

					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_UPGRADE_MICROSOFT_PATCH:
					List<string>  upgradePackages1 = PackageListMarshaller.Decode(data.Reader, ch);
					IUpgradeReply  reply1 = UpgradeReplyMarshaller.Decode(data.Reader, ch);

					ch.Free(data);
					mInstance.UpgradeMicrosoftPatch(upgradePackages1, reply1);

					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_IS_PREVIOUS_VERSION_AVAILABLE:
                    ch.Free(data);
                
					bool ret_value1 = mInstance.IsPreviousVersionAvailable();


					outSize = 0;
					
					outSize += BoolMarshaller.SizeOf(ret_value1);
					

					ret_val = ch.Allocate(outSize);
					
					BoolMarshaller.Encode(ret_val.Writer, ret_value1, ch);
					
                break;
                case FunctionID.SERVERSESSION_GET_PREVIOUS_VERSION_AVAILABLE:
                    ch.Free(data);
                
					string ret_value2 = mInstance.GetPreviousVersionAvailable();


					outSize = 0;
					
					outSize += StringMarshaller.SizeOf(ret_value2);
					

					ret_val = ch.Allocate(outSize);
					
					StringMarshaller.Encode(ret_val.Writer, ret_value2, ch);
					
                break;
                case FunctionID.SERVERSESSION_DOWNGRADE_TO_PREVIOUS_VERSION:
					IUpgradeReply  reply2 = UpgradeReplyMarshaller.Decode(data.Reader, ch);

					ch.Free(data);
					mInstance.DowngradeToPreviousVersion(reply2);

					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_DOWNGRADE_MS_PATCH:
					// Read in the order the proxy's DowngradeMsPatch wrote them: the id first,
					// then the reply callback.
					int id = IntMarshaller.Decode(data.Reader, ch);
					IUpgradeReply  reply3 = UpgradeReplyMarshaller.Decode(data.Reader, ch);

					ch.Free(data);
					mInstance.DowngradeMsPatch(id, reply3);

					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_IS_UPGRADE_ACTIVE:
                    ch.Free(data);
                
					bool ret_value3 = mInstance.IsUpgradeActive();


					outSize = 0;
					
					outSize += BoolMarshaller.SizeOf(ret_value3);
					

					ret_val = ch.Allocate(outSize);
					
					BoolMarshaller.Encode(ret_val.Writer, ret_value3, ch);
					
                break;
                case FunctionID.SERVERSESSION_GET_INSTALLED_IXVERA_PATCHES:
                    ch.Free(data);
                
					List<InstalledPatch> ret_value4 = mInstance.GetInstalledIxveraPatches();


					outSize = 0;
					
					outSize += InstalledPatchesMarshaller.SizeOf(ret_value4);
					

					ret_val = ch.Allocate(outSize);
					
					InstalledPatchesMarshaller.Encode(ret_val.Writer, ret_value4, ch);
					
                break;
                case FunctionID.SERVERSESSION_GET_INSTALLED_MS_PATCHES:
                    ch.Free(data);
                
					List<InstalledPatch> ret_value5 = mInstance.GetInstalledMsPatches();


					outSize = 0;
					
					outSize += InstalledPatchesMarshaller.SizeOf(ret_value5);
					

					ret_val = ch.Allocate(outSize);
					
					InstalledPatchesMarshaller.Encode(ret_val.Writer, ret_value5, ch);
					
                break;
                case FunctionID.SERVERSESSION_RESET_HANSIPLAST:
                    ch.Free(data);
                
					mInstance.ResetHansiplast();


					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                case FunctionID.SERVERSESSION_GET_SOFTWARE_UPGRADE_CONTROL:
                    ch.Free(data);
                
					ISoftwareUpgradeControl ret_value6 = mInstance.GetSoftwareUpgradeControl();


					outSize = 0;
					
					// On the server side, encoding registers or reuses a stub for the returned
					// control object and writes only its 4-byte id.
					outSize += SoftwareUpgradeControlMarshaller.SizeOf(ret_value6);
					

					ret_val = ch.Allocate(outSize);
					
					SoftwareUpgradeControlMarshaller.Encode(ret_val.Writer, ret_value6, ch);
					
                break;
                case FunctionID.SERVERSESSION_UNREGISTER_CLIENT:
                    ch.Free(data);
                
					mInstance.UnregisterClient();


					outSize = 0;

					ret_val = ch.Allocate(outSize);
					break;
                default:
                    // Any other function id is fatal, and the raw number is included in the
                    // message.
                    Dus.Fatal("Unsupported method: " + func_id, "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionStub.cs", 297, "Receive");
                break;
            }
            return ret_val;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        /// <summary>
        /// Subtracts the given amount and returns what remains; for example, a count of 3 minus 3
        /// returns 0.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;

            Dus.Assert (mReferenceCount >= 0, "Negative reference count", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\ServerSessionStub.cs", 315, "DecreaseReferenceCount");
            return mReferenceCount;
        }
        
        /// <summary>
        /// Does not change mReferenceCount itself. It passes this stub, the amount and the
        /// IServerSession type to the connection handler.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IServerSession));
        }
    }
}
