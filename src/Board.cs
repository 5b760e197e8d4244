using System;
using System.IO;
using System.Threading;

namespace EVTARIX.obvoDex.EVM
{
    public enum Command : byte
    {
        FirmwareVersion_Read = 0x01,
        MSP430_WordRead = 0x02,
        MSP430_ByteRead = 0x03,
        UART_Packet_CharactersRead = 0x04,
        Power_ReadStatus = 0x05,
        ADC_ConvertAndRead = 0x06,
        FEC_Packet_CoundAndRead = 0x07,
        Interrupt_Received_Packet = 0x08
    }

    /// <summary>
    /// The board at the other end of the serial link. Every frame, both ways, is
    /// [command byte][payload length byte][payload]. A reader thread turns each frame the board
    /// sends into its packet and hands it to the callback of that packet type.
    /// </summary>
    public class Board
    {
        public Action<FirmwareVersion_Read> FirmwareVersion_Read_Received;
        public Action<MSP430_WordRead> MSP430_WordRead_Received;
        public Action<MSP430_ByteRead> MSP430_ByteRead_Received;
        public Action<UART_Packet_CharactersRead> UART_Packet_CharactersRead_Received;
        public Action<Power_ReadStatus> Power_ReadStatus_Received;
        public Action<ADC_ConvertAndRead> ADC_ConvertAndRead_Received;
        public Action<FEC_Packet_CoundAndRead> FEC_Packet_CoundAndRead_Received;
        public Action<Interrupt_Received_Packet> Interrupt_Received_Packet_Received;

        private Stream Port;

        public Board(Stream Port)
        {
            this.Port = Port;
            Thread Reader = new Thread(Read_Frames);
            Reader.IsBackground = true;
            Reader.Start();
        }

        public void Send(Command Command, params byte[] Payload)
        {
            byte[] Frame = new byte[Payload.Length + 2];
            Frame[0] = (byte)Command;
            Frame[1] = (byte)Payload.Length;
            Payload.CopyTo(Frame, 2);
            Port.Write(Frame, 0, Frame.Length);
        }

        private void Read_Frames()
        {
            byte[] Header = new byte[2];
            try
            {
                while(Read_Fully(Header))
                {
                    byte[] Payload = new byte[Header[1]];
                    if(!Read_Fully(Payload))
                        return;
                    Hand_On((Command)Header[0], Payload);
                }
            }
            catch(IOException) { }
            catch(ObjectDisposedException) { }
            // Mono's SerialPort stream reports a port closed during a read as a timeout.
            catch(TimeoutException) { }
        }

        // False when the stream ends before the buffer is full.
        private bool Read_Fully(byte[] Buffer)
        {
            for(int Done = 0; Done < Buffer.Length; )
            {
                int Count = Port.Read(Buffer, Done, Buffer.Length - Done);
                if(Count == 0)
                    return false;
                Done += Count;
            }
            return true;
        }

        // A frame whose callback is null, or whose command is unknown, is dropped.
        private void Hand_On(Command Command, byte[] Payload)
        {
            switch(Command)
            {
                case Command.FirmwareVersion_Read: FirmwareVersion_Read_Received?.Invoke(new FirmwareVersion_Read(Payload)); break;
                case Command.MSP430_WordRead: MSP430_WordRead_Received?.Invoke(new MSP430_WordRead(Payload)); break;
                case Command.MSP430_ByteRead: MSP430_ByteRead_Received?.Invoke(new MSP430_ByteRead(Payload)); break;
                case Command.UART_Packet_CharactersRead: UART_Packet_CharactersRead_Received?.Invoke(new UART_Packet_CharactersRead(Payload)); break;
                case Command.Power_ReadStatus: Power_ReadStatus_Received?.Invoke(new Power_ReadStatus(Payload)); break;
                case Command.ADC_ConvertAndRead: ADC_ConvertAndRead_Received?.Invoke(new ADC_ConvertAndRead(Payload)); break;
                case Command.FEC_Packet_CoundAndRead: FEC_Packet_CoundAndRead_Received?.Invoke(new FEC_Packet_CoundAndRead(Payload)); break;
                case Command.Interrupt_Received_Packet: Interrupt_Received_Packet_Received?.Invoke(new Interrupt_Received_Packet(Payload)); break;
            }
        }
    }
}
