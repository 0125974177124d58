using System;
using System.Collections.Generic;

namespace CoreFrameworkLibrary.Networking
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using CoreFrameworkLibrary.Interfaces;

    public class ServerTCPEndPoint : CoreClass
    {
        private int _portno;

        private TcpListener listener;
        private Boolean _active;

        public List<TcpClientContext> ConnectedClients;

        Thread listenerThread;
        
        public ServerTCPEndPoint(ICoreClass Owner = null)
            :base(Owner, null)
        {
            ConnectedClients = new List<TcpClientContext>();
            _active = false;
        }


        /// <summary>
        /// The finalizer stops any clients still listed. Remove sits in finally so the loop
        /// always ends, even when Stop throws.
        /// </summary>
        ~ServerTCPEndPoint()
        {
            // stop all clients.
            while (ConnectedClients.Count > 0)
            {
                TcpClientContext client = ConnectedClients[0];
                try
                {
                    client.Stop();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(this.ToString() + ": Error disconnecting client. " + ex.Message, LogType.Exception);
                }
                finally
                {
                    lock (ConnectedClients) ConnectedClients.Remove(client);
                }
            }
        }

        public OnData OnReadFromClient { get; set; }
        public ClientConnectEvent OnConnect { get; set; }
        public ClientConnectEvent OnDisconnect { get; set; }

        public Type InterceptType { get; set; }
        public int PortNo 
        {
            get
            {
                return _portno;
            }

            set 
            {
                // Changing the port stops the old listener and its accept thread. The new listener
                // is not started; Active must be set again.
                if (listener != null)
                {
                    try
                    {
                        // stop the previous listener, its accept thread first, as in Active
                        listenerThread.Abort();
                        listener.Stop();
                        _active = false;
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLog(this.ToString() + ": Exception while stopping listener. " + e.Message, LogType.General);
                    }
                }

                listener = new TcpListener(IPAddress.Any, value);
                Logger.WriteLog(this.ToString() + ": PortNo change from " + _portno.ToString() + " To " + value.ToString(), LogType.General);
                _portno = value;
            }
        }

        public Boolean Active
        {
            get
            {
                return ((listener != null) && _active);
            }

            set
            {
                // Setting Active requires the listener to exist, so PortNo must be set first.
                Assertion.Check(listener, "Listener is not assigned. Set the PortNo first.");
                if (value)
                {
                    // this is making sure that we start accepting connection only after
                    // listener thread start executing the statemnts.
                    ManualResetEvent resetevent = new ManualResetEvent(false);

                    // create a thread and start accepting connection in a blocking loop
                    // if any exception during connection resulting server to shut down that
                    // should be a hard error.
                    listenerThread = new Thread(obj =>
                    {
                        TcpClient Client = null;
                        while (listener != null)
                        {
                            // tell as server is accepting the connection.
                            resetevent.Set();

                            Client = null;
                            // while accepting a connection it is accepting a async socket on TCPClient object.
                            try
                            {
                                // Stopping the listener makes AcceptTcpClient throw. The catch
                                // leaves Client null, and because the listener field stays set the
                                // loop keeps going until the thread is aborted.
                                Client = listener.AcceptTcpClient();
                            }
                            catch
                            {   
                                // for any exception the listener thread need to stop running. so abort the accept connection call.
                            }

                            // do we shut down deliberately or accepted a connection successfully?
                            if (Assertion.Assigned(Client, false))
                            {
                                try
                                {
                                    // save the connected client so that this can be cleared if we stop the server
                                    TcpClientContext Context = new TcpClientContext(Client);
                                    Context.OnConnect = this.OnConnect;
                                    // A client whose connection ends leaves the list.
                                    Context.OnDisconnect = c =>
                                    {
                                        lock (ConnectedClients) ConnectedClients.Remove(c);
                                        if (OnDisconnect != null) OnDisconnect(c);
                                    };
                                    Context.OnRead = this.OnReadFromClient;
                                    // Each client gets its own intercept instance, because the
                                    // intercept holds per-connection sequencer state.
                                    if (Assertion.Assigned(InterceptType,false) )
                                    {
                                        Context.Intercept = (ConnectionIntercept)Activator.CreateInstance(InterceptType);
                                    }

                                    // The context is listed before its reader starts, so an early
                                    // disconnect finds it there to remove.
                                    lock (ConnectedClients) ConnectedClients.Add(Context);
                                    Context.Start();
                                }
                                catch (Exception e)
                                {
                                    Logger.WriteLog("Exception while creating client context. " + e.Message, LogType.General);
                                }
                            }
                        }
                    });

                    listener.Start();
                    // The setter blocks until the accept thread is running, so Active reads true
                    // only once connections can be taken.
                    listenerThread.Start(listener);

                    // wait until the thread has started running statements.
                    resetevent.WaitOne();

                    _active = true;
                  
                }
                else
                {
                    try
                    {
                        // The thread is aborted while it waits in the accept call, before the
                        // listener is stopped, since a stopped listener makes the loop throw
                        // without pause, and Mono can fail to abort a thread while it throws.
                        listenerThread.Abort();
                        listener.Stop();
                        _active = false;

                        // for all the connected clients, stop the read thread and dispose the client;
                        // each stopped client leaves the list, so a copy is walked
                        TcpClientContext[] clients;
                        lock (ConnectedClients) clients = ConnectedClients.ToArray();
                        foreach (TcpClientContext client in clients)
                        {
                            client.Stop();
                        }

                        // clear the connected client list
                        lock (ConnectedClients) ConnectedClients.Clear();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLog(this.ToString() + ": Exception while stopping server. " + e.Message, Interfaces.LogType.General);
                    }
                }
            }
        }
    }
}
