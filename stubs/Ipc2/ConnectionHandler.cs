/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: one end of a TCP
 * connection. It sends the calls that proxies write and waits for their answers,
 * and serves the calls that arrive for this end's stubs, also while one of its
 * own calls waits. Each frame is [byte kind][int call id][int length][message];
 * a call's message is [int stub id][byte module][int function id][arguments].
 * An error while serving a call ends the connection, as a fatal error ends the
 * process with the real library, so that the caller sees a lost connection.
 */

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvera.Proglibs.Ipc2
{
    public class ConnectionHandler
    {
        private const byte CALL = 0;
        private const byte ANSWER = 1;

        private readonly TcpClient mClient;
        private readonly BinaryReader mReader;
        private readonly BinaryWriter mWriter;
        private readonly List<string> mDependencies;
        private readonly object mLock = new object();
        private readonly Dictionary<int, IStub> mStubs = new Dictionary<int, IStub>();
        private readonly Dictionary<object, Dictionary<Type, IStub>> mStubsByInstance =
            new Dictionary<object, Dictionary<Type, IStub>>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        private readonly Dictionary<int, TaskCompletionSource<ByteStream>> mPendingCalls =
            new Dictionary<int, TaskCompletionSource<ByteStream>>();
        private int mNextStubId = (int) ObjectID.SINGLETON_OBJECT + 1;
        private int mNextCallId;
        private bool mConnected = true;

        public bool IsServer { get; private set; }

        public bool IsConnected
        {
            get { lock (mLock) { return mConnected; } }
        }

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> dependencies)
        {
            mClient = client;
            mClient.NoDelay = true;
            mReader = new BinaryReader(client.GetStream());
            mWriter = new BinaryWriter(client.GetStream());
            mDependencies = dependencies;
            IsServer = isServer;
        }

        internal void Start()
        {
            new Thread(ReadFrames) { IsBackground = true }.Start();
        }

        internal void Close()
        {
            List<TaskCompletionSource<ByteStream>> pendingCalls;
            lock (mLock)
            {
                if (!mConnected)
                {
                    return;
                }
                mConnected = false;
                pendingCalls = new List<TaskCompletionSource<ByteStream>>(mPendingCalls.Values);
                mPendingCalls.Clear();
            }
            mClient.Close();
            foreach (TaskCompletionSource<ByteStream> call in pendingCalls)
            {
                call.TrySetResult(null);
            }
        }

        public byte GetModuleId(string name)
        {
            return (byte) mDependencies.IndexOf(name);
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(size);
        }

        public void Free(ByteStream data)
        {
            data?.Free();
        }

        /// <summary>
        /// Sends a call and gives back its answer, or null once the connection is gone.
        /// Every call of the generated files waits for its answer.
        /// </summary>
        public ByteStream Send(ByteStream message, bool waitForReturn)
        {
            var answer = new TaskCompletionSource<ByteStream>(TaskCreationOptions.RunContinuationsAsynchronously);
            int callId;
            lock (mLock)
            {
                if (!mConnected)
                {
                    return null;
                }
                callId = ++mNextCallId;
                mPendingCalls.Add(callId, answer);
            }
            WriteFrame(CALL, callId, message);
            return answer.Task.Result;
        }

        public IStub GetOrCreateStub(object instance, Type type, Func<int, IStub> factory)
        {
            lock (mLock)
            {
                if (mStubsByInstance.TryGetValue(instance, out Dictionary<Type, IStub> byType)
                    && byType.TryGetValue(type, out IStub stub))
                {
                    stub.IncreaseReferenceCount();
                    return stub;
                }
                stub = factory(mNextStubId++);
                AddStub(instance, type, stub);
                return stub;
            }
        }

        internal void AddStub(object instance, Type type, IStub stub)
        {
            lock (mLock)
            {
                mStubs.Add(stub.Id, stub);
                if (!mStubsByInstance.TryGetValue(instance, out Dictionary<Type, IStub> byType))
                {
                    byType = new Dictionary<Type, IStub>();
                    mStubsByInstance.Add(instance, byType);
                }
                byType.Add(type, stub);
            }
        }

        public IStub GetStub(int id)
        {
            lock (mLock)
            {
                return mStubs[id];
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mLock)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                {
                    mStubs.Remove(stub.Id);
                    Dictionary<Type, IStub> byType = mStubsByInstance[stub.Instance];
                    byType.Remove(type);
                    if (byType.Count == 0)
                    {
                        mStubsByInstance.Remove(stub.Instance);
                    }
                }
            }
        }

        public IProxy GetOrCreateProxy(int id, Func<IProxy> factory)
        {
            lock (mLock)
            {
                if (mProxies.TryGetValue(id, out WeakReference<IProxy> entry) && entry.TryGetTarget(out IProxy proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory();
                mProxies[id] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int id)
        {
            lock (mLock)
            {
                mProxies.Remove(id);
            }
        }

        private void ReadFrames()
        {
            try
            {
                while (true)
                {
                    byte kind = mReader.ReadByte();
                    int callId = mReader.ReadInt32();
                    byte[] message = new byte[mReader.ReadInt32()];
                    mReader.BaseStream.ReadExactly(message);
                    if (kind == CALL)
                    {
                        new Thread(() => Serve(callId, message)) { IsBackground = true }.Start();
                    }
                    else
                    {
                        TaskCompletionSource<ByteStream> call;
                        lock (mLock)
                        {
                            mPendingCalls.Remove(callId, out call);
                        }
                        call?.TrySetResult(new ByteStream(message));
                    }
                }
            }
            catch (Exception)
            {
                // The other end closed the connection, or this end did.
            }
            Close();
        }

        private void Serve(int callId, byte[] message)
        {
            try
            {
                var data = new ByteStream(message);
                IStub stub = GetStub(data.Reader.ReadInt32());
                WriteFrame(ANSWER, callId, stub.Receive(data, this));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("IPC call failed, closing the connection: " + e.Message);
                Close();
            }
        }

        private void WriteFrame(byte kind, int callId, ByteStream message)
        {
            byte[] bytes = message.ToArray();
            message.Free();
            try
            {
                lock (mWriter)
                {
                    mWriter.Write(kind);
                    mWriter.Write(callId);
                    mWriter.Write(bytes.Length);
                    mWriter.Write(bytes);
                    mWriter.Flush();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }
    }
}
