using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Argo.Devices.SmartOn;
using Xunit;

namespace Tests
{
    public class MapTests
    {
        // CRC8 как FMain.CRC8_dallas.
        static byte Crc(IEnumerable<byte> data)
        {
            // The register starts at 0x55 and each data byte is XORed into it. It is then shifted
            // right eight times, folding in 0x8C whenever a set low bit drops out, which is the
            // reflected CRC-8 the comment above names.
            byte c = 0x55;
            foreach (byte x in data)
                for (int i = 0, v = c ^ x; i < 8; i++) c = (byte)(v = (v & 1) != 0 ? (v >> 1) ^ 0x8C : v >> 1);
            return c;
        }

        /// <summary>
        /// A block is its body followed by one CRC byte computed over the body only; for example,
        /// Blk(0x80) yields two bytes, 0x80 and Crc({0x80}).
        /// </summary>
        static byte[] Blk(params byte[] body) => body.Concat(new[] { Crc(body) }).ToArray();

        /// <summary>
        /// The cast keeps only the low 16 bits, so U16(-2) gives FE FF on a little-endian machine,
        /// the byte order all expected layouts here assume.
        /// </summary>
        static byte[] U16(int v) => BitConverter.GetBytes((ushort)v);
        static byte[] U32(uint v) => BitConverter.GetBytes(v);
        /// <summary>
        /// Each int contributes exactly one byte, truncated to its low 8 bits, and arrays are
        /// copied whole, all in argument order; any other argument is unboxed as byte, which throws
        /// for types other than byte.
        /// </summary>
        static byte[] Cat(params object[] parts) =>
            parts.SelectMany(p => p is byte[] a ? a : p is int i ? new[] { (byte)i } : new[] { (byte)p }).ToArray();

        // Образ как у CompilMap: таблица 0, имя, блоки A..G подряд (null — нет блока).
        static byte[] Image(byte[] t0, string name, params byte[][] blocks)
        {
            // t0 is changed in place: offset 18 gets the name's address, which is always 131,
            // right after the table itself.
            U32(131).CopyTo(t0, 18);
            // One byte holds the name length, so a name over 255 characters would wrap.
            t0[22] = (byte)name.Length;
            // The first block follows the name; with "Point 1" it starts at 131 + 7 = 138.
            uint adr = 131 + (uint)name.Length;
            // Block k (A = 0 … G = 6) owns an 8-byte entry at 48 + 8k: address, then length. A
            // null block leaves its entry zero and does not advance adr.
            for (int k = 0; k < blocks.Length; k++)
                if (blocks[k] != null)
                {
                    // Each entry uses the block length including its CRC byte, since Blk already
                    // appended it.
                    Cat(U32(adr), U32((uint)blocks[k].Length)).CopyTo(t0, 48 + 8 * k);
                    adr += (uint)blocks[k].Length;
                }
            // The table CRC covers bytes 0..129 and lives at 130, so it must be written last,
            // after the caller's fields and the entries above.
            t0[130] = Crc(t0.Take(130));
            // The output is table, name bytes, then the non-null blocks in order, exactly matching
            // the addresses just written.
            return t0.Concat(Encoding.Default.GetBytes(name)).Concat(blocks.Where(b => b != null).SelectMany(b => b)).ToArray();
        }

        static Map Parse(byte[] img)
        {
            // The decoder's error list must be empty, so a CRC or bounds complaint fails the
            // calling test here rather than in a later field check.
            var m = new Map(false);
            Assert.Empty(m.DeCompilDetail(img));
            return m;
        }

        /// <summary>
        /// Only table 0 and the name are present, so all block entries stay zero and only table
        /// fields are checked.
        /// </summary>
        [Fact]
        public void Table0_FieldsAsLoadMapReadsThem()
        {
            byte[] t = new byte[131];
            t[0] = 17; t[1] = 0x65; t[2] = 0xC3;
            t[35] = 5; t[36] = 0xFF;     // полный номер протокола; в [1..3] только 2 его бита
            new byte[] { 2, 31, 3, 3, 27, 10 }.CopyTo(t, 23);
            U16(0x8064).CopyTo(t, 30);
            t[108] = 0x1B; t[113] = 2; t[121] = 0xA5;
            new byte[] { 0x78, 0x56, 0x34, 0x12, 0xE6, 0x13, 0xC0, 0x73 }.CopyTo(t, 122);  // пароли "12345678" как в CompilMap
            // Image fills in the name pointer and CRC of t before parsing, so the fields set above
            // are covered by the table's checksum.
            var b0 = Parse(Image(t, "Point 1")).Bl_0;

            Assert.Equal(17, b0.NetAdr);
            Assert.Equal(new byte[] { 5, 2, 5, 3, 0, 3 }, new[] { b0.UART1_P, b0.UART1_F, b0.UART1_S, b0.UART2_P, b0.UART2_F, b0.UART2_S });
            Assert.True(b0.SummerWinter);
            Assert.Equal(new byte[] { 2, 10 }, new[] { b0.Plv_h, b0.Pzv_m });
            Assert.Equal(0x8064, b0.Lim_Energi);  // бит 15 (режим) разбирает LoadMap
            Assert.Equal(new byte[] { 0x1B, 2, 0xA5 }, new[] { b0.UART_Access, b0.BD_On_Indikator, b0.ControlIO });
            Assert.Equal("78563412/19A2718C", b0.Pass1 + "/" + b0.Pass2);  // LoadMap покажет 12345678 и 12345678
            Assert.Equal("Point 1", b0.PointName);
        }

        /// <summary>
        /// Blocks A to D are built and decoded together, then a second image with a one-byte block
        /// B checks the disabled-output form.
        /// </summary>
        [Fact]
        public void BlocksAtoD()
        {
            byte[] a = Blk(Cat(2, 1, 2, new byte[] { 0, 1, 1, 1, 1, 1, 0, 1 }, 2, 1, 1,
                12, 31, 1, 7, 0x23, 8,      // сезон, праздник, особый день (тип 2, март)
                0x21, 0xDE, 0xFF, 0xFF,     // тип дня 1: тариф 2 в 07:30
                0x00, 0x00, 0x25, 0xFB,     // тип дня 2: тариф 1 в 00:00, тариф 2 в 23:59
                0xFF, 0xFF));               // заполнение до SCHED_Volum
            byte[] b = Blk(0x41, 0xA6, 15, 0x54, 0);  // по типам дней, 1 переключение
            byte[] c = Blk(Cat(U16(22000), new byte[6], U16(5), new byte[22], U16(1234)));
            byte[] d = Blk(Cat(U32(0x00100003), 7));
            // The name is empty, so block A starts at 131 and the others follow it back to back.
            var m = Parse(Image(new byte[131], "", a, b, c, d));

            var A = m.Bl_A;
            Assert.Equal(new byte[] { 2, 1, 2, 2, 1, 1 }, new[] { A.Tarif_Count, A.Sesons_Count, A.Typeday_Count, A.Switch_Tarif_Max, A.Holiday_Count, A.SpecialDay_Count });
            Assert.Equal(new byte[] { 1, 2, 2, 1, 2 }, new[] { A.md1, A.md2, A.md6, A.md7, A.md8 });
            // The special day's month byte 0x23 comes back as M = 35, so M keeps the packed byte
            // that the comment above reads as type 2 and month 3.
            Assert.Equal("12.31 1.7 35.8", string.Join(" ", A.LSesons.Concat(A.LHoliday).Concat(A.LSpecialDay).Select(x => x.M + "." + x.D)));
            Assert.Equal("1/1 2 7:30, 1/2 1 0:0, 1/2 2 23:59",
                string.Join(", ", A.LTariffing.Select(x => x.Seson + "/" + x.TypeDay + " " + x.Tarif + " " + x.HH + ":" + x.MM)));

            var B = m.Bl_B;
            Assert.Equal(new byte[] { 1, 1 }, new[] { B.Count_switch, B.Type_Schedule });
            // Flags are printed as T or F in the order IO1, IO2, relay.
            Assert.Equal("1 6:15 TFT, 2 20:0 FTF", string.Join(", ", B.LDOUT.Select(x =>
                x.IndDay + " " + x.HH + ":" + x.MM + " " + string.Concat(new[] { x.OnOff_IO1, x.OnOff_IO2, x.OnOff_Rel }.Select(f => f ? 'T' : 'F')))));

            // Block C is 34 body bytes. Its checked words sit at offsets 0, 8 and 32 (0x20),
            // matching the Cx names, and everything in between is zero.
            Assert.Equal(new ushort[] { 22000, 5, 1234 }, new[] { m.Bl_C.Cx00, m.Bl_C.Cx08, m.Bl_C.Cx20 });
            // Block D is a 32-bit Indicator followed by the TimeShow byte.
            Assert.Equal(0x00100003u, m.Bl_D.Indicator);
            Assert.Equal(7, m.Bl_D.TimeShow);

            // Выход выключен: один байт, бит 7 — тип выхода.
            Assert.Equal(1, Parse(Image(new byte[131], "", null, Blk(0x80))).Bl_B.Type_DOut);
        }

        /// <summary>
        /// Block E is placed fifth, so four nulls precede it.
        /// </summary>
        [Fact]
        public void BlockE_ArchivesAndJournals()
        {
            byte[] t = new byte[131];
            t[109] = 14;  // DLMS: маска параметров 14 байт
            byte[] e = Blk(Cat(0x41, 0x81,                                // 1 база, 2 журнала DLMS; 1 журнал, JurType 1
                3, 133, U16(0x0102), 20, 0x4E, U32(0x12345), 0x05, 0x80, new byte[12],
                U16(100), U32(0x2000), U16(0x8001), U16(0x0002),
                3, U16(50), U32(0x3000), 16, 4, U16(60), U32(0x4000), 12));
            // Table 0 is passed in because its byte 109 sets the mask length, which decides how
            // long the base's bit string becomes.
            var m = Parse(Image(t, "", null, null, null, null, e));

            var E = m.Bl_E;
            Assert.Equal(new[] { 1, 1, 1, 2 }, new[] { (int)E.JurType, E.BD_Count, E.J_Count, E.J2_Count });
            var bd = E.LBD.Single();
            Assert.Equal(new[] { 3, 133, 0x0102, 20, 6, 0x12345 }, new[] { bd.Type_Per, bd.CountByPer, bd.CountAll, bd.LenRec, bd.LenHead, (int)bd.Adr });
            // The expectations line up with the bits of 0x4E (0100 1110). Bits 3 and 6 are set and
            // bits 4 and 5 are clear, and its low three bits give LenHead 6.
            Assert.True(bd.AlgRecCreate3b && !bd.AlgRecCreate4b && !bd.AlgRecCreate5b && bd.AlgRecCreate6b);
            // Mask bytes are shown lowest bit first: 0x05 becomes 10100000 and 0x80 becomes
            // 00000001. The twelve zero bytes then pad the string to 14 × 8 = 112 characters.
            Assert.Equal("1010000000000001".PadRight(112, '0'), bd.BString);
            // Parsing a DLMS base adds parameters to BDPar, so the parsed map must list more than
            // a fresh one.
            Assert.True(m.BDPar.Count > new Map(false).BDPar.Count);  // список параметров DLMS
            var j = E.LJurnals.Single();
            // Journal event words are shown lowest bit first as well: 0x8001 sets the first and
            // last of 16 positions, and 0x0002 sets the second.
            Assert.Equal("1000000000000001", j.BS1);
            Assert.Equal("0100000000000000", j.BS2);
            // The journal address 0x2000 is printed in decimal as 8192.
            Assert.Equal("100 8192", j.RecCount + " " + j.Adr);
            // Addresses 0x3000 and 0x4000 print as 12288 and 16384.
            Assert.Equal("3 50 12288 16, 4 60 16384 12", string.Join(", ", E.LJurnals2.Select(x => x.TypeEvent + " " + x.RecCount + " " + x.Adr + " " + x.LenRec)));

            // 9 журналов DLMS: бит 3 числа теряется в Compil_E, его дает длина блока.
            byte[] e9 = Blk(Cat(0x20, 0, new byte[9 * 8]));
            // The body is 2 + 9 × 8 = 74 bytes, so at 8 bytes per DLMS journal the decoder must
            // arrive at 9 from the length alone.
            Assert.Equal(9, Parse(Image(new byte[131], "", null, null, null, null, e9)).Bl_E.J2_Count);
        }

        [Fact]
        public void BlockF_Distribution()
        {
            // First frame: four words, then TryCount 3, EndLimit 4, NFrame 5, LenTX 3 and LenRX 1,
            // then 3 TX bytes and 1 RX byte, 17 bytes in all.
            byte[] fr0 = Cat(U16(1), U16(2), U16(1000), U16(50), 3, 4, 5, 3, 1, 1, 2, 3, 0xAA);
            // Second frame has LenTX 0 and LenRX 2, so its TX is empty and its RX is the two bytes
            // 0D 0A.
            byte[] fr1 = Cat(U16(0), U16(0), U16(200), U16(0), 1, 0, 0, 0, 2, 0x0D, 0x0A);
            // The fixed header is 31 bytes. The count byte and two 2-byte offsets bring the first
            // frame to offset 36, and the second starts at 36 + 17 = 53.
            byte[] f = Blk(Cat(3, 15, U16(0x06A3), U16(10), U16(20), 0x05, 0x02, U32(0x05001234),
                0, 1, 1, 0, 1, 0xFF, 0xFF, 1, 2, 1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                2, U16(36), U16(36 + fr0.Length), fr0, fr1));
            var F = Parse(Image(new byte[131], "", null, null, null, null, null, f)).Bl_F;

            Assert.Equal(new ushort[] { 3, 15, 0x06A3, 10, 20, 5, 2 }, new[] { F.BasePeriod, F.BP_Active, F.DType, F.MinRec, F.MaxRec, F.BDMask, F.JurMask });
            Assert.Equal(0x05001234u, F.DFilter);
            Assert.Equal(new byte[] { 1, 1, 0xFF, 2, 1, 0xFF }, new[] { F.ISendFrame1CicleBrCast, F.ILastFrameSend,
                F.ILastFrameDisconnect, F.BP_Active_ICO, F.ILastFrame_ICO_Var1, F.ILastFrame_ICO_Var2 });
            var a = F.LFrame[0];
            Assert.Equal(new ushort[] { 1, 2, 1000, 50, 3, 4, 5, 3, 1 }, new[] { a.PowerKey1, a.PowerKey2, a.TimeOut, a.Pause, a.TryCount, a.EndLimit, a.NFrame, a.LenTX, a.LenRX });
            // TX and RX come back as hex strings of LenTX and LenRX bytes.
            Assert.Equal("010203/AA", a.TX + "/" + a.RX);
            Assert.Equal("/0D0A", F.LFrame[1].TX + "/" + F.LFrame[1].RX);
        }

        [Fact]
        public void BlockG_Dlms()
        {
            // The password field is one count byte plus 16 bytes, 17 in all, and P4_PassLow is
            // expected to return it whole.
            byte[] pass = Cat(4, 0x31, 0x32, 0x33, 0x34, new byte[12]);
            byte[] head = Cat(U16(0x1234), 30, U16(0x0102), pass, new byte[17], U16(-2), 60, U16(180),
                new byte[12], U32(7), new byte[32], 0x98, 3, 31, 2, 0, 0, U32(0x100), U32(0), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 2, 1);
            // The 11 zero bytes after the sealed header come back as P10_reserv_params, which the
            // test checks by length.
            head = Cat(Blk(head), new byte[11]);
            // A count of 2, then a CRC-sealed list of address/size word pairs, then 70 bytes of
            // zero padding.
            byte[] table = Cat(2, Blk(Cat(U16(208), U16(8), U16(216), U16(6))), new byte[70]);
            byte[] body0 = { 9, 1, 0x41 };
            // The first record carries the real CRC of its 3-byte body, and the test expects that
            // body back unchanged.
            byte[] files = Cat(0xF1, Crc(body0), U16(3), body0, 0xFF, 0xF0, 0xFF, U16(2), 1, 0);
            // Block G is seventh, so six nulls precede it in the image call.
            byte[] g = Blk(Cat(head, table, files, 0xFF, 0xFF));
            var m = Parse(Image(new byte[131], "", null, null, null, null, null, null, g));

            var s = m.Bl_G.StatPar;
            // P6_DLMS_Flag is expected as -2 from U16(-2), so that word is read as signed.
            Assert.Equal(new[] { 0x1234, 30, 0x0102, -2, 60, 180, 7, 0x100, 2, 1 }, new[] { s.P1_Addres, s.P2_Timeout, s.P3_Ictmo, s.P6_DLMS_Flag,
                s.P7_daylight_deviation, s.P8_time_zone, (int)s.config_wr_count, (int)s.msg_addr_lo, s.cosem_relay1_mode, s.cosem_relay1_connection_state });
            Assert.Equal(pass, s.P4_PassLow);
            Assert.Equal(new byte[] { 0x98, 3, 31, 2, 0, 0 }, s.P9_time_calendar_activale);
            Assert.Equal(11, s.P10_reserv_params.Length);
            Assert.Equal("208/8 216/6", string.Join(" ", m.Bl_G.MemArea.Select(x => x.Area_Addr + "/" + x.Area_Size)));
            Assert.Equal(body0, m.Bl_G.Files[0].F_Body);
            var f1 = m.Bl_G.Files[1];
            Assert.Equal(new byte[] { 0xF0, 0xFF, 2, 1 }, new[] { f1.F_Format, f1.F_CRC, (byte)f1.F_Size, f1.F_Index });
        }

        [Fact]
        public void CrcErrors_AreReported_AndParsingGoesOn()
        {
            // Only blocks C and D are present. With an empty name, C starts at 131 and spans 35
            // bytes including its CRC.
            byte[] img = Image(new byte[131], "", null, null, Blk(new byte[34]), Blk(Cat(U32(9), 4)));
            // Each write breaks exactly one checksum. Byte 5 lies under table 0's CRC, and image
            // byte 134 is the fourth body byte of block C.
            img[131 + 3] = img[5] = 1;  // порча данных C и таблицы 0
            var m = new Map(false);
            var err = m.DeCompilDetail(img);

            // Exactly two errors are expected, and block D, whose CRC is intact, must still be
            // decoded.
            Assert.Equal(2, err.Count);
            Assert.Contains(err, x => x.Contains("параметры счетчика"));
            Assert.Contains(err, x => x.Contains("ПКЭ"));
            Assert.Equal(9u, m.Bl_D.Indicator);
            // After cutting the image to 150 bytes, block C (131..165) and block D point past the
            // end, and the decoder must report that.
            Assert.Contains(new Map(false).DeCompilDetail(img.Take(150).ToArray()), x => x.Contains("за пределы"));
        }

        [Fact]
        public void Concentrator()
        {
            // The whole concentrator record is a single CRC-sealed body, and the name is padded to
            // 407 characters.
            byte[] img = Blk(Cat(5, 0x65, 0x00, 0x05, 64, new byte[7], U16(0x2000), 1, U16(1897), 2, 31, 3, 3, 27, 10, U16(100),
                0x78, 0x56, 0x34, 0x12, 0xE6, 0x13, 0xC0, 0x73, new byte[15], Encoding.Default.GetBytes("DCC 1".PadRight(407))));
            var m = new Map(false);
            Assert.Empty(m.DCC_Decompil(img));

            var d = m.mapDCC;
            Assert.Equal(new byte[] { 5, 1, 2, 5, 0, 0, 5, 64, 1 }, new[] { d.NetAdr, d.UART1_P, d.UART1_F, d.UART1_S, d.UART2_P, d.UART3_F, d.UART3_S, d.bank_a0a1, d.ADE7953 });
            Assert.Equal(new ushort[] { 0x2000, 1897, 100, 10 }, new[] { d.FRAMSize, d.JurRecCount, d.AmperMax, d.Pzv_m });
            Assert.True(d.SummerWinter);
            Assert.Equal("78563412/19A2718C", d.Pass1 + "/" + d.Pass2);
            Assert.Equal("DCC 1", d.PointName.Trim());

            // Flipping one bit of the first byte breaks the record's CRC, so the same call must
            // now report an error.
            img[0] ^= 1;
            Assert.NotEmpty(m.DCC_Decompil(img));
        }
    }
}
