// Stand-in for the log service that the logger SDK's IOLog (001) connects to over TCP; not the
// real service. It listens on 127.0.0.1 at the port given (default 8000, IOLog's default port),
// reads IOLog's UTF-16LE packets (fields split by "#|#", each packet ending with "<>#<>"), prints
// each packet and answers it, so that IOLog hands the answer to its ILogUser.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.LogService
{
    public class LogService
    {
        private const string PACKET_SEPARATOR = "<>#<>";
        private const string MESSAGE_SEPARATOR = "#|#";
        private readonly TcpListener objListener;
        private readonly List<TcpClient> listClients = new List<TcpClient>();

        public LogService(int nbrPort)
        {
            objListener = new TcpListener(IPAddress.Loopback, nbrPort);
        }

        public int Port { get { return ((IPEndPoint)objListener.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            LogService objService = new LogService(args.Length > 0 ? int.Parse(args[0]) : 8000);
            objService.Start();
            Console.WriteLine("Log service stand-in listening on 127.0.0.1:" + objService.Port + ". Press Ctrl+C to stop.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            objListener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            objListener.Stop();
            lock (listClients)
            {
                foreach (TcpClient objClient in listClients) objClient.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient objClient = objListener.AcceptTcpClient();
                    lock (listClients) listClients.Add(objClient);
                    new Thread(() => Serve(objClient)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Reads packets until the client closes its side; each packet is printed and answered
        /// with "Received COMMAND" (plus the program's name for its identification).
        /// </summary>
        private void Serve(TcpClient objClient)
        {
            string strLogName = "?";
            NetworkStream objStream = objClient.GetStream();
            Decoder objDecoder = Encoding.Unicode.GetDecoder();
            StringBuilder objPending = new StringBuilder();
            byte[] arrBuffer = new byte[4096];
            char[] arrChars = new char[arrBuffer.Length];
            try
            {
                int nbrRead;
                while ((nbrRead = objStream.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                {
                    objPending.Append(arrChars, 0, objDecoder.GetChars(arrBuffer, 0, nbrRead, arrChars, 0));
                    string strText = objPending.ToString();
                    int nbrEnd;
                    while ((nbrEnd = strText.IndexOf(PACKET_SEPARATOR, StringComparison.Ordinal)) >= 0)
                    {
                        string[] arrFields = strText.Substring(0, nbrEnd).Split(new[] { MESSAGE_SEPARATOR }, StringSplitOptions.None);
                        strText = strText.Substring(nbrEnd + PACKET_SEPARATOR.Length);
                        string strAnswer = "Received " + arrFields[0];
                        if (arrFields[0] == "ProgramIdentification" && arrFields.Length > 3)
                        {
                            strLogName = arrFields[3];
                            strAnswer += " from " + arrFields[1];
                        }
                        Console.WriteLine("[" + strLogName + "] " + string.Join(" | ", arrFields));
                        byte[] arrAnswer = Encoding.Unicode.GetBytes(strAnswer + PACKET_SEPARATOR);
                        objStream.Write(arrAnswer, 0, arrAnswer.Length);
                    }
                    objPending.Clear().Append(strText);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + strLogName + "] connection ended: " + ex.Message);
            }
            objClient.Close();
        }
    }
}
