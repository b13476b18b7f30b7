/*
 * Runs one TCP listener per active server item, with a background accept thread per listener and a
 * background reader thread per client. Text read from a client is passed with its server name to
 * ServerHandal.ServerReceive. Send writes text to every client of a named server. The client lists
 * are shared by these threads and guarded by locking the clients dictionary. The call order is
 * DoInit, DoStart, DoStop, then DoRelease.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AutoMachineDAL;
using AutoMachineModel;

namespace AutoMachineBLL
{
    /// <summary>
    /// TCP 服务端：每个启用的服务端项一个监听，收到的文本交给 ServerHandal
    /// </summary>
    public class DeviceServer : Device
    {
        private ConfigServer Config { get; set; }
        private readonly Dictionary<string, TcpListener> listeners = new Dictionary<string, TcpListener>();
        /// <summary>服务端名 -> 已连接的客户端</summary>
        private readonly Dictionary<string, List<TcpClient>> clients = new Dictionary<string, List<TcpClient>>();

        public DeviceServer(ConfigServer config)
        {
            Config = config;
        }

        public override void DoInit()
        {
            try
            {
                // The try wraps the whole loop, so one item with an unparsable IP throws out of it
                // and the items after it get no listener.
                listeners.Clear();
                foreach (var item in Config.ServerItems)
                {
                    if (!item.IsActive) continue;
                    listeners[item.ServerName] = new TcpListener(IPAddress.Parse(item.IP), item.Port);
                    clients[item.ServerName] = new List<TcpClient>();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override void DoStart()
        {
            foreach (var kv in listeners)
            {
                try
                {
                    kv.Value.Start();
                    string name = kv.Key;
                    // The accept thread is a background thread and does not keep the process
                    // alive; it ends when DoStop stops the listener.
                    new Thread(() => Accept(name, kv.Value)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public override void DoStop()
        {
            // Stopping the listeners first makes the blocked AcceptTcpClient calls throw, which
            // ends the accept threads; closing each client then ends its Receive loop.
            foreach (var listener in listeners.Values) listener.Stop();
            lock (clients)
            {
                foreach (var list in clients.Values)
                {
                    foreach (var client in list) client.Close();
                    list.Clear();
                }
            }
        }
        public override void DoRelease()
        {
            listeners.Clear();
            clients.Clear();
        }

        private void Accept(string name, TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    // The client joins the list under the lock before its reader starts, so Send
                    // reaches it at once.
                    lock (clients) clients[name].Add(client);
                    new Thread(() => Receive(name, client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                //监听停止
            }
        }

        private void Receive(string name, TcpClient client)
        {
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                // Read returns 0 when the client closes its side, which ends the loop. Each chunk
                // of up to 4096 bytes is passed on as it arrives, and TCP keeps no message
                // boundaries, so one message may arrive in several calls.
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ServerHandal.Instance.ServerReceive(name, Encoding.Default.GetString(buffer, 0, n));
                }
            }
            catch (Exception)
            {
                //连接断开
            }
            lock (clients) if (clients.TryGetValue(name, out var list)) list.Remove(client);
            client.Close();
        }

        /// <summary>
        /// 发送给该服务端的所有客户端
        /// </summary>
        public void Send(string name, string text)
        {
            byte[] data = Encoding.Default.GetBytes(text);
            lock (clients)
            {
                // An unknown server name sends nothing. The lock is held during the writes so the
                // list cannot change mid-loop, and a failing client is logged while the others
                // still get the data.
                if (!clients.TryGetValue(name, out var list)) return;
                foreach (var client in list)
                {
                    try
                    {
                        client.GetStream().Write(data, 0, data.Length);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteErrorLog(ex);
                    }
                }
            }
        }

        public override string DeviceType
        {
            get { return "DeviceServer"; }
        }
        public override string ToString()
        {
            return DeviceType;
        }
    }
}
