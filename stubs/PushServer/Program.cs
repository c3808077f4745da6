// Stand-in for the push server MsgService talks to: prints each heartbeat (UDP 5200 on 127.0.0.1) and sends each typed line to the last sender.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PushServer
{
    /// <summary>
    /// Listens on loopback only, on the port given as the first argument or 5200. Typed lines go to
    /// whichever address sent the latest datagram.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5200;
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            IPEndPoint last = null;
            new Thread(() =>
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var data = udp.Receive(ref from);
                    last = from;
                    Console.WriteLine("heartbeat from " + from + ": " + Encoding.UTF8.GetString(data));
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("push server on 127.0.0.1:" + port + "; type a message to send it to the last sender");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (last == null) { Console.WriteLine("no sender yet"); continue; }
                var bytes = Encoding.UTF8.GetBytes(line);
                udp.Send(bytes, bytes.Length, last);
                Console.WriteLine("sent to " + last);
            }
        }
    }
}
