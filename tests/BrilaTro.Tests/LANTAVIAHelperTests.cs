/*
 * Checks the SQL text built by LANTAVIAHelper. It covers the INSERT…SELECT and UPDATE…SET heads
 * made from a column-to-expression map, and the last-time bookkeeping that Time wraps around a
 * sync query.
 */
using System.Collections.Generic;
using BrilaTro.FromERP;
using Xunit;

namespace BrilaTro.Tests
{
    public class LANTAVIAHelperTests
    {
        /// <summary>
        /// Keys are target columns and values are source expressions; both keep insertion order in
        /// the output.
        /// </summary>
        private static readonly Dictionary<string, string> Fields = new Dictionary<string, string>
        {
            { "InvCode", "a.InvCode" },
            { "Quantity", "a.Quantity" },
        };

        [Fact]
        public void InsertSQLPairsColumnsWithValueExpressions()
        {
            // The text stops after FROM, leaving the source to be appended; an empty map gives an
            // empty string.
            Assert.Equal("INSERT INTO  ICSINVENTORY (InvCode,Quantity) SELECT a.InvCode,a.Quantity FROM ",
                LANTAVIAHelper.InsertSQL("ICSINVENTORY", Fields));
            Assert.Equal("", LANTAVIAHelper.InsertSQL("ICSINVENTORY", new Dictionary<string, string>()));
        }

        [Fact]
        public void UpdateSQLSetsEachColumn()
        {
            Assert.Equal("UPDATE ICSINVENTORY SET InvCode=a.InvCode,Quantity=a.Quantity FROM ",
                LANTAVIAHelper.UpdateSQL("ICSINVENTORY", Fields));
            Assert.Equal("", LANTAVIAHelper.UpdateSQL("ICSINVENTORY", new Dictionary<string, string>()));
        }

        [Fact]
        public void TimeWrapsTheSyncSqlInTheLastTimeBookkeeping()
        {
            // The work point holds a single quote so that escaping can be checked.
            string sql = LANTAVIAHelper.Time("BrilaTro.FromERP", "ICSBOM6000", "O'Neil", "SELECT * INTO #TempBOM FROM bom WHERE MTIME>=@LastTime", "#TempBOM");

            // The quote is doubled inside the WHERE filter. The sync SQL comes before the
            // ICSERPTime update, and @LastTime moves to the highest MTIME in the temp table,
            // keeping its old value when the table is empty.
            Assert.Contains("WHERE Namespace='BrilaTro.FromERP' AND Class='ICSBOM6000' AND WorkPoint='O''Neil'", sql);
            Assert.Contains("SELECT * INTO #TempBOM FROM bom WHERE MTIME>=@LastTime", sql);
            Assert.Contains("SELECT @LastTime=ISNULL(MAX(MTIME),@LastTime) FROM #TempBOM", sql);
            Assert.True(sql.IndexOf("INTO #TempBOM") < sql.IndexOf("UPDATE ICSERPTime"));
        }
    }
}
