using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using global::FileHandler;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class TableFileTests
    {
        private const string Text =
            "\\$TABLE\tinfos\t0\r\nname\tvalue\r\nUUID\tabc\r\nSALT\t0011\r\n" +
            "\\$TABLE\tLanguageLink\t3\r\nNumber\tPathFile\r\n1\ttexts.vdb";

        [Fact]
        public void VdbFile_FromBytesReaderAndDataSet_RoundTripsThroughGetAsBinary()
        {
            var file = new VDBFile(Encoding.UTF8.GetBytes(Text), "info.vdb");
            Assert.Equal("info.vdb", file.Name);
            Assert.Equal(2, file.FileContent.Tables.Count);
            Assert.Equal("abc", file.FileContent.Tables["infos"].Rows[0]["value"]);
            Assert.Equal(3, ((VDBTable)file.FileContent.Tables["LanguageLink"]).Attribute);
            Assert.Equal("texts.vdb", file.FileContent.Tables["LanguageLink"].Rows[0]["PathFile"]);

            var copy = new VDBFile(new VDBFile(file.FileContent).GetAsBinary());
            Assert.Equal("0011", copy.FileContent.Tables["infos"].Rows[1]["value"]);
            Assert.Single(copy.FileContent.Tables["LanguageLink"].Rows);

            Assert.Throws<Exception>(() => new VDBFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("\\$TABLE\tt\tx\r\na"))), "bad.vdb"));
        }

        [Fact]
        public void VdbAesFile_DecryptsWithKeyDerivedFromSalt()
        {
            const string salt = "00112233445566778899AABBCCDDEEFF";
            byte[] iv = new byte[16];
            for (int i = 0; i < iv.Length; i++) iv[i] = (byte)(i * 7);
            var file = new MemoryStream();
            file.Write(iv, 0, iv.Length);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(salt);
                aes.IV = iv;
                byte[] plain = Encoding.UTF8.GetBytes(Text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                file.Write(cipher, 0, cipher.Length);
            }
            file.Position = 0;

            var vdb = new VDBAESFile(file, salt, "gvariables.vdb");

            Assert.Equal("abc", vdb.FileContent.Tables["infos"].Rows[0]["value"]);
            Assert.Equal("gvariables.vdb", vdb.Name);
        }

        // The .vdb AES key: SHA-256 of the fixed salt text is the key that encrypts the SALT bytes
        // (AES-CBC, zero IV, PKCS7); the first 32 bytes of that output are the file key.
        private static byte[] DeriveKey(string salt)
        {
            byte[] saltBytes = new byte[salt.Length / 2];
            for (int i = 0; i < saltBytes.Length; i++) saltBytes[i] = Convert.ToByte(salt.Substring(i * 2, 2), 16);
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("OTIwMjAxMTcw"));
                aes.IV = new byte[16];
                byte[] encrypted = aes.CreateEncryptor().TransformFinalBlock(saltBytes, 0, saltBytes.Length);
                byte[] key = new byte[32];
                Array.Copy(encrypted, key, Math.Min(32, encrypted.Length));
                return key;
            }
        }

        [Fact]
        public void VbnFile_AsDataTable_ReadsRowsFromHeaderAndFromWrittenFile()
        {
            var columns = new List<TableColumn>
            {
                new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.SINT16, Size = 2, Name = "Speed" },
                new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.UINT32, Size = 4, Name = "Count" },
            };
            var header = new VBNHeader(0, 6, columns, 2, 2);
            byte[] rows = { 0xFE, 0xFF, 1, 0, 0, 0, 10, 0, 0, 0, 1, 0 };
            var file = new VBNFile(7, header, rows);

            var reread = new VBNFile(7, file.GetAsBinary());

            foreach (DataTable table in new[] { file.AsDataTable, reread.AsDataTable })
            {
                Assert.Equal(new[] { "Speed", "Count" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("-2", table.Rows[0]["Speed"]);
                Assert.Equal("1", table.Rows[0]["Count"]);
                Assert.Equal("10", table.Rows[1]["Speed"]);
                Assert.Equal("65536", table.Rows[1]["Count"]);
            }
            Assert.Equal(30, reread.Header.TotalHeaderSize);
        }
    }
}
