/*
 * Provides shared constants and fixed-point conversion helpers for an assembler, a thin wrapper
 * that drives an FT260 USB bridge through raw HidSharp reports, and a per-instruction record of
 * operand and encoding data. The conversion helpers scale a decimal fraction or a 31-bit integer
 * into a fixed-width immediate field, either clamping out-of-range input or returning null. The
 * HID wrapper fills byte buffers by hand, sends them with SetFeature or Write, and often sleeps
 * 100 ms so the device can act before the next report. The I2C initializer sends its two feature
 * reports in a fixed order.
 */
using System;
using System.IO;
using HidSharp;

namespace FXCoreAsm
{
    class common
    {
        public const int maxparams = 2;
        public const int maxmem = 32768;
        public const int maxaddro = 16535;
        /// <summary>
        /// The value is 1 - 2^-31 rounded, the largest fraction a 31-bit signed fixed-point word
        /// holds.
        /// </summary>
        public static readonly decimal maxs31 = 0.999999999534338m; // 31 bit signed fixed point number
        public static readonly decimal mins31 = -1.0m;
        public static int[] fieldsize = { 8, 8, 16 };
        /// <summary>
        /// Entries at the same index pair a two-digit hex format with an 8-bit mask and a
        /// four-digit format with a 16-bit mask.
        /// </summary>
        public static string[] paramprint = { "X2", "X4" };
        public static uint[] parammask = { 0xff, 0xffff };
        public const int maximm1 = 1; // 1 bit with sign so only 1 bit...
        public const int maximm4 = 15; // 4 bits
        public const int maximm5 = 31; // 5-bits
        public const int maximm6 = 63; // 6-bits
        public const int maximm16 = 65535; // 16 bits
        public const int minimm16 = -65536; // 16 bits
        public const int basecore = 16;
        public const int basemreg = 0x80;
        public const int maxoffset = 1023;
        public const int maxclks = 3000;
        public const int maxins = 1024;
        public const int maxutil = 3567;
        public const string mathops = "+-*/()^|&";


        public static bool code_error(StreamWriter afile, string errormsg, int linenum, string linetxt)
        {
            afile.WriteLine("ERROR: Line number " + linenum.ToString("D5") + ": \"" + linetxt + "\" - " + errormsg);
            return true;
        }


        /// <summary>
        /// Returns null outside [-1.0, maxs31], else scales by int.MaxValue; Convert.ToInt32 rounds
        /// half to even, so 0.5 gives 1073741824 and -1.0 gives -2147483647.
        /// </summary>
        public static int? conS31I32(decimal thedec)
        {
            if (thedec > maxs31) { return null; }
            if (thedec < mins31) { return null; }
            
            return Convert.ToInt32(thedec * (decimal)int.MaxValue);
        }
        public static int conimm16(decimal thedec)
        {
            if (thedec < -1) { return maxmem; }
            if (thedec > 1) { return 32767; }
            return Convert.ToInt32(thedec * 32767);
        }
        /// <summary>
        /// Accepts only [-1.0, 1.0) and returns null otherwise; 0.5 * 32767 = 16383.5 rounds to
        /// even, giving 16384.
        /// </summary>
        public static int? conimm16d(decimal thedec)
        {
            if (thedec < -1.0m) { return null; }
            if (thedec >= 1.0m) { return null; }
            return Convert.ToInt32(thedec * 32767);
        }
        public static int conimm16(int theint)
        {
            if (theint < 0) { return 0; }
            if (theint > int.MaxValue) { return maximm16; }
            // Keeps the top 16 bits of a non-negative 31-bit value, so 0x40000000 becomes 32768.
            return theint >> 15;
        }
        /// <summary>
        /// Maps [0, 1] onto 0..1023 and clamps outside it; 0.5 gives 511.5, which rounds to 512.
        /// </summary>
        public static int conimm10(decimal thedec)
        {
            if (thedec < 0) { return 0; }
            if (thedec > 1) { return maxoffset; }
            return Convert.ToInt32(thedec * maxoffset);
        }
        public static int conimm10(int theint)
        {
            if (theint < 0) { return 0; }
            if (theint > int.MaxValue) { return maxoffset; }
            // Keeps the top 10 bits of a non-negative 31-bit value, so 0x40000000 becomes 512.
            return theint >> 21;
        }
        /// <summary>
        /// Produces a 10-bit two's-complement field with 511 as the positive limit and 512 as the
        /// most negative pattern.
        /// </summary>
        public static int conimm10d(decimal thedec)
        {
            if (thedec >= 1) { return 511; }
            if (thedec <= -1.0m) { return 512; }
            // The mask turns negatives into 10-bit form: -0.5 gives -255.5, which rounds to -256,
            // and & 0x3ff makes 768.
            return Convert.ToInt32(thedec * 511) & 0x3ff;
        }
        public static int conimm10d(int theint)
        {
            if (theint >= 512) { return 511; }
            // The unchecked cast evaluates to -512, so anything at or below it maps to 512.
            if (theint <= unchecked((int)(0x100000000 - 512))) { return 512; }
            return theint >> 22;
        }
        /// <summary>
        /// Same clamp-and-scale pattern as conimm5 and conimm4: 0.5 * 63 = 31.5 rounds to 32.
        /// </summary>
        public static int conimm6(decimal thedec)
        {
            if (thedec < 0) { return 0; }
            if (thedec > 1) { return maximm6; }
            return Convert.ToInt32(thedec * maximm6);
        }
        public static int conimm5(decimal thedec)
        {
            if (thedec < 0) { return 0; }
            if (thedec > 1) { return maximm5; }
            return Convert.ToInt32(thedec * maximm5);
        }
        public static int conimm4(decimal thedec)
        {
            if (thedec < 0) { return 0; }
            if (thedec > 1) { return maximm4; }
            return Convert.ToInt32(thedec * maximm4);
        }
        /// <summary>
        /// Only inputs of 1 or more yield 1; every fraction below 1 yields 0.
        /// </summary>
        public static int conimm1(decimal thedec)
        {
            if (thedec < 1) { return 0; }
            return 1;
        }
        public static int conimm1(int theint)
        {
            // Negative inputs and anything below 0x10000000 yield 0.
            if (theint < 0x10000000) { return 0; }
            return 1;
        }
    }

    /// <summary>
    /// Each method below takes an already-open HidStream and returns a status code instead of
    /// throwing one of its own.
    /// </summary>
    class FT260_wrap // wrap the HID commands instead of the required C-type DLLs
    {
        public enum FT260_STATUS
        {
            FT260_OK = 0,
            FT260_INVALID_HANDLE,
            FT260_DEVICE_NOT_FOUND,
            FT260_DEVICE_NOT_OPENED,
            FT260_DEVICE_OPEN_FAIL,
            FT260_DEVICE_CLOSE_FAIL,
            FT260_INCORRECT_INTERFACE,
            FT260_INCORRECT_CHIP_MODE,
            FT260_DEVICE_MANAGER_ERROR,
            FT260_IO_ERROR,
            FT260_INVALID_PARAMETER,
            FT260_NULL_BUFFER_POINTER,
            FT260_BUFFER_SIZE_ERROR,
            FT260_UART_SET_FAIL,
            FT260_RX_NO_DATA,
            FT260_GPIO_WRONG_DIRECTION,
            FT260_INVALID_DEVICE,
            FT260_INVALID_OPEN_DRAIN_SET,
            FT260_INVALID_OPEN_DRAIN_RESET,
            FT260_I2C_READ_FAIL,
            FT260_OTHER_ERROR
        };

        public enum FT260_UART_Mode // UART interface mode
        {
            FT260_UART_OFF = 0x00,
            FT260_UART_RTS_CTS_MODE = 0x01, // UART RTS CTS Mode.
            FT260_UART_DTR_DSR_MODE = 0x02, // UART DTR DSR Mode.
            FT260_UART_XON_XOFF_MODE = 0x03,// UART Xon Xoff Mode.
            FT260_UART_NO_FLOW_CTRL_MODE = 0x04 // UART No Flow Control Mode.
        };

        public enum FT260_Clock_Rate
        {
            FT260_SYS_CLK_12M = 0,
            FT260_SYS_CLK_24M,
            FT260_SYS_CLK_48M
        };

        public enum FT260_Data_Bit
        {
            FT260_DATA_BIT_7 = 7,
            FT260_DATA_BIT_8 = 8
        };

        public enum FT260_Stop_Bit
        {
            FT260_STOP_BITS_1 = 0,
            FT260_STOP_BITS_2 = 2
        };

        public enum FT260_Parity
        {
            FT260_PARITY_NONE = 0,
            FT260_PARITY_ODD = 1,
            FT260_PARITY_EVEN = 2,
            FT260_PARITY_MARK = 3,
            FT260_PARITY_SPACE = 4
        };

        public enum FT260_RI_Wakeup_Type // RI (Ring Indicator) wakeup triggering type of UART
        {
            FT260_RI_WAKEUP_RISING_EDGE = 0,
            FT260_RI_WAKEUP_FALLING_EDGE = 1
        };


        public enum FT260_Suspend_Out_Polarity // Suspend out pin polarity
        {
            FT260_SUSPEND_OUT_LEVEL_HIGH = 0,
            FT260_SUSPEND_OUT_LEVEL_LOW = 1
        };

        public enum FT260_Interrupt_Trigger_Type
        {
            FT260_INTR_RISING_EDGE = 0,
            FT260_INTR_LEVEL_HIGH,
            FT260_INTR_FALLING_EDGE,
            FT260_INTR_LEVEL_LOW
        };

        public enum FT260_Interrupt_Level_Time_Delay
        {
            FT260_INTR_DELY_1MS = 1,
            FT260_INTR_DELY_5MS,
            FT260_INTR_DELY_30MS
        };

        /// <summary>
        /// Members without explicit values continue from the previous one, so FT260_DS_CTL3 is 81
        /// and FT260_GPIO_PULL_DOWN is 99.
        /// </summary>
        public enum FT260_PARAM_1
        {
            FT260_DS_CTL0 = 80,
            FT260_DS_CTL3,
            FT260_DS_CTL4,
            FT260_SR_CTL0,
            FT260_GPIO_PULL_UP = 97,
            FT260_GPIO_OPEN_DRAIN,
            FT260_GPIO_PULL_DOWN,
            FT260_GPIO_GPIO_SLEW_RATE = 101
        };

        public enum FT260_PARAM_2
        {
            FT260_GPIO_GROUP_SUSPEND_0 = 16,
            FT260_GPIO_GROUP_SUSPEND_A,
            FT260_GPIO_DRIVE_STRENGTH = 100
        };

        public enum FT260_GPIO2_Pin
        {
            FT260_GPIO2_GPIO = 0,
            FT260_GPIO2_SUSPOUT = 0x01,
            FT260_GPIO2_PWREN = 0x02,
            FT260_GPIO2_TX_LED = 0x04
        };

        public enum FT260_GPIOA_Pin
        {
            FT260_GPIOA_GPIO = 0,
            FT260_GPIOA_TX_ACTIVE = 3,
            FT260_GPIOA_TX_LED = 4
        };

        public enum FT260_GPIOG_Pin
        {
            FT260_GPIOG_GPIO = 0,
            FT260_GPIOG_PWREN = 2,
            FT260_GPIOG_RX_LED = 5,
            FT260_GPIOG_BCD_DET = 6
        };

        /// <summary>
        /// Each member is a single bit, so several pins can be combined with bitwise OR.
        /// </summary>
        public enum FT260_GPIO
        {
            FT260_GPIO_0 = 0x0001,
            FT260_GPIO_1 = 0x0002,
            FT260_GPIO_2 = 0x0004,
            FT260_GPIO_3 = 0x0008,
            FT260_GPIO_4 = 0x0010,
            FT260_GPIO_5 = 0x0020,
            FT260_GPIO_A = 0x0040,
            FT260_GPIO_B = 0x0080,
            FT260_GPIO_C = 0x0100,
            FT260_GPIO_D = 0x0200,
            FT260_GPIO_E = 0x0400,
            FT260_GPIO_F = 0x0800,
            FT260_GPIO_G = 0x1000,
            FT260_GPIO_H = 0x2000
        };


        public enum FT260_GPIO_DIR
        {
            FT260_GPIO_IN = 0,
            FT260_GPIO_OUT
        };

        public enum FT260_I2C_FLAG
        {
            FT260_I2C_NONE = 0,
            FT260_I2C_START = 0x02,
            FT260_I2C_REPEATED_START = 0x03,
            FT260_I2C_STOP = 0x04,
            /// <summary>
            /// Equals the START and STOP bits ORed together.
            /// </summary>
            FT260_I2C_START_AND_STOP = 0x06
        };

        /// <summary>
        /// Both reports reuse one 64-byte buffer; bytes not set stay zero, and the second report
        /// overwrites only bytes 0 to 3.
        /// </summary>
        public static FT260_STATUS FT260_HID_I2CMaster_Init(HidSharp.HidStream devstream, uint speed)
        {
            byte[] buffer = new byte[64];
            // init I2C speed in kbps

            // 0xA1 request, 0x20 I2C system control

            buffer[0] = 0xA1;
            buffer[1] = 0x20;
            devstream.SetFeature(buffer);
            System.Threading.Thread.Sleep(100);


            // init 0xA1, 0x22 = Set I2C Mode Value

            buffer[0] = 0xA1;
            buffer[1] = 0x22;
            // Speed is sent little-endian: 400 (0x0190) gives 0x90 here and 0x01 in the next byte.
            buffer[2] = (byte)(0xff & speed) ; // LSB
            buffer[3] = (byte)((0xff & (speed >> 8))); // MSB
            devstream.SetFeature(buffer);
            System.Threading.Thread.Sleep(100);

            return FT260_STATUS.FT260_OK;
        }


        /// <summary>
        /// Fills byte 0 with 0xC0 before GetFeature, then takes the status byte from the reply.
        /// </summary>
        public static FT260_STATUS FT260_HID_I2CMaster_GetStatus(HidSharp.HidStream devstream, ref byte I2Cstatus, bool islinux)
        {
            byte[] buffer = new byte[64];

            buffer[0] = 0xC0;
            devstream.GetFeature(buffer);
            System.Threading.Thread.Sleep(100);

            I2Cstatus = buffer[1];

            // On Linux the status byte is read one position later in the returned buffer.
            if (islinux) { I2Cstatus = buffer[2]; }
                
            return FT260_STATUS.FT260_OK;
        }


        /// <summary>
        /// Builds a report of exactly bytestowrite + 4 bytes: a header byte, the address, the flag,
        /// the length, then the payload copied from data.
        /// </summary>
        public static FT260_STATUS FT260_HID_I2C_Write(HidSharp.HidStream devstream, byte i2caddr, FT260_I2C_FLAG flag, ref byte[] data, uint bytestowrite, ref uint byteswritten)
        {
            // first screen bytestowrite, bytestowrite max 60

            // NOTE: 7 bit addressing only... (7 bits only)

            byte[] buffer;
            uint numbytes;

            // Payloads over 60 bytes are rejected before any buffer is built or anything is sent.
            if (bytestowrite > 60)
            {
                return FT260_STATUS.FT260_BUFFER_SIZE_ERROR;
            }

            numbytes = bytestowrite + 4;
            buffer = new byte[numbytes];

            // The header byte grows by one for each four payload bytes: 10 bytes gives (10 - 1) /
            // 4 = 2, so the header is 0xD2 and the report is 14 bytes.
            numbytes = (bytestowrite - 1) / 4;
            buffer[0] = (byte)(0xD0 + (byte)numbytes); // got mask numbytes, 0...15
            buffer[1] = i2caddr;
            buffer[2] = (byte)flag;
            buffer[3] = (byte)bytestowrite;

            for (numbytes = 0; numbytes < bytestowrite; ++numbytes) { buffer[4 + numbytes] = data[numbytes]; }

            devstream.Write(buffer);
            // Reports the requested count as written; the device sends no confirmation here.
            byteswritten = bytestowrite;
            return FT260_STATUS.FT260_OK;
        }


        /// <summary>
        /// Sends a request report, then reads the reply into the same 64-byte buffer, so the
        /// request bytes are overwritten.
        /// </summary>
        public static FT260_STATUS FT260_HID_I2C_Read(HidSharp.HidStream devstream, byte i2caddr, FT260_I2C_FLAG flag, ref byte[] data, uint bytestoread, ref uint bytes_read, uint timeout)
        {
            // NOTE: 7 bit addressing only... (7 bits only)

            byte[] buffer;
            buffer = new byte[64];

            buffer[0] = 0xC2;
            buffer[1] = i2caddr;
            buffer[2] = (byte)flag;
            // The requested count is cast to one byte, so only its low 8 bits are sent.
            buffer[3] = (byte)bytestoread;
            buffer[4] = 0;

            // send the command
            devstream.Write(buffer);
            System.Threading.Thread.Sleep(100);
            devstream.Read(buffer);

            System.Threading.Thread.Sleep(100); 

            // The device's reply sets the count; data must have room for that many bytes, which
            // start at reply offset 2.
            bytes_read = (uint)buffer[1];

            for(uint nbytes=0; nbytes<bytes_read; ++nbytes) { data[nbytes] = buffer[2+nbytes]; }
                

            return FT260_STATUS.FT260_OK;
        }

        /// <summary>
        /// Disposes the stream, so it can't be used again after this call.
        /// </summary>
        public static FT260_STATUS FT260_HID_Close(HidSharp.HidStream devstream)
        {
            devstream.Dispose();
            return FT260_STATUS.FT260_OK;
        }
    }

    /// <summary>
    /// Each array has maxparams slots, one per operand position, and the three arrays share that
    /// index.
    /// </summary>
    class asminfo
    {
        public paramtypes[] theparams = new paramtypes[common.maxparams];
        public readwrite[] paramrw = new readwrite[common.maxparams];
        public paramfield[] field = new paramfield[common.maxparams];
        public int numparam = 0;

        public uint instbase;
        public int clks;
        public int coreu;
        
        public string xlat;
    }
}
