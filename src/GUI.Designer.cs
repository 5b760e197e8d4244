using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace EVTARIX.obvoDex.EVM
{
    partial class GUI
    {
        internal ComboBox comboBox_Port, comboBox_ADC_VREF;
        internal Button button_Connect, button_FirmwareVersion_Read, button_MSP430_WordRead, button_MSP430_ByteRead, button_UART_Read;
        internal Button button_Power_Read, button_ADC_ConvertAndRead, button_FEC_CountAndRead, button_MFG_Start;
        internal Label label_FirmwareVersion, label_MSP430_WordReadValue, label_MSP430_ByteReadValue, label_Power_3V3, label_Power_5V0, label_MFG_Result;
        internal Label label_INT0_Cntr, label_INT1_Cntr, label_INT2_Cntr, label_INT3_Cntr;
        internal TextBox textBox_MSP430_Address, textBox_UART_CharactersRead, textBox_INT_Received, textBox_MFG_Firmware;
        internal TextBox textBox_ADC0_HEX, textBox_ADC1_HEX, textBox_ADC2_HEX, textBox_ADC3_HEX;
        internal TextBox textBox_ADC0_FLT, textBox_ADC1_FLT, textBox_ADC2_FLT, textBox_ADC3_FLT;
        internal TextBox textBox_FEC0_Count, textBox_FEC1_Count, textBox_FEC2_Count, textBox_FEC3_Count;
        internal TextBox textBox_FEC0_Frequency, textBox_FEC1_Frequency, textBox_FEC2_Frequency, textBox_FEC3_Frequency;
        internal TextBox textBox_FEC0_Flag, textBox_FEC1_Flag, textBox_FEC2_Flag, textBox_FEC3_Flag;
        internal Timer timer_MFG;

        private void InitializeComponent()
        {
            Text = "EVM";
            ClientSize = new Size(970, 375);

            GroupBox Connection = Add_Group("Connection", 10, 10, 280, 55);
            comboBox_Port = Add(Connection, new ComboBox(), 10, 22, 150);
            comboBox_Port.Items.AddRange(SerialPort.GetPortNames());
            button_Connect = Add(Connection, new Button { Text = "Connect" }, 170, 20, 100);
            button_Connect.Click += button_Connect_Click;

            GroupBox Firmware = Add_Group("Firmware", 10, 70, 280, 55);
            button_FirmwareVersion_Read = Add_Request(Firmware, "Read", 10, 20, 90, button_FirmwareVersion_Read_Click);
            label_FirmwareVersion = Add(Firmware, new Label(), 110, 25, 160);

            GroupBox MSP430 = Add_Group("MSP430 memory", 10, 130, 280, 85);
            Add(MSP430, new Label { Text = "Address" }, 10, 25, 55);
            textBox_MSP430_Address = Add(MSP430, new TextBox(), 70, 22, 60);
            button_MSP430_WordRead = Add_Request(MSP430, "Word Read", 140, 20, 80, button_MSP430_WordRead_Click);
            label_MSP430_WordReadValue = Add(MSP430, new Label(), 225, 25, 50);
            button_MSP430_ByteRead = Add_Request(MSP430, "Byte Read", 140, 50, 80, button_MSP430_ByteRead_Click);
            label_MSP430_ByteReadValue = Add(MSP430, new Label(), 225, 55, 50);

            GroupBox Power = Add_Group("Power", 10, 220, 280, 55);
            button_Power_Read = Add_Request(Power, "Read", 10, 20, 90, button_Power_Read_Click);
            Add(Power, new Label { Text = "3V3" }, 110, 25, 30);
            label_Power_3V3 = Add(Power, new Label(), 140, 25, 45);
            Add(Power, new Label { Text = "5V0" }, 190, 25, 30);
            label_Power_5V0 = Add(Power, new Label(), 220, 25, 50);

            GroupBox Manufacturing = Add_Group("Manufacturing test", 10, 280, 280, 85);
            button_MFG_Start = Add_Request(Manufacturing, "Start", 10, 20, 90, button_MFG_Start_Click);
            textBox_MFG_Firmware = Add(Manufacturing, new TextBox(), 110, 22, 160);
            label_MFG_Result = Add(Manufacturing, new Label(), 10, 55, 260);
            timer_MFG = new Timer { Interval = 1000 };
            timer_MFG.Tick += timer_MFG_Tick;

            GroupBox UART = Add_Group("UART", 300, 10, 300, 205);
            button_UART_Read = Add_Request(UART, "Read", 10, 20, 90, button_UART_Read_Click);
            textBox_UART_CharactersRead = Add(UART, new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Height = 145 }, 10, 50, 280);

            GroupBox Interrupts = Add_Group("Interrupts", 300, 220, 300, 145);
            textBox_INT_Received = Add(Interrupts, new TextBox(), 10, 22, 280);
            for(int i = 0; i < 4; i++)
                Add(Interrupts, new Label { Text = "INT" + i }, 10 + 70 * i, 58, 35);
            label_INT0_Cntr = Add(Interrupts, new Label { Text = "0" }, 45, 58, 30);
            label_INT1_Cntr = Add(Interrupts, new Label { Text = "0" }, 115, 58, 30);
            label_INT2_Cntr = Add(Interrupts, new Label { Text = "0" }, 185, 58, 30);
            label_INT3_Cntr = Add(Interrupts, new Label { Text = "0" }, 255, 58, 30);

            GroupBox ADC = Add_Group("ADC", 610, 10, 350, 175);
            comboBox_ADC_VREF = Add(ADC, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 10, 22, 120);
            foreach(ADC_VREF VREF in Enum.GetValues(typeof(ADC_VREF)))
                comboBox_ADC_VREF.Items.Add(VREF);
            comboBox_ADC_VREF.SelectedIndex = 0;
            button_ADC_ConvertAndRead = Add_Request(ADC, "Convert and Read", 140, 20, 130, button_ADC_ConvertAndRead_Click);
            for(int i = 0; i < 4; i++)
                Add(ADC, new Label { Text = "ADC" + i }, 10, 58 + 28 * i, 45);
            textBox_ADC0_HEX = Add(ADC, new TextBox(), 60, 55, 60);
            textBox_ADC1_HEX = Add(ADC, new TextBox(), 60, 83, 60);
            textBox_ADC2_HEX = Add(ADC, new TextBox(), 60, 111, 60);
            textBox_ADC3_HEX = Add(ADC, new TextBox(), 60, 139, 60);
            textBox_ADC0_FLT = Add(ADC, new TextBox(), 130, 55, 80);
            textBox_ADC1_FLT = Add(ADC, new TextBox(), 130, 83, 80);
            textBox_ADC2_FLT = Add(ADC, new TextBox(), 130, 111, 80);
            textBox_ADC3_FLT = Add(ADC, new TextBox(), 130, 139, 80);

            GroupBox FEC = Add_Group("FEC", 610, 190, 350, 175);
            button_FEC_CountAndRead = Add_Request(FEC, "Count and Read", 10, 20, 130, button_FEC_CountAndRead_Click);
            for(int i = 0; i < 4; i++)
                Add(FEC, new Label { Text = "FEC" + i }, 10, 58 + 28 * i, 40);
            textBox_FEC0_Count = Add(FEC, new TextBox(), 55, 55, 80);
            textBox_FEC1_Count = Add(FEC, new TextBox(), 55, 83, 80);
            textBox_FEC2_Count = Add(FEC, new TextBox(), 55, 111, 80);
            textBox_FEC3_Count = Add(FEC, new TextBox(), 55, 139, 80);
            textBox_FEC0_Frequency = Add(FEC, new TextBox(), 140, 55, 90);
            textBox_FEC1_Frequency = Add(FEC, new TextBox(), 140, 83, 90);
            textBox_FEC2_Frequency = Add(FEC, new TextBox(), 140, 111, 90);
            textBox_FEC3_Frequency = Add(FEC, new TextBox(), 140, 139, 90);
            textBox_FEC0_Flag = Add(FEC, new TextBox(), 235, 55, 110);
            textBox_FEC1_Flag = Add(FEC, new TextBox(), 235, 83, 110);
            textBox_FEC2_Flag = Add(FEC, new TextBox(), 235, 111, 110);
            textBox_FEC3_Flag = Add(FEC, new TextBox(), 235, 139, 110);
        }

        // The request buttons stay disabled until Connect.
        private readonly List<Button> Request_Buttons = new List<Button>();

        private Button Add_Request(Control Parent, string Text, int X, int Y, int Width, EventHandler Click)
        {
            Button Request = Add(Parent, new Button { Text = Text, Enabled = false }, X, Y, Width);
            Request.Click += Click;
            Request_Buttons.Add(Request);
            return Request;
        }

        private GroupBox Add_Group(string Text, int X, int Y, int Width, int Height)
        {
            return Add(this, new GroupBox { Text = Text, Height = Height }, X, Y, Width);
        }

        private T Add<T>(Control Parent, T Control, int X, int Y, int Width) where T : Control
        {
            Control.Location = new Point(X, Y);
            Control.Width = Width;
            Parent.Controls.Add(Control);
            return Control;
        }
    }
}
