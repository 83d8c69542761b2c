// Stand-in for the remote support server, a server that commands other machines and is not
// rebuilt here: it takes one support session on this machine, prints the password the program
// sends, sends it the Modbus request PDUs given in hex on the command line (e.g. 0300640003
// reads 3 holding registers from 100, 0600640007 writes 7 to 100) and prints each reply. It then
// keeps the session open until the program closes it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SupportServerStandIn
{
    static class Program
    {
        // The default of the RemoteSupportServer user setting, ws://localhost:8765/.
        private const int port = 8765;

        static int Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("support server stand-in waiting on port " + port);

            RemoteSession session = new RemoteSession(listener);
            Console.WriteLine("session password: " + Encoding.ASCII.GetString(session.Receive()));

            foreach (string hex in args)
            {
                byte[] request = new byte[hex.Length / 2];
                for (int i = 0; i < request.Length; i++)
                {
                    request[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }
                byte[] reply = session.Exchange(request);
                if (reply == null)
                {
                    break;
                }
                Console.WriteLine("request " + BitConverter.ToString(request) + " -> reply " + BitConverter.ToString(reply));
                if ((reply[0] == 3 || reply[0] == 4) && reply.Length > 2)
                {
                    StringBuilder values = new StringBuilder("  registers:");
                    for (int i = 2; i + 1 < reply.Length; i += 2)
                    {
                        values.Append(" " + ((reply[i] << 8) | reply[i + 1]));
                    }
                    Console.WriteLine(values);
                }
            }

            Console.WriteLine("session open; it ends when the program closes it");
            while (session.Receive() != null)
            {
            }
            session.Close();
            Console.WriteLine("session closed");
            return 0;
        }
    }
}
