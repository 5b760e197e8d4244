using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using EVTARIX.obvoDex.EVM;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVM.Tests
{
    // A shown window connected, as Connect joins it, to one end of a loopback TCP connection that
    // stands for the serial port; the test plays the board on the other end.
    public class Loopback_Board : IDisposable
    {
        internal readonly GUI Window = new GUI();
        private readonly TcpClient Program_Side = new TcpClient();
        private readonly TcpClient Board_Side;
        private readonly NetworkStream Board_Stream;

        public Loopback_Board()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Program_Side.Connect(IPAddress.Loopback, ((IPEndPoint)Listener.LocalEndpoint).Port);
            Board_Side = Listener.AcceptTcpClient();
            Listener.Stop();
            Board_Stream = Board_Side.GetStream();
            Board_Stream.ReadTimeout = 5000;
            Window.Show();
            Window.Connect(Program_Side.GetStream());
        }

        // Clicks the button, checks the request frame it sent and answers with the reply frame.
        internal void Request(Button Button, byte[] Request, params byte[] Reply)
        {
            Button.PerformClick();
            Assert.Equal(Request, new BinaryReader(Board_Stream).ReadBytes(Request.Length));
            Send(Reply);
        }

        internal void Send(params byte[] Frame)
        {
            Board_Stream.Write(Frame, 0, Frame.Length);
        }

        internal bool Nothing_Sent()
        {
            Thread.Sleep(200);
            return !Board_Stream.DataAvailable;
        }

        // Pumps the window's messages until the control shows the text or a few seconds pass.
        internal void Shows(string Expected, Control Control)
        {
            Stopwatch Clock = Stopwatch.StartNew();
            while(Control.Text != Expected && Clock.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Equal(Expected, Control.Text);
        }

        public void Dispose()
        {
            Window.Close();
            Program_Side.Close();
            Board_Side.Close();
        }
    }
}
