using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Net;

namespace TGPlugin
{
    public class Communicator
    {
        /// <summary>
        /// These fields are static, so every Communicator shares one connection, and constructing
        /// or connecting any instance replaces the settings of all of them.
        /// </summary>
        private static string _mHostName = "";
        private static int _mPort = 50000;
        private static TcpClient _mTcpClient = null;
        private static TcpListener _mTcpListener = null;
        private static NetworkStream _mStream = null;
        private static bool _mserver = false;
        private Thread _mListenThread;


        /// <summary>
        /// This only checks whether a stream exists, not whether the socket is still open. In
        /// server mode it stays false until a client has been accepted.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (_mStream != null)
                    return (true);
                else
                    return (false);
            }
        }

        // Constructor
        public Communicator(string hostname, int port, bool server)
        {
            _mHostName = hostname;
            _mPort = port;
            _mserver = server;

        }

        // Connect
        public bool Connect(string hostname, int port, bool server)
        {
            bool ret_value = false;

            // Save the connection parameters.
            _mHostName = hostname;
            _mPort = port;
            _mserver = server;

            // If we are already connected or listening, close the connection first.
            try
            {
                // If closing the old connection fails, the error is shown and the new connection
                // is still attempted.
                if ((_mTcpClient != null && _mTcpClient.Connected == true) || _mTcpListener != null)
                    Disconnect();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");

            }

            // Now connect to the host.
            try
            {
                if (_mserver == false)
                {
                    _mTcpClient = new TcpClient();
                    IAsyncResult connResult = _mTcpClient.BeginConnect(_mHostName, _mPort, null, null);
                    WaitHandle waitHandle = connResult.AsyncWaitHandle;
                    try
                    {
                        // The connection gets five seconds. On timeout the client is closed and
                        // TimeoutException is thrown, which the outer catch shows, and the method
                        // returns false.
                        if (!connResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
                        {
                            _mTcpClient.Close();
                            throw new TimeoutException();
                        }

                        // EndConnect rethrows any failure from the connect attempt, such as a
                        // refused connection or an unknown host.
                        _mTcpClient.EndConnect(connResult);
                    }
                    finally
                    {
                        waitHandle.Close();
                    }

                    _mStream = _mTcpClient.GetStream();

                    if (_mStream.CanTimeout == true)
                    {
                        // A blocked Read or Write gives up after 5000 ms with an exception, which
                        // the callers report in a message box.
                        _mStream.ReadTimeout = 5000;
                        _mStream.WriteTimeout = 5000;
                    }

                    ret_value = true;
                }
                else
                {
                    // This returns true as soon as the listener thread starts, before any client
                    // has connected, so Connected may still be false.
                    ret_value = true;
                    _mTcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), _mPort);
                    this._mListenThread = new Thread(new ThreadStart(ListenForClients));
                    this._mListenThread.Start();
                }
            }
            catch (Exception ex)
            {
                // A failed attempt leaves no client behind.
                Disconnect();
                MessageBox.Show(ex.Message, "Error");
            }


            return (ret_value);
        }

        /// <summary>
        /// This reuses the host, port and mode stored by the constructor or by the last Connect
        /// call.
        /// </summary>
        public bool Connect()
        {
            bool ret_value = false;

            // If we are already connected or listening, close the connection first.
            if ((_mTcpClient != null && _mTcpClient.Connected == true) || _mTcpListener != null)
                Disconnect();

            // Connect if needed.
            if (_mTcpClient == null || _mTcpClient.Connected == false)
            {
                try
                {
                    if (_mserver == false)
                    {
                        _mTcpClient = new TcpClient();
                        IAsyncResult connResult = _mTcpClient.BeginConnect(_mHostName, _mPort, null, null);
                        WaitHandle waitHandle = connResult.AsyncWaitHandle;
                        try
                        {
                            if (!connResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
                            {
                                _mTcpClient.Close();
                                throw new TimeoutException();
                            }

                            _mTcpClient.EndConnect(connResult);
                        }
                        finally
                        {
                            waitHandle.Close();
                        }

                        _mStream = _mTcpClient.GetStream();

                        if (_mStream.CanTimeout == true)
                        {
                            _mStream.ReadTimeout = 5000;
                            _mStream.WriteTimeout = 5000;
                        }

                        ret_value = true;
                    }
                    else
                    {
                        ret_value = true;
                        _mTcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), _mPort);
                        this._mListenThread = new Thread(new ThreadStart(ListenForClients));
                        this._mListenThread.Start();
                    }
                }
                catch (Exception ex)
                {
                    Disconnect();
                    MessageBox.Show(ex.Message, "Error");
                }
            }

            return (ret_value);
        }

        private void ListenForClients()
        {
            // A background thread, so that it does not keep the process alive.
            Thread.CurrentThread.IsBackground = true;
            // Disconnect clears the field, so the thread keeps its own reference.
            TcpListener listener = _mTcpListener;
            try
            {
                listener.Start();

                while (true)
                {
                    // Each accepted client replaces the stream used for commands, so only the most
                    // recent connection is served; the previous one is closed.
                    TcpClient client = listener.AcceptTcpClient();
                    // As in client mode, a blocked Read or Write gives up after 5000 ms.
                    client.ReceiveTimeout = 5000;
                    client.SendTimeout = 5000;
                    if (_mStream != null)
                        _mStream.Close();
                    _mStream = client.GetStream();
                }
            }
            catch (SocketException)
            {
                // Disconnect stopped the listener: the thread ends.
            }
        }

        // Disconnect
        public bool Disconnect()
        {


            // The listener is stopped first, so that no client is accepted after the stream is
            // closed.
            if (_mTcpListener != null)
            {
                _mTcpListener.Stop();
                _mTcpListener = null;
            }

            // The stream is closed and cleared, so Connected turns false even when the client is
            // null, as it is in server mode.
            if (_mStream != null)
            {
                _mStream.Close();
                _mStream = null;
            }

            if (_mTcpClient != null)
            {
                _mTcpClient.Close();
                _mTcpClient = null;
            }


            return (true);
        }

        // Send a command to the host.
        public bool SendCommand(string command)
        {
            bool ret_value = false;

            // If not connected, return.
            if (Connected == false)
                return (ret_value);


            // Convert the string into ASCII byte array.
            ASCIIEncoding asciiEnc = new ASCIIEncoding();
            // Characters outside ASCII are encoded as '?'.
            byte[] arr_byte_command = asciiEnc.GetBytes(command);

            // Send data.
            try
            {
                // Write at this point throws an error if the server is not listening
                _mStream.Write(arr_byte_command, 0, arr_byte_command.Length);

                ret_value = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
            }

            return (ret_value);
        }

        // Receive a response from the host.
        public bool ReceiveResponse(out string response)
        {
            bool ret_value = false;

            response = "";

            // If not connected, return.
            if (Connected == false)
                return (ret_value);

            ASCIIEncoding asciiEnc = new ASCIIEncoding();

            // Byte array for received data.
            byte[] arr_byte_response = new byte[1];

            try
            {
                // The reply ends as soon as no more bytes are already buffered, so text that
                // arrives later is left for the next call. Read gives 0 once the peer has closed
                // the connection, which is a failure.
                do
                {
                    if (_mStream.Read(arr_byte_response, 0, 1) == 0)
                        throw new System.IO.EndOfStreamException();
                    response = response + asciiEnc.GetString(arr_byte_response);
                } while (_mStream.DataAvailable);
                ret_value = true;
           }
           catch (Exception ex)
           {
               MessageBox.Show(ex.Message + "\n\n Is the application running?"
                   , "Error");
               // The caller gets null after a failure and an empty string when not connected, so
               // the two cases can be told apart.
               response = null;
           }


            return (ret_value);
        }
    }
}
