/*
 * Turns the payload of each reply frame into a typed packet; Board.Hand_On builds one per frame
 * from the bytes after the two-byte header and passes it to that command's callback. Fixed fields
 * are read by offset, multi-byte numbers go through BitConverter, and status bytes are cast to the
 * enums below. No constructor checks the payload length, so a payload shorter than its layout
 * makes the constructor throw.
 */
using System;

namespace EVTARIX.obvoDex.EVM
{
    /// <summary>
    /// Casting a byte outside the named values still gives an enum value, just an unnamed one; the
    /// same holds for every enum cast in this file.
    /// </summary>
    public enum Status_3V3 { Fault = 0, Good = 1 }
    public enum Status_5V0 { Fault = 0, Good = 1 }
    public enum ADC_VREF { AVCC_3V3 = 0, Internal_1V5 = 1, Internal_2V5 = 2, External_VREF = 3 }
    public enum FEC_Flag { No_New_FEC_Cnt = 0, New_FEC_Cnt = 1 }
    public enum Interrupt_Which_One { Interrupt_0 = 0, Interrupt_1 = 1, Interrupt_2 = 2, Interrupt_3 = 3 }

    // Each packet class takes the payload of the board's reply frame; numbers are little-endian.
    public class FirmwareVersion_Read
    {
        public byte Firmware_VersionA, Firmware_VersionB, Firmware_VersionC, Firmware_VersionD;

        public FirmwareVersion_Read(byte[] Payload)
        {
            Firmware_VersionA = Payload[0];
            Firmware_VersionB = Payload[1];
            Firmware_VersionC = Payload[2];
            Firmware_VersionD = Payload[3];
        }
    }

    public class MSP430_WordRead
    {
        public ushort Value;

        public MSP430_WordRead(byte[] Payload)
        {
            // Needs at least two payload bytes; the bytes 1F 00 give 0x001F.
            Value = BitConverter.ToUInt16(Payload, 0);
        }
    }

    public class MSP430_ByteRead
    {
        public byte Value;

        public MSP430_ByteRead(byte[] Payload)
        {
            Value = Payload[0];
        }
    }

    public class UART_Packet_CharactersRead
    {
        public byte[] ReadBytes;

        public UART_Packet_CharactersRead(byte[] Payload)
        {
            // Keeps the payload array itself, so an empty UART reply gives an empty array.
            ReadBytes = Payload;
        }
    }

    public class Power_ReadStatus
    {
        public Status_3V3 Status_3V3;
        public Status_5V0 Status_5V0;

        public Power_ReadStatus(byte[] Payload)
        {
            // Byte 0 is the 3.3 V rail and byte 1 the 5 V rail; 0 means Fault and 1 means Good.
            Status_3V3 = (Status_3V3)Payload[0];
            Status_5V0 = (Status_5V0)Payload[1];
        }
    }

    public class ADC_ConvertAndRead
    {
        public ADC_VREF VREF;
        public ushort ADC0_DEC, ADC1_DEC, ADC2_DEC, ADC3_DEC;
        public float ADC0_FLT, ADC1_FLT, ADC2_FLT, ADC3_FLT;

        public ADC_ConvertAndRead(byte[] Payload)
        {
            // The layout is 9 bytes: the reference byte, then four u16 codes at offsets 1, 3, 5
            // and 7.
            VREF = (ADC_VREF)Payload[0];
            ADC0_DEC = BitConverter.ToUInt16(Payload, 1);
            ADC1_DEC = BitConverter.ToUInt16(Payload, 3);
            ADC2_DEC = BitConverter.ToUInt16(Payload, 5);
            ADC3_DEC = BitConverter.ToUInt16(Payload, 7);

            // The volts of the reference; with an external one they are not known and the FLT
            // fields stay 0.
            float Reference_Volts;
            if(VREF == ADC_VREF.AVCC_3V3)
                Reference_Volts = 3.3f;
            else if(VREF == ADC_VREF.Internal_1V5)
                Reference_Volts = 1.5f;
            else if(VREF == ADC_VREF.Internal_2V5)
                Reference_Volts = 2.5f;
            else
                return;
            // Code 4095 maps to the full reference. For example, code 0x800 = 2048 at 2.5 V gives
            // 2048 * 2.5 / 4095 ≈ 1.2503 V. The ushort is promoted to float, so no integer
            // division takes place.
            ADC0_FLT = ADC0_DEC * Reference_Volts / 4095;
            ADC1_FLT = ADC1_DEC * Reference_Volts / 4095;
            ADC2_FLT = ADC2_DEC * Reference_Volts / 4095;
            ADC3_FLT = ADC3_DEC * Reference_Volts / 4095;
        }
    }

    public class FEC_Packet_CoundAndRead
    {
        public uint FEC0_Count, FEC1_Count, FEC2_Count, FEC3_Count;
        public float FEC0_Frequency, FEC1_Frequency, FEC2_Frequency, FEC3_Frequency;
        public FEC_Flag FEC0_Flag, FEC1_Flag, FEC2_Flag, FEC3_Flag;

        // Four counters of 9 bytes each: count u32, frequency float32 Hz, flag u8.
        public FEC_Packet_CoundAndRead(byte[] Payload)
        {
            // Counter n starts at byte 9 * n. For FEC2 the count is at bytes 18 to 21, the
            // frequency at 22 to 25 and the flag at 26, so the payload needs at least 36 bytes.
            FEC0_Count = BitConverter.ToUInt32(Payload, 0);
            FEC0_Frequency = BitConverter.ToSingle(Payload, 4);
            FEC0_Flag = (FEC_Flag)Payload[8];
            FEC1_Count = BitConverter.ToUInt32(Payload, 9);
            FEC1_Frequency = BitConverter.ToSingle(Payload, 13);
            FEC1_Flag = (FEC_Flag)Payload[17];
            FEC2_Count = BitConverter.ToUInt32(Payload, 18);
            FEC2_Frequency = BitConverter.ToSingle(Payload, 22);
            FEC2_Flag = (FEC_Flag)Payload[26];
            FEC3_Count = BitConverter.ToUInt32(Payload, 27);
            FEC3_Frequency = BitConverter.ToSingle(Payload, 31);
            FEC3_Flag = (FEC_Flag)Payload[35];
        }
    }

    public class Interrupt_Received_Packet
    {
        public Interrupt_Which_One Interrupt_Which_One;

        public Interrupt_Received_Packet(byte[] Payload)
        {
            Interrupt_Which_One = (Interrupt_Which_One)Payload[0];
        }
    }
}
