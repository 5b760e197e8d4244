/*
 * Drives a test board over a serial link from a Windows form. The connect button opens a port at
 * 115200 baud and hands its stream to a Board, whose reply callbacks are pointed at the
 * DataReceived handlers here. Each request button sends one Command, some with argument bytes, and
 * the matching reply handler uses Invoke to move onto the form's thread and show the values. The
 * manufacturing run swaps three callbacks for pass/fail handlers that set the MFG flags, and the
 * timer tick puts the normal handlers back and reports the result.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

using EVTARIX.Sound;
using EVTARIX.obvoDex.EVM;

namespace EVTARIX.obvoDex.EVM
{
	public partial class GUI : System.Windows.Forms.Form
	{ 
        /// <summary>
        /// Totals of interrupt reports per interrupt since the form was created. Only the interrupt
        /// handler increments them, and nothing here resets them.
        /// </summary>
        private int INT0_Cntr, INT1_Cntr, INT2_Cntr, INT3_Cntr;
        /// <summary>
        /// Pass flags of the current manufacturing run. They are cleared when a run starts, set to
        /// true only by the manufacturing handlers, and read once when the timer ticks.
        /// </summary>
        private bool MFG_FirmwareVersion_OK, MFG_ADC_DAC_OK, MFG_PWM_OK;

        /// <summary>
        /// Kept so that OnFormClosed can close it. Connect works only from its BaseStream, not from
        /// the port object itself.
        /// </summary>
        private SerialPort Serial_Port;
        /// <summary>
        /// Created by Connect. Every send and every reply callback goes through it, so the request
        /// handlers depend on Connect having run first.
        /// </summary>
        private Board Board;

        public GUI()
        {
            InitializeComponent();
        }

        private void button_Connect_Click(object sender, EventArgs e)
        {
            try
            {
                // 8 data bits, no parity and one stop bit at 115200 baud. The port name is
                // whatever text the combo box holds, so a typed name works as well as one picked
                // from the list.
                Serial_Port = new SerialPort(comboBox_Port.Text, 115200, Parity.None, 8, StopBits.One);
                Serial_Port.Open();
            }
            catch(Exception Error)
            {
                // On failure no Board is created and the connect button stays enabled, so the user
                // can pick another port and try again.
                MessageBox.Show("The port \"" + comboBox_Port.Text + "\" cannot be opened: " + Error.Message, Text);
                return;
            }
            // Only the raw stream is passed on, so Connect works the same with any other Stream.
            Connect(Serial_Port.BaseStream);
        }

        /// <summary>
        /// Wires each reply type of a new Board to its display handler. It then disables the
        /// connect button, so a second Board cannot be created on this form, and enables the
        /// request buttons.
        /// </summary>
        internal void Connect(Stream Port)
        {
            Board = new Board(Port);
            // Each callback is set with plain assignment, which replaces the previous handler
            // rather than adding one. The manufacturing run relies on this to swap handlers in and
            // out.
            Board.FirmwareVersion_Read_Received = DataReceivedFirmwareVersion_Read;
            Board.MSP430_WordRead_Received = DataReceivedMSP430_WordRead;
            Board.MSP430_ByteRead_Received = DataReceivedMSP430_ByteRead;
            Board.UART_Packet_CharactersRead_Received = DataReceivedUART_Packet_CharactersRead;
            Board.Power_ReadStatus_Received = DataReceivedPower_ReadStatus;
            Board.ADC_ConvertAndRead_Received = DataReceivedADC_ConvertAndRead;
            Board.FEC_Packet_CoundAndRead_Received = DataReceivedFEC_Packet_CoundAndRead;
            Board.Interrupt_Received_Packet_Received = DataReceivedInterrupt_Received_Packet;
            button_Connect.Enabled = false;
            foreach(Button Request in Request_Buttons)
                Request.Enabled = true;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The reader thread is not waited for: it may be blocked in Invoke on this thread.
            // Closing the port ends its read, and as a background thread it ends with the program.
            if(Serial_Port != null)
                Serial_Port.Close();
            base.OnFormClosed(e);
        }

        private void button_FirmwareVersion_Read_Click(object sender, EventArgs e)
        {
            // Sends the command with no argument bytes. The reply arrives later through
            // FirmwareVersion_Read_Received, not as a return value.
            Board.Send(Command.FirmwareVersion_Read);
        }

        private void button_MSP430_WordRead_Click(object sender, EventArgs e)
        {
            // The word and byte reads share Send_Address and differ only in the command code sent.
            Send_Address(Command.MSP430_WordRead);
        }

        private void button_MSP430_ByteRead_Click(object sender, EventArgs e)
        {
            Send_Address(Command.MSP430_ByteRead);
        }

        // The address is typed in hex and sent little-endian; anything else is refused.
        private void Send_Address(Command Command)
        {
            ushort Address;
            // HexNumber accepts bare hex digits without a 0x prefix and allows leading and
            // trailing white space. For example, "1A2B3" is larger than FFFF and is refused, and
            // so is an empty box.
            if(!ushort.TryParse(textBox_MSP430_Address.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Address))
            {
                MessageBox.Show("The address must be a hex number from 0 to FFFF, such as 0200.", Text);
                return;
            }
            // The low byte goes first, so address 0x0200 becomes the bytes 0x00 and then 0x02.
            Board.Send(Command, (byte)Address, (byte)(Address >> 8));
        }

        private void button_UART_Read_Click(object sender, EventArgs e)
        {
            // Each reply is added to the UART box as one new line and does not replace earlier
            // text.
            Board.Send(Command.UART_Packet_CharactersRead);
        }

        private void button_Power_Read_Click(object sender, EventArgs e)
        {
            Board.Send(Command.Power_ReadStatus);
        }

        private void button_ADC_ConvertAndRead_Click(object sender, EventArgs e)
        {
            // The combo box items must be boxed ADC_VREF values, because SelectedItem is unboxed
            // to the enum before it is narrowed to the single argument byte.
            Board.Send(Command.ADC_ConvertAndRead, (byte)(ADC_VREF)comboBox_ADC_VREF.SelectedItem);
        }

        private void button_FEC_CountAndRead_Click(object sender, EventArgs e)
        {
            Board.Send(Command.FEC_Packet_CoundAndRead);
        }

        // Until the timer ticks, the three replies of a manufacturing run go to the
        // DataReceivedManufacturing handlers, which only ever set the flags cleared here.
        private void button_MFG_Start_Click(object sender, EventArgs e)
        {
            MFG_FirmwareVersion_OK = false;
            MFG_ADC_DAC_OK = false;
            MFG_PWM_OK = false;
            // The firmware box and result label are blanked, so text left from an earlier run
            // cannot be mistaken for this one.
            textBox_MFG_Firmware.Text = "";
            label_MFG_Result.Text = "";
            // The handlers are swapped before any send, so no reply from this run can reach the
            // normal display handlers.
            Board.FirmwareVersion_Read_Received = DataReceivedManufacturing_FirmwareVersion_Read;
            Board.ADC_ConvertAndRead_Received = DataReceivedManufacturing_ADC_ConvertAndRead;
            Board.FEC_Packet_CoundAndRead_Received = DataReceivedManufacturing_FEC_Packet_CoundAndRead;
            // The three requests go out back to back without waiting for replies. All three
            // replies must arrive before the timer ticks, because a late reply no longer counts.
            Board.Send(Command.FirmwareVersion_Read);
            // The reference is fixed here and is not taken from the combo box.
            Board.Send(Command.ADC_ConvertAndRead, (byte)ADC_VREF.Internal_2V5);
            Board.Send(Command.FEC_Packet_CoundAndRead);
            timer_MFG.Start();
        }

        private void timer_MFG_Tick(object sender, EventArgs e)
        {
            // Stopped first so that the check runs only once for each run.
            timer_MFG.Stop();
            // After the normal handlers are put back, any reply that arrives is displayed but no
            // longer changes the flags.
            Board.FirmwareVersion_Read_Received = DataReceivedFirmwareVersion_Read;
            Board.ADC_ConvertAndRead_Received = DataReceivedADC_ConvertAndRead;
            Board.FEC_Packet_CoundAndRead_Received = DataReceivedFEC_Packet_CoundAndRead;
            // Each failed check adds its name with a leading space. For example, if the firmware
            // and PWM checks passed but the ADC check did not, Failed is " ADC/DAC" and the label
            // reads "FAIL: ADC/DAC". With all three flags set, Failed is empty and the label reads
            // PASS.
            string Failed = (MFG_FirmwareVersion_OK ? "" : " Firmware") + (MFG_ADC_DAC_OK ? "" : " ADC/DAC") + (MFG_PWM_OK ? "" : " PWM");
            label_MFG_Result.Text = Failed == "" ? "PASS" : "FAIL:" + Failed;
        }

	    /// <summary>
	    /// Each reply handler below follows one pattern: a delegate type that matches its packet,
	    /// and an Invoke that runs the display code on the thread that owns the controls. Invoke
	    /// blocks the caller until that code returns.
	    /// </summary>
	    private delegate void DataReceivedMethodDelegate_FirmwareVersion_Read(FirmwareVersion_Read Packet);
        private void DataReceivedFirmwareVersion_Read(FirmwareVersion_Read Packet)
        {
            // Shows the four version parts joined by dots. For example, parts 1, 2, 0 and 7 read
            // 1.2.0.7.
            this.Invoke(new DataReceivedMethodDelegate_FirmwareVersion_Read(delegate { label_FirmwareVersion.Text = Packet.Firmware_VersionA + "." + Packet.Firmware_VersionB + "." + Packet.Firmware_VersionC + "." + Packet.Firmware_VersionD; }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_MSP430_WordRead(MSP430_WordRead Packet);
        private void DataReceivedMSP430_WordRead(MSP430_WordRead Packet)
        {
            // X4 pads to four upper-case hex digits, so 0x2F shows as 002F.
            this.Invoke(new DataReceivedMethodDelegate_MSP430_WordRead(delegate { label_MSP430_WordReadValue.Text = Packet.Value.ToString("X4"); }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_MSP430_ByteRead(MSP430_ByteRead Packet);
        private void DataReceivedMSP430_ByteRead(MSP430_ByteRead Packet)
        {
            // X2 pads to two hex digits, so 0x0A shows as 0A.
            this.Invoke(new DataReceivedMethodDelegate_MSP430_ByteRead(delegate { label_MSP430_ByteReadValue.Text = Packet.Value.ToString("X2"); }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_UART_Packet_CharactersRead(UART_Packet_CharactersRead Packet);
        private void DataReceivedUART_Packet_CharactersRead(UART_Packet_CharactersRead Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_UART_Packet_CharactersRead(delegate 
                                                                                  { 
                                                                                      string TextToDisplay = "";
                                                                                      for(int i = 0; i < Packet.ReadBytes.Length; i++)
                                                                                      {
                                                                                          // Each byte becomes two hex digits followed by a
                                                                                          // space, and each packet gets its own line. Bytes
                                                                                          // 0x41 and 0x0A give "41 0A " and then a line break,
                                                                                          // and an empty packet adds an empty line.
                                                                                          TextToDisplay = TextToDisplay + Packet.ReadBytes[i].ToString("X2") + " ";
                                                                                      }
                                                                                      TextToDisplay = TextToDisplay + "\r\n";
                                                                                      // AppendText keeps earlier packets, so the box grows
                                                                                      // with every read and is never cleared here.
                                                                                      textBox_UART_CharactersRead.AppendText(TextToDisplay);
                                                                                  }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_Power_ReadStatus(Power_ReadStatus Packet);
        private void DataReceivedPower_ReadStatus(Power_ReadStatus Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_Power_ReadStatus(delegate
                                                                                  {
                                                                                      // Any status other than Good is shown as Fault, not
                                                                                      // only one particular fault value.
                                                                                      if(Packet.Status_3V3 == Status_3V3.Good)
                                                                                          label_Power_3V3.Text = "Good";
                                                                                      else
                                                                                          label_Power_3V3.Text = "Fault";
                                                                                      if(Packet.Status_5V0 == Status_5V0.Good)
                                                                                          label_Power_5V0.Text = "Good";
                                                                                      else
                                                                                          label_Power_5V0.Text = "Fault";
                                                                                  }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_ADC_ConvertAndRead(ADC_ConvertAndRead Packet);
        private void DataReceivedADC_ConvertAndRead(ADC_ConvertAndRead Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_ADC_ConvertAndRead(delegate
                                                                                  {
                                                                                       // X3 gives at least three hex digits, so 5 shows as
                                                                                       // 005. A value that needs more digits is shown in
                                                                                       // full.
                                                                                       textBox_ADC0_HEX.Text = Packet.ADC0_DEC.ToString("X3");
                                                                                       textBox_ADC1_HEX.Text = Packet.ADC1_DEC.ToString("X3");
                                                                                       textBox_ADC2_HEX.Text = Packet.ADC2_DEC.ToString("X3");
                                                                                       textBox_ADC3_HEX.Text = Packet.ADC3_DEC.ToString("X3");

                                                                                       // Volt values are shown for any reference other than
                                                                                       // External_VREF. With External_VREF the volt fields
                                                                                       // show --- and only the hex fields carry the
                                                                                       // reading.
                                                                                       if(Packet.VREF != ADC_VREF.External_VREF)
                                                                                       {
                                                                                          textBox_ADC0_FLT.Text = Packet.ADC0_FLT.ToString("f3") + "V";
                                                                                          textBox_ADC1_FLT.Text = Packet.ADC1_FLT.ToString("f3") + "V";
                                                                                          textBox_ADC2_FLT.Text = Packet.ADC2_FLT.ToString("f3") + "V";
                                                                                          textBox_ADC3_FLT.Text = Packet.ADC3_FLT.ToString("f3") + "V";
                                                                                       }
                                                                                       else
                                                                                       {
                                                                                          textBox_ADC0_FLT.Text = "---";
                                                                                          textBox_ADC1_FLT.Text = "---";
                                                                                          textBox_ADC2_FLT.Text = "---";
                                                                                          textBox_ADC3_FLT.Text = "---";                                                                                         
                                                                                       }
                                                                                  }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_FEC_Packet_CoundAndRead(FEC_Packet_CoundAndRead FEC_Packet);
        private void DataReceivedFEC_Packet_CoundAndRead(FEC_Packet_CoundAndRead FEC_Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_FEC_Packet_CoundAndRead(delegate
            {
                // n0 groups thousands using the current culture and drops decimals. For example,
                // 1234567 shows as 1,234,567 in an English culture.
                textBox_FEC0_Count.Text = FEC_Packet.FEC0_Count.ToString("n0");
                // The custom format forces at least two integer digits and two decimals, with
                // thousands grouping. For example, 1234.5 shows as 1,234.50 and 5 shows as 05.00.
                textBox_FEC0_Frequency.Text = string.Format("{0:0,0.00}",FEC_Packet.FEC0_Frequency);
                textBox_FEC0_Flag.Text = FEC_Packet.FEC0_Flag.ToString();
                // New_FEC_Cnt is shown as white on red, and any other flag value restores the
                // default colours. The highlight therefore lasts only until the next reply with a
                // different flag.
                if(FEC_Packet.FEC0_Flag == FEC_Flag.New_FEC_Cnt)
                {
                    textBox_FEC0_Flag.ForeColor = System.Drawing.Color.White;
                    textBox_FEC0_Flag.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    textBox_FEC0_Flag.ForeColor = System.Drawing.SystemColors.ControlText;
                    textBox_FEC0_Flag.BackColor = System.Drawing.SystemColors.Window;
                }

                textBox_FEC1_Count.Text = FEC_Packet.FEC1_Count.ToString("n0");
                textBox_FEC1_Frequency.Text = string.Format("{0:0,0.00}", FEC_Packet.FEC1_Frequency);
                textBox_FEC1_Flag.Text = FEC_Packet.FEC1_Flag.ToString();
                // Channel 1 gets the same count, frequency and flag highlighting as channel 0.
                if (FEC_Packet.FEC1_Flag == FEC_Flag.New_FEC_Cnt)
                {
                    textBox_FEC1_Flag.ForeColor = System.Drawing.Color.White;
                    textBox_FEC1_Flag.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    textBox_FEC1_Flag.ForeColor = System.Drawing.SystemColors.ControlText;
                    textBox_FEC1_Flag.BackColor = System.Drawing.SystemColors.Window;
                }

                textBox_FEC2_Count.Text = FEC_Packet.FEC2_Count.ToString("n0");
                textBox_FEC2_Frequency.Text = string.Format("{0:0,0.00}", FEC_Packet.FEC2_Frequency);
                textBox_FEC2_Flag.Text = FEC_Packet.FEC2_Flag.ToString();
                // Channel 2 gets the same formatting and highlighting as channel 0.
                if (FEC_Packet.FEC2_Flag == FEC_Flag.New_FEC_Cnt)
                {
                    textBox_FEC2_Flag.ForeColor = System.Drawing.Color.White;
                    textBox_FEC2_Flag.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    textBox_FEC2_Flag.ForeColor = System.Drawing.SystemColors.ControlText;
                    textBox_FEC2_Flag.BackColor = System.Drawing.SystemColors.Window;
                }

                textBox_FEC3_Count.Text = FEC_Packet.FEC3_Count.ToString("n0");
                textBox_FEC3_Frequency.Text = string.Format("{0:0,0.00}", FEC_Packet.FEC3_Frequency);
                textBox_FEC3_Flag.Text = FEC_Packet.FEC3_Flag.ToString();
                // Channel 3 gets the same formatting and highlighting as channel 0.
                if (FEC_Packet.FEC3_Flag == FEC_Flag.New_FEC_Cnt)
                {
                    textBox_FEC3_Flag.ForeColor = System.Drawing.Color.White;
                    textBox_FEC3_Flag.BackColor = System.Drawing.Color.Red;
                }
                else
                {
                    textBox_FEC3_Flag.ForeColor = System.Drawing.SystemColors.ControlText;
                    textBox_FEC3_Flag.BackColor = System.Drawing.SystemColors.Window;
                }
            }), FEC_Packet);
        }

        private delegate void DataReceivedMethodDelegate_Interrupt_Received_Packet(Interrupt_Received_Packet Packet);
        private void DataReceivedInterrupt_Received_Packet(Interrupt_Received_Packet Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_Interrupt_Received_Packet(delegate
                                                                                  {
                                                                                      // The enum's numeric value is added with no
                                                                                      // separator, so reports 0, 2 and 2 read 022 in the
                                                                                      // box.
                                                                                      string TextToDisplay = ((int)(Packet.Interrupt_Which_One)).ToString();
                                                                                      textBox_INT_Received.AppendText(TextToDisplay);
                                                                                      // A value other than Interrupt_0 to Interrupt_3 is
                                                                                      // still added to the text above but is not counted
                                                                                      // anywhere.
                                                                                      if(Packet.Interrupt_Which_One == Interrupt_Which_One.Interrupt_0)
                                                                                      {                                                                                          
                                                                                          // The counts only grow, so each label shows the
                                                                                          // total since the form was created.
                                                                                          INT0_Cntr = INT0_Cntr + 1;
                                                                                          label_INT0_Cntr.Text = INT0_Cntr.ToString();
                                                                                      }
                                                                                      else if(Packet.Interrupt_Which_One == Interrupt_Which_One.Interrupt_1)
                                                                                      {
                                                                                          INT1_Cntr = INT1_Cntr + 1;
                                                                                          label_INT1_Cntr.Text = INT1_Cntr.ToString();
                                                                                      }
                                                                                      else if(Packet.Interrupt_Which_One == Interrupt_Which_One.Interrupt_2)
                                                                                      {
                                                                                          INT2_Cntr = INT2_Cntr + 1;
                                                                                          label_INT2_Cntr.Text = INT2_Cntr.ToString();
                                                                                      }
                                                                                      else if(Packet.Interrupt_Which_One == Interrupt_Which_One.Interrupt_3)
                                                                                      {
                                                                                          INT3_Cntr = INT3_Cntr + 1;
                                                                                          label_INT3_Cntr.Text = INT3_Cntr.ToString();
                                                                                      }
                                                                                }), Packet);
        }

        //----------------------------------------------------------------------------------------
        
        private delegate void DataReceivedMethodDelegate_Manufacturing_FirmwareVersion_Read(FirmwareVersion_Read Packet);
        private void DataReceivedManufacturing_FirmwareVersion_Read(FirmwareVersion_Read Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_Manufacturing_FirmwareVersion_Read(delegate
            {
                textBox_MFG_Firmware.Text = Packet.Firmware_VersionA + "." + Packet.Firmware_VersionB + "." + Packet.Firmware_VersionC + "." + Packet.Firmware_VersionD;
                if (Packet.Firmware_VersionA != 0 || Packet.Firmware_VersionB != 0 || Packet.Firmware_VersionC != 0 || Packet.Firmware_VersionD != 0)
                    MFG_FirmwareVersion_OK = true;
            }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_Manufacturing_ADC_ConvertAndRead(ADC_ConvertAndRead Packet);
        private void DataReceivedManufacturing_ADC_ConvertAndRead(ADC_ConvertAndRead Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_Manufacturing_ADC_ConvertAndRead(delegate
            {
                // Both ADC0 and ADC1 must lie strictly between 0.7 and 0.8 volts. A reading of
                // 0.75 on both passes, while exactly 0.7 or 0.8 on either fails. ADC2 and ADC3 are
                // not checked.
                if(Packet.ADC0_FLT < 0.8f && Packet.ADC0_FLT > 0.7f && Packet.ADC1_FLT < 0.8f && Packet.ADC1_FLT > 0.7f)
                    MFG_ADC_DAC_OK = true;
            }), Packet);
        }

        private delegate void DataReceivedMethodDelegate_Manufacturing_FEC_Packet_CoundAndRead(FEC_Packet_CoundAndRead FEC_Packet);
        private void DataReceivedManufacturing_FEC_Packet_CoundAndRead(FEC_Packet_CoundAndRead FEC_Packet)
        {
            this.Invoke(new DataReceivedMethodDelegate_Manufacturing_FEC_Packet_CoundAndRead(delegate
            {
                // Only channel 0 is checked, and both bounds are exclusive: 125000 passes, while
                // 124000 or 126000 fails.
                if( FEC_Packet.FEC0_Frequency > 124000 && FEC_Packet.FEC0_Frequency < 126000)
                    MFG_PWM_OK = true;
            }), FEC_Packet);
        }
	}
}
