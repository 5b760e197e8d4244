/*
 * Drives a shown, connected GUI through Loopback_Board. Most tests click a request button, compare
 * the exact frame it wrote with the expected bytes, answer as the board, then pump messages until
 * the target control shows the expected text. Together they fix each command's request layout and
 * how the window formats each reply.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using EVTARIX.obvoDex.EVM;

namespace EVM.Tests
{
    public class GUITests : Loopback_Board
    {
        [Fact]
        public void Firmware_version()
        {
            Request(Window.button_FirmwareVersion_Read, new byte[] { 0x01, 0 }, 0x01, 4, 1, 2, 3, 4);
            Shows("1.2.3.4", Window.label_FirmwareVersion);
        }

        [Fact]
        public void Memory_word_and_byte_at_the_hex_address()
        {
            Window.textBox_MSP430_Address.Text = "0200";
            // The address text 0200 is sent low byte first as 00 02 with length 2, and the word
            // reply 1F 00 is shown as four hex digits.
            Request(Window.button_MSP430_WordRead, new byte[] { 0x02, 2, 0x00, 0x02 }, 0x02, 2, 0x1F, 0x00);
            Shows("001F", Window.label_MSP430_WordReadValue);
            Request(Window.button_MSP430_ByteRead, new byte[] { 0x03, 2, 0x00, 0x02 }, 0x03, 1, 0x05);
            Shows("05", Window.label_MSP430_ByteReadValue);
        }

        [Fact]
        public void UART_packets_are_logged_a_line_each()
        {
            // Each UART reply becomes one line of space-separated hex bytes, so an empty payload
            // still adds an empty line.
            Request(Window.button_UART_Read, new byte[] { 0x04, 0 }, 0x04, 2, 0x41, 0x0A);
            Request(Window.button_UART_Read, new byte[] { 0x04, 0 }, 0x04, 0);
            Shows("41 0A \r\n\r\n", Window.textBox_UART_CharactersRead);
        }

        [Fact]
        public void Power_status()
        {
            Request(Window.button_Power_Read, new byte[] { 0x05, 0 }, 0x05, 2, 1, 0);
            Shows("Fault", Window.label_Power_5V0);
            Assert.Equal("Good", Window.label_Power_3V3.Text);
        }

        [Fact]
        public void ADC_hex_and_volts_and_no_volts_with_an_external_reference()
        {
            Window.comboBox_ADC_VREF.SelectedItem = ADC_VREF.Internal_2V5;
            // The chosen reference is the request's only payload byte. In the reply, ADC0 is
            // 0x0FFF = 4095, full scale, and ADC3 is 0x0800 = 2048, about half of 2.5 V. The hex
            // fields are shown without leading zeros.
            Request(Window.button_ADC_ConvertAndRead, new byte[] { 0x06, 1, 2 }, 0x06, 9, 2, 0xFF, 0x0F, 0, 0, 0, 0, 0x00, 0x08);
            Shows("1.250V", Window.textBox_ADC3_FLT);
            Assert.Equal("FFF 800", Window.textBox_ADC0_HEX.Text + " " + Window.textBox_ADC3_HEX.Text);
            Assert.Equal("2.500V", Window.textBox_ADC0_FLT.Text);

            Window.comboBox_ADC_VREF.SelectedItem = ADC_VREF.External_VREF;
            Request(Window.button_ADC_ConvertAndRead, new byte[] { 0x06, 1, 3 }, 0x06, 9, 3, 0x00, 0x04, 0, 0, 0, 0, 0, 0);
            // With the external reference the packet leaves the volts at 0, and the window shows
            // dashes instead.
            Shows("---", Window.textBox_ADC0_FLT);
            Assert.Equal("400", Window.textBox_ADC0_HEX.Text);
        }

        [Fact]
        public void FEC_count_frequency_and_a_red_flag_only_for_a_new_count()
        {
            TextBox Flag = Window.textBox_FEC0_Flag;
            // Two header bytes plus the 36-byte payload; index 10 is FEC0's flag byte, at payload
            // offset 8.
            byte[] Reply = new byte[38];
            // FEC0: count 1234567, 125000 Hz, New_FEC_Cnt; the others zero.
            new byte[] { 0x07, 36, 0x87, 0xD6, 0x12, 0x00, 0x00, 0x24, 0xF4, 0x47, 1 }.CopyTo(Reply, 0);
            Request(Window.button_FEC_CountAndRead, new byte[] { 0x07, 0 }, Reply);
            Shows("New_FEC_Cnt", Flag);
            Assert.Equal("1,234,567 125,000.00", Window.textBox_FEC0_Count.Text + " " + Window.textBox_FEC0_Frequency.Text);
            Assert.Equal(Color.Red, Flag.BackColor);
            Assert.Equal(SystemColors.Window, Window.textBox_FEC3_Flag.BackColor);

            // Clearing FEC0's flag must also return its background to the window colour.
            Reply[10] = 0;
            Request(Window.button_FEC_CountAndRead, new byte[] { 0x07, 0 }, Reply);
            Shows("No_New_FEC_Cnt", Flag);
            Assert.Equal(SystemColors.Window, Flag.BackColor);
        }

        [Fact]
        public void Interrupts_are_logged_and_only_the_four_named_ones_counted()
        {
            // Three unrequested interrupt frames carry payloads 2, 2 and 7. The log shows each
            // number, and 7, which is not one of the four named interrupts, moves no counter.
            Send(0x08, 1, 2, 0x08, 1, 2, 0x08, 1, 7);
            Shows("227", Window.textBox_INT_Received);
            Assert.Equal("0 0 2 0", string.Join(" ", Window.label_INT0_Cntr.Text, Window.label_INT1_Cntr.Text, Window.label_INT2_Cntr.Text, Window.label_INT3_Cntr.Text));
        }

        [Fact]
        public void Requests_wait_for_Connect_and_a_wrong_address_is_reported_and_not_sent()
        {
            using(GUI Unconnected = new GUI())
                Assert.False(Unconnected.button_FirmwareVersion_Read.Enabled);
            // The message box is modal; a timer on this thread closes it.
            Timer Closer = new Timer { Interval = 300 };
            bool Reported = false;
            // PerformClick below does not return until the box is closed; each tick closes the
            // first open form other than Window and records that a report appeared.
            Closer.Tick += delegate
            {
                foreach(Form Open in Application.OpenForms)
                    if(Open != Window)
                    {
                        Reported = true;
                        Open.Close();
                        return;
                    }
            };
            Closer.Start();
            // 20G is not a valid hexadecimal address.
            Window.textBox_MSP430_Address.Text = "20G";
            Window.button_MSP430_WordRead.PerformClick();
            Closer.Stop();
            Assert.True(Reported);
            // Nothing_Sent waits 200 ms and checks that no request bytes reached the board side.
            Assert.True(Nothing_Sent());
        }
    }
}
