/*
 * Stands in for the maker's Ixvera.Proglibs.Ipc2 library: the base of a
 * service's connector. A server listens on TCP, on loopback only unless remote
 * clients are allowed, and gives each connection the stub that its factory makes
 * for the registered object; a client connects to a host, this machine when none
 * is named. The port of service NAME is the setting IPC2_NAME_PORT in the
 * environment, 47800 when it is not set.
 */

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
    public class Connector
    {
        private const int DEFAULT_PORT = 47800;

        private readonly List<ConnectionHandler> mConnections = new List<ConnectionHandler>();
        private TcpListener mListener;
        private string mProtocolChksum;

        /// <summary>
        /// Keeps the checksum of the server's protocol; the stand-in's connections carry no handshake that compares it.
        /// </summary>
        protected void SetProtocolChksum(string chksum)
        {
            mProtocolChksum = chksum;
        }

        protected void RegisterServerImpl(string name, bool allowRemote, Type type, object instance,
            Func<int, ConnectionHandler, object, IStub> factory, List<string> dependencies)
        {
            var listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port(name));
            listener.Start();
            mListener = listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ch = new ConnectionHandler(listener.AcceptTcpClient(), true, dependencies);
                        ch.AddStub(instance, type, factory((int) ObjectID.SINGLETON_OBJECT, ch, instance));
                        lock (mConnections)
                        {
                            mConnections.RemoveAll(connection => !connection.IsConnected);
                            mConnections.Add(ch);
                        }
                        ch.Start();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
        }

        protected void UnregisterServerImpl()
        {
            mListener.Stop();
            lock (mConnections)
            {
                foreach (ConnectionHandler ch in mConnections)
                {
                    ch.Close();
                }
                mConnections.Clear();
            }
        }

        protected ConnectionHandler ConnectImpl(string name, string host, List<string> dependencies)
        {
            var client = new TcpClient();
            if (host == null)
            {
                client.Connect(IPAddress.Loopback, Port(name));
            }
            else
            {
                client.Connect(host, Port(name));
            }
            var ch = new ConnectionHandler(client, false, dependencies);
            ch.Start();
            return ch;
        }

        protected void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private static int Port(string name)
        {
            string setting = Environment.GetEnvironmentVariable("IPC2_" + name + "_PORT");
            return setting != null ? int.Parse(setting) : DEFAULT_PORT;
        }
    }
}
