/*
 * Unit tests of BrilaTro.FromERP helpers: the ToDateTime, ToDecimal and ToInt conversions, the MD5
 * and DES helpers of SRMUser, the ZWMS_SK_MARA SOAP proxy talking to a LocalServer, and the LINQ
 * to SQL mapping of FramDataContext. No database is needed, because the data context is only
 * inspected through its Mapping.
 */
using System;
using System.Linq;
using BrilaTro.Frame.Data.Entity;
using BrilaTro.FromERP;
using BrilaTro.FromERP.SAPGetINVZS;
using Xunit;

namespace BrilaTro.Tests
{
    public class FromERPTests
    {
        [Fact]
        public void ConvertExtReadsCompactDatesAndFallsBackOnBadInput()
        {
            // A compact 14-digit yyyyMMddHHmmss string and the separated form both parse to the
            // same instant.
            Assert.Equal(new DateTime(2024, 3, 7, 8, 9, 10), "20240307080910".ToDateTime());
            Assert.Equal(new DateTime(2024, 3, 7, 8, 9, 10), "2024-03-07 08:09:10".ToDateTime());
            // Month 13 is invalid, so the conversion falls back to DateTime.MinValue instead of
            // throwing; null falls back the same way.
            Assert.Equal(DateTime.MinValue, "20241307080910".ToDateTime());
            Assert.Equal(DateTime.MinValue, ((object)null).ToDateTime());
            // ToDecimal gives 0 for DBNull, and ToInt gives 0 for non-numeric text.
            Assert.Equal(12.5m, "12.5".ToDecimal());
            Assert.Equal(0m, DBNull.Value.ToDecimal());
            Assert.Equal(0, "x".ToInt());
        }

        [Fact]
        public void SRMUserPasswordHashesAndKeysAreConsistent()
        {
            string md5 = SRMUser.Md5.md5("123456", 32);
            Assert.Equal("E10ADC3949BA59ABBE56E057F20F883E", md5);
            // The 16-character form is characters 8 to 23 of the 32-character hash; any other
            // length, such as 8, yields an empty string.
            Assert.Equal(md5.Substring(8, 16), SRMUser.Md5.md5("123456", 16));
            Assert.Equal("", SRMUser.Md5.md5("123456", 8));

            // The key is the lowercase 16-character MD5 of a fresh CreateNo value, so it differs
            // on each run. The cipher must be uppercase hex and decrypt back to the input.
            string secretKey = SRMUser.Md5.md5(SRMUser.CreateNo(), 16).ToLower();
            string cipher = SRMUser.DESEncrypt.Encrypt(md5.ToLower(), secretKey);
            Assert.Matches("^[0-9A-F]+$", cipher);
            Assert.Equal(md5.ToLower(), SRMUser.DESEncrypt.Decrypt(cipher, secretKey));
            Assert.Matches(@"^\d{18}$", SRMUser.CreateNo());
        }

        [Fact]
        public void SapMaterialProxyPostsThePlantAndReadsTheMaterials()
        {
            // This canned SOAP answer holds one T_MARA item. LocalServer serves it so that the
            // proxy goes through real HTTP.
            const string envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<n0:ZWMS_SK_MARAResponse xmlns:n0=\"urn:sap-com:document:sap:rfc:functions\"><T_MARA>"
                + "<item><WERKS>6000</WERKS><LGORT>W01</LGORT><MATNR>000000000000012345</MATNR><MAKTX>螺丝</MAKTX><NTGEW>1.5</NTGEW></item>"
                + "</T_MARA></n0:ZWMS_SK_MARAResponse></soap:Body></soap:Envelope>";
            using (var server = new LocalServer(200, envelope, "text/xml"))
            {
                var proxy = new ZWMS_SK_MARA { Url = server.Url };
                ZWMS_SK_MARAResponse answer = proxy.CallZWMS_SK_MARA(new ZWMS_SK_MARA1 { WERKS = "6000", CHG_DATE = "2024-03-07", T_MARA = new ZWMS_MARA[1] });

                // The request body must hold the function element in the rfc:functions namespace,
                // carrying the WERKS and CHG_DATE values passed in.
                Assert.Matches("<ZWMS_SK_MARA xmlns=\"urn:sap-com:document:sap:rfc:functions\">.*<WERKS[^>]*>6000</WERKS>", server.RequestBody);
                Assert.Matches("<CHG_DATE[^>]*>2024-03-07</CHG_DATE>", server.RequestBody);
                ZWMS_MARA material = Assert.Single(answer.T_MARA);
                // MATNR comes back zero-padded to 18 characters; trimming the leading zeros leaves
                // 12345.
                Assert.Equal("12345", material.MATNR.TrimStart('0'));
                Assert.Equal("螺丝", material.MAKTX);
                // NTGEW is read as a decimal from the text 1.5.
                Assert.Equal(1.5m, material.NTGEW);
            }
        }

        [Fact]
        public void DataContextMapsEveryTableWithItsKey()
        {
            using (var dc = new FramDataContext("Data Source=127.0.0.1;Initial Catalog=MES"))
            {
                // Uses reflection to collect every public Table<T> property of the context.
                var tables = typeof(FramDataContext).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(System.Data.Linq.Table<>)).ToList();
                Assert.NotEmpty(tables);
                foreach (var table in tables)
                {
                    var meta = dc.Mapping.GetTable(table.PropertyType.GetGenericArguments()[0]);
                    // Each mapped table name must start with the dbo. schema, and each row type
                    // needs at least one identity member; the property name serves as the failure
                    // message.
                    Assert.True(meta.TableName.StartsWith("dbo."), table.Name);
                    Assert.True(meta.RowType.IdentityMembers.Count > 0, table.Name);
                }
            }
        }
    }
}
