/*
 * Tests the conversion helpers of MyCommonFunc: raw device words and file bytes to numbers,
 * readings to display and SQL text, program step codes to editor list indexes and back, address
 * helpers, and sorting data rows by time. The text tests run under ru-RU through InCulture, whose
 * comma decimal separator would show up if a helper used the current culture. Row builds data rows
 * with empty value arrays, because only their time matters to the sort.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace mn2.Tests
{
    public class MyCommonFuncTests
    {
        // ---------------- device words and file bytes ----------------

        [Fact]
        public void bytes2int16_first_byte_high_signed()
        {
            // The first byte is the high one, so 0x01, 0x05 give 0x0105, which is 261.
            Assert.Equal((short)0x0105, MyCommonFunc.bytes2int16(0x01, 0x05));   // a file tag
            Assert.Equal((short)-1, MyCommonFunc.bytes2int16(0xFF, 0xFF));       // "to end of file"
            Assert.Equal((short)0x0080, MyCommonFunc.bytes2int16(0x00, 0x80));   // low byte not sign-extended
        }

        [Fact]
        public void d2i16_to_i32_first_word_high_low_word_unsigned()
        {
            Assert.Equal(0x00010002, MyCommonFunc.d2i16_to_i32(1, 2));
            // The low word 0x8000 counts as 32768, not -32768, so the result keeps the high word's
            // 1.
            Assert.Equal(0x00018000, MyCommonFunc.d2i16_to_i32(1, unchecked((short)0x8000)));
            // -1 and -2 are 0xFFFF and 0xFFFE, which join to 0xFFFFFFFE, and that is -2 as an int.
            Assert.Equal(-2, MyCommonFunc.d2i16_to_i32(-1, -2));
        }

        [Fact]
        public void d2i16_to_f32_same_word_order_as_i32()
        {
            // A high word of 0x3F80 and a low word of 0x0000 form 0x3F800000, the IEEE single for
            // 1.0.
            Assert.Equal(1.0f, MyCommonFunc.d2i16_to_f32(0x3F80, 0x0000));
            // 0x3F808000: the low word's top bit is the 8th mantissa bit.
            Assert.Equal(1.00390625f, MyCommonFunc.d2i16_to_f32(0x3F80, unchecked((short)0x8000)));
            // 0xFF800000: the gauges' no-data mark.
            Assert.Equal(float.NegativeInfinity, MyCommonFunc.d2i16_to_f32(unchecked((short)0xFF80), 0));
        }

        [Theory]
        [InlineData(0x3C00, 1.0f)]                        // normal
        [InlineData(0xC000, -2.0f)]                       // sign bit
        [InlineData(0x0001, 5.9604644775390625E-8f)]      // subnormal, 2^-24
        [InlineData(0x7C00, float.PositiveInfinity)]      // exponent all ones
        [InlineData(0x7E00, float.NaN)]
        public void f16_to_f32_half_precision(int word, float expected)
        {
            // The cast is unchecked because 0xC000 is above short.MaxValue and has to wrap to the
            // negative short with the same bits. float.Equals counts NaN as equal to NaN, so the
            // 0x7E00 row can pass.
            Assert.Equal(expected, MyCommonFunc.f16_to_f32(unchecked((short)word)));
        }

        [Fact]
        public void termdata2vals_is_tenths()
        {
            // Raw readings are in tenths: 25 gives 2.5 and -1 gives -0.1.
            Assert.Equal(2.5f, MyCommonFunc.termdata2vals(25));
            Assert.Equal(-0.1f, MyCommonFunc.termdata2vals(-1));
        }

        // ---------------- value texts ----------------

        [Theory]
        [InlineData(DEV_TYPE.TERMODAT_INT, 1234.56f, "1234.6")]
        [InlineData(DEV_TYPE.VAC_FLOAT, 0.000123f, "1.23E-4")]
        [InlineData(DEV_TYPE.TERMODAT_INT, float.NegativeInfinity, "---")]
        public void DevType2DataStr_dot_in_any_culture(DEV_TYPE type, float val, string expected)
        {
            // ru-RU would write 1234,6, so the expected dot shows that the helper formats with a
            // fixed culture. 1234.56 is rounded to one decimal, and negative infinity, the no-data
            // mark, prints as ---.
            Assert.Equal(expected, InCulture("ru-RU", () => MyCommonFunc.DevType2DataStr(type, val)));
        }

        [Theory]
        [InlineData(DEV_TYPE.TERMODAT_INT, 25.5f, "25.5")]
        [InlineData(DEV_TYPE.VAC_FLOAT, 1.5E-5f, "1.5E-05")]
        [InlineData(DEV_TYPE.VAC_FLOAT, float.NegativeInfinity, "NULL")]
        public void DevType2DataStr4base_sql_literal(DEV_TYPE type, float val, string expected)
        {
            // For the database, the no-data mark becomes the SQL word NULL, and VAC_FLOAT values
            // keep a two-digit exponent, as in 1.5E-05.
            Assert.Equal(expected, InCulture("ru-RU", () => MyCommonFunc.DevType2DataStr4base(type, val)));
        }

        // ---------------- program step type ----------------

        [Fact]
        public void step_codes_inverse_on_editor_list()
        {
            // Indexes 0 to 6 of the editor list map to step codes and back, and each such code
            // maps to an index and back. The two helpers are therefore inverses on this range.
            for (short i = 0; i <= 6; i++)
            {
                Assert.Equal(i, MyCommonFunc.term_steps_to_NORM(MyCommonFunc.NORM_to_term_steps(i)));
                short code = MyCommonFunc.NORM_to_term_steps(i);
                Assert.Equal(code, MyCommonFunc.NORM_to_term_steps(MyCommonFunc.term_steps_to_NORM(code)));
            }
        }

        [Fact]
        public void term_steps_to_NORM_stays_a_list_index()
        {
            // Codes outside the list, even the extremes of short, must still give an index from 0
            // to 6 that the editor can show.
            foreach (short code in new short[] { short.MinValue, -1, 7, short.MaxValue })
                Assert.InRange(MyCommonFunc.term_steps_to_NORM(code), (short)0, (short)6);
        }

        // ---------------- addresses ----------------

        [Fact]
        public void IP_helpers_round_trip_first_octet_highest()
        {
            // 192, 168, 0 and 255 are 0xC0, 0xA8, 0x00 and 0xFF, and the first octet lands in the
            // top byte.
            uint ip = MyCommonFunc.IPs_to_UInt32(192, 168, 0, 255);
            Assert.Equal(0xC0A800FFu, ip);
            Assert.Equal("192.168.0.255", MyCommonFunc.UInt32_to_IPstr(ip));

            string b1, b2, b3, b4;
            // The four text-box strings must read back to the same number.
            MyCommonFunc.UInt32_to_IP_box(ip, out b1, out b2, out b3, out b4);
            Assert.Equal(ip, MyCommonFunc.IP_boxes_to_UInt32(b1, b2, b3, b4));
        }

        [Fact]
        public void COM_str_to_byte_takes_the_number()
        {
            // The whole number after COM is taken, so two-digit ports such as 12 work.
            Assert.Equal((byte)3, MyCommonFunc.COM_str_to_byte("COM3"));
            Assert.Equal((byte)12, MyCommonFunc.COM_str_to_byte("COM12"));
        }

        [Fact]
        public void Byte2Hex_two_upper_case_digits()
        {
            // 10 gives 0A: the result is padded to two digits and written in upper case.
            Assert.Equal("0A", MyCommonFunc.Byte2Hex(10));
            Assert.Equal("FF", MyCommonFunc.Byte2Hex(255));
        }

        // ---------------- data rows ----------------

        [Fact]
        public void ddsCompareByTime_sorts_ascending()
        {
            DateTime t0 = new DateTime(2020, 1, 1, 12, 0, 0);
            List<dev_data_struct> list = new List<dev_data_struct>
            {
                Row(t0.AddSeconds(2)), Row(t0), Row(t0.AddSeconds(1))
            };
            // The rows start out of order, at 2 s, 0 s and 1 s after t0, and must end up
            // ascending.
            list.Sort(MyCommonFunc.ddsCompareByTime);
            Assert.Equal(new[] { t0, t0.AddSeconds(1), t0.AddSeconds(2) },
                         list.ConvertAll(r => r.DateTime_val).ToArray());
        }

        private static dev_data_struct Row(DateTime t)
        {
            return new dev_data_struct(t, 0, new float[0], new float[0], new float[0], DEV_TYPE.TERMODAT_INT, 0);
        }

        private static string InCulture(string name, Func<string> f)
        {
            // The old culture is restored in finally, so a failing call inside f cannot leave
            // ru-RU on the thread for later tests.
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { return f(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }
    }
}
