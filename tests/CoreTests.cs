/*
 * Checks the Bin2 frame codec and the Utils helpers with plain xUnit facts, with no simulator and
 * no window. Each test builds a frame or an input, runs it through the library and compares the
 * result with fixed values.
 */
using System;
using Argo;
using Argo.Protocols;
using Xunit;

namespace Tests
{
    public class CoreTests
    {
        [Fact]
        public void Bin2_RoundTrip()
        {
            // A 300-byte payload is too long for its length to fit in one byte, so the round trip
            // also covers the length field. Addresses set through DestAddress and SourceAddress
            // are read back through DS and SS.
            var b = new Bin2 { DestAddress = 17, SourceAddress = 0, Code = 0x21, Data = new byte[300] };
            b.Data[299] = 0x5A;
            var back = new Bin2(b.GetBytes4Send());
            Assert.False(back.ErrorOnLoad);
            Assert.Equal(17, back.DS);
            Assert.Equal(0, back.SS);
            Assert.Equal(0x21, back.Code);
            Assert.Equal(300, back.Len);
            Assert.Equal(0x5A, back.Data[299]);
        }

        [Fact]
        public void Bin2_DamagedFrame_ErrorOnLoad()
        {
            byte[] frame = new Bin2 { DS = 1, Code = 3, Data = new byte[] { 1, 2, 3 } }.GetBytes4Send();
            // Flipping bit 0x40 of the ninth byte of a valid frame with a three-byte payload must
            // make loading fail.
            frame[8] ^= 0x40;
            Assert.True(new Bin2(frame).ErrorOnLoad);
            // A four-byte input that opens with Bin2.Start is too short to be a frame and must be
            // refused as well.
            Assert.True(new Bin2(new byte[] { Bin2.Start, 1, 0, 3 }).ErrorOnLoad);
        }

        [Fact]
        public void Bin2_Encrypted()
        {
            var b = new Bin2 { DS = 5, Code = 0xC2, Encrypt = true, CryptoKey = "01010101", Data = new byte[] { 1, 2, 3, 4 } };
            byte[] frame = b.GetBytes4Send();
            // The payload right after the header must not appear in clear. Decoding with the same
            // key restores it, another key gives other bytes, and decoding without a key reports
            // an error.
            Assert.NotEqual(new byte[] { 1, 2, 3, 4 }, new ArraySegment<byte>(frame, Bin2.HeadLength, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new Bin2(frame, "01010101").Data);
            Assert.NotEqual(new byte[] { 1, 2, 3, 4 }, new Bin2(frame, "02020202").Data);
            Assert.True(new Bin2(frame).ErrorOnLoad);
        }

        [Fact]
        public void Utils_Conversions()
        {
            // "abc0Z" has an odd count of characters, so "a" alone becomes 0x0A, then "bc" becomes
            // 0xBC and the pair holding Z becomes 0x00. A null string gives an empty array.
            Assert.Equal(new byte[] { 0x0A, 0xBC, 0x00 }, Utils.HexStringToBytes("abc0Z"));
            Assert.Empty(Utils.HexStringToBytes(null));
            Assert.Equal("0ABC", Utils.BytesToHexString(new byte[] { 0x0A, 0xBC }, '\0', false));
            // Each value becomes two BCD digits: 17 becomes 0x17 and 99 becomes 0x99, while 100
            // has three digits and comes out as 0.
            Assert.Equal(new byte[] { 0x17, 0x99, 0 }, Utils.BytesToBCD(new byte[] { 17, 99, 100 }));
            // The six BCD bytes are read as year, month, day, hour, minute and second, with 0x24
            // meaning 2024. The four-byte form prints only down to the hour.
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 58), Utils.Get_FullDateTime(new byte[] { 0x24, 0x12, 0x31, 0x23, 0x59, 0x58 }));
            Assert.Equal("2024.12.31 23", Utils.Get_StrBDDateTimeRecord(new byte[] { 0x24, 0x12, 0x31, 0x23 }));
            // 100 is 0x64, and setting bit 15 on it gives 0x8064.
            Assert.Equal((ushort)0x8064, (ushort)((ushort)100).SetBitInObject(15, true));
            Assert.Equal(true, ((ushort)0x8064).GetBitFromObject(15));
            // The control byte 0x0D is written as "$0D" in text, and ASCII2HEX turns that back
            // into the same hex.
            Assert.Equal("AT$0D", Utils.Hex_ASCII_Encoding.HEX2ASCII("41540D"));
            Assert.Equal("41540D", Utils.Hex_ASCII_Encoding.ASCII2HEX("AT$0D"));
        }
    }
}
