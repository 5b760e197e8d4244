/*
 * Builds packets straight from payload arrays, with no board or window, to pin the ADC scaling and
 * the FEC byte offsets.
 */
using System;
using Xunit;
using EVTARIX.obvoDex.EVM;

namespace EVM.Tests
{
    public class PacketTests
    {
        [Fact]
        public void ADC_volts_follow_the_reference_and_stay_zero_for_an_external_one()
        {
            // The reference, then codes 4095 and 2048 on ADC0 and ADC3.
            byte[] Data = { 0, 0xFF, 0x0F, 0, 0, 0, 0, 0x00, 0x08 };
            // Indexed by the reference byte, in ADC_VREF order.
            float[] Volts = { 3.3f, 1.5f, 2.5f };
            for(int VREF = 0; VREF < 3; VREF++)
            {
                Data[0] = (byte)VREF;
                ADC_ConvertAndRead Packet = new ADC_ConvertAndRead(Data);
                // Code 4095 gives the reference itself; the check uses four decimal places.
                Assert.Equal(Volts[VREF], Packet.ADC0_FLT, 4);
                // For 3.3 V, code 2048 gives about 1.6504 V.
                Assert.Equal(Volts[VREF] * 2048 / 4095, Packet.ADC3_FLT, 4);
            }
            Data[0] = (byte)ADC_VREF.External_VREF;
            // The external reference makes the constructor return after decoding the codes, so the
            // DEC fields are set and the volts keep their default of 0.
            ADC_ConvertAndRead External = new ADC_ConvertAndRead(Data);
            Assert.Equal(2048, External.ADC3_DEC);
            Assert.Equal(0f, External.ADC0_FLT);
        }

        [Fact]
        public void FEC_payload_is_four_little_endian_counters_of_nine_bytes()
        {
            byte[] Data = new byte[36];
            // FEC0: count 0x01020304, 125000 Hz (float 0x47F42400), New_FEC_Cnt.
            new byte[] { 0x04, 0x03, 0x02, 0x01, 0x00, 0x24, 0xF4, 0x47, 0x01 }.CopyTo(Data, 0);
            // FEC3: count 0xFF, 1 Hz (float 0x3F800000), New_FEC_Cnt.
            new byte[] { 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x80, 0x3F, 0x01 }.CopyTo(Data, 27);
            FEC_Packet_CoundAndRead Packet = new FEC_Packet_CoundAndRead(Data);
            Assert.Equal(0x01020304u, Packet.FEC0_Count);
            Assert.Equal(125000f, Packet.FEC0_Frequency);
            Assert.Equal(FEC_Flag.New_FEC_Cnt, Packet.FEC0_Flag);
            // The zeroed FEC1 and FEC2 bytes decode to a count of 0 and the flag No_New_FEC_Cnt.
            Assert.Equal(0u, Packet.FEC1_Count);
            Assert.Equal(FEC_Flag.No_New_FEC_Cnt, Packet.FEC2_Flag);
            Assert.Equal(0xFFu, Packet.FEC3_Count);
            Assert.Equal(1f, Packet.FEC3_Frequency);
            Assert.Equal(FEC_Flag.New_FEC_Cnt, Packet.FEC3_Flag);
        }
    }
}
