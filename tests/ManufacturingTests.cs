/*
 * Plays the board through a manufacturing run: one Start click must send three requests back to
 * back, and the three reply frames decide PASS or FAIL.
 */
using Xunit;

namespace EVM.Tests
{
    public class ManufacturingTests : Loopback_Board
    {
        [Fact]
        public void Run_passes_then_fails_from_cleared_flags_and_hands_the_replies_back()
        {
            byte[] Requests = { 0x01, 0, 0x06, 1, 2, 0x07, 0 };
            // 55 bytes, made of replies of 6, 11 and 38 bytes.
            byte[] Replies = new byte[55];
            // Version 1.0.0.0; ADC0 and ADC1 code 0x4CD (0.750 V at 2.5 V); FEC0 at 125000 Hz.
            new byte[] { 0x01, 4, 1, 0, 0, 0, 0x06, 9, 2, 0xCD, 0x04, 0xCD, 0x04, 0, 0, 0, 0, 0x07, 36, 0, 0, 0, 0, 0x00, 0x24, 0xF4, 0x47 }.CopyTo(Replies, 0);
            Request(Window.button_MFG_Start, Requests, Replies);
            Shows("PASS", Window.label_MFG_Result);
            Assert.Equal("1.0.0.0", Window.textBox_MFG_Firmware.Text);

            // ADC1 code 0x5C2, 0.900 V.
            Replies[11] = 0xC2;
            Replies[12] = 0x05;
            Request(Window.button_MFG_Start, Requests, Replies);
            Shows("FAIL: ADC/DAC", Window.label_MFG_Result);

            // After the run, a plain version reply reaches the normal firmware label.
            Request(Window.button_FirmwareVersion_Read, new byte[] { 0x01, 0 }, 0x01, 4, 2, 0, 0, 0);
            Shows("2.0.0.0", Window.label_FirmwareVersion);
        }
    }
}
