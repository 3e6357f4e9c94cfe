// Stand-in for the target system's TG port, which these machines don't have. It answers the TG
// requests that LogSelectForm sends, from the components and console-log masks given on its
// command line, and keeps each mask that CompConLogMaskSet sends. It listens on 127.0.0.1 for
// the plug-in in client mode, or with --connect HOST:PORT connects out to the plug-in in server
// mode.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TargetStub
{
    public class Target
    {
        private int _mSystemMask;
        private List<string> _mNames = new List<string>();
        public Dictionary<string, int> Masks = new Dictionary<string, int>();
        public AutoResetEvent ConnectionClosed = new AutoResetEvent(false);

        /// <summary>
        /// Each component is given as Name=Mask, the mask in decimal or 0x hex.
        /// </summary>
        public Target(int systemMask, string[] components)
        {
            _mSystemMask = systemMask;
            foreach (string comp in components)
            {
                string[] pair = comp.Split('=');
                _mNames.Add(pair[0]);
                Masks[pair[0]] = ParseMask(pair[1]);
            }
        }

        private static int ParseMask(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x"))
                return (Convert.ToInt32(text.Substring(2), 16));
            return (Convert.ToInt32(text));
        }

        // Serves one connection after another.
        public void Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
                Serve(listener.AcceptTcpClient());
        }

        // Connects to the plug-in's listener, retrying until it is up, and again after each close.
        public void ConnectTo(string host, int port)
        {
            while (true)
            {
                try
                {
                    Serve(new TcpClient(host, port));
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StringBuilder request = new StringBuilder();
            byte[] buffer = new byte[256];
            int count;
            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    request.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    int end;
                    while ((end = request.ToString().IndexOf('\n')) >= 0)
                    {
                        string line = request.ToString(0, end);
                        request.Remove(0, end + 1);
                        string reply = Answer(line);
                        Console.WriteLine("<- " + line);
                        Console.WriteLine("-> " + reply);
                        byte[] bytes = Encoding.ASCII.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            client.Close();
            Console.WriteLine("connection closed");
            ConnectionClosed.Set();
        }

        /// <summary>
        /// Answers one request such as "[IS,CompNameGet,0]". Replies that carry a value put it in
        /// field 2 and the status in field 3; the others have the status in field 2. A status
        /// other than 0 tells of an unknown command, component or index.
        /// </summary>
        public string Answer(string request)
        {
            string[] fields = request.Trim().TrimStart('[').TrimEnd(']').Split(',');
            for (int i = 0; i < fields.Length; i++)
                fields[i] = fields[i].Trim();
            string head = "[" + fields[0] + "," + (fields.Length > 1 ? fields[1] : "") + ",";
            string name = fields.Length > 2 ? fields[2] : "";
            int index;

            lock (Masks)
            {
                switch (fields[0] + "," + (fields.Length > 1 ? fields[1] : ""))
                {
                    case "CL_SC,RequestMaster":
                    case "CL_SC,EnterServiceMode":
                    case "CL_SC,LeaveServiceMode":
                    case "CL_SC,ReleaseMaster":
                        return (head + "0]");
                    case "IS,CompCountGet":
                        return (head + _mNames.Count + ",0]");
                    case "IS,CompNameGet":
                        if (int.TryParse(name, out index) && index >= 0 && index < _mNames.Count)
                            return (head + _mNames[index] + ",0]");
                        return (head + ",1]");
                    case "IS,SystemConLogMaskGet":
                        return (head + _mSystemMask + ",0]");
                    case "IS,CompConLogMaskGet":
                        if (Masks.ContainsKey(name))
                            return (head + Masks[name] + ",0]");
                        return (head + ",1]");
                    case "IS,CompConLogMaskSet":
                        if (!Masks.ContainsKey(name) || fields.Length < 4)
                            return (head + "1]");
                        Masks[name] = ParseMask(fields[3]);
                        return (head + "0]");
                }
            }
            return (head + "1]");
        }

        // TargetStub.exe [--port N] [--system-mask M] [--connect HOST:PORT] Name=Mask ...
        public static void Main(string[] args)
        {
            int port = 50000;
            int systemMask = 0;
            string connect = null;
            List<string> components = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                    port = Convert.ToInt32(args[++i]);
                else if (args[i] == "--system-mask")
                    systemMask = ParseMask(args[++i]);
                else if (args[i] == "--connect")
                    connect = args[++i];
                else
                    components.Add(args[i]);
            }

            Target target = new Target(systemMask, components.ToArray());
            if (connect == null)
            {
                Console.WriteLine("listening on 127.0.0.1:" + port);
                target.Listen(port);
            }
            else
            {
                string[] hostPort = connect.Split(':');
                Console.WriteLine("connecting to " + connect);
                target.ConnectTo(hostPort[0], Convert.ToInt32(hostPort[1]));
            }
        }
    }
}
