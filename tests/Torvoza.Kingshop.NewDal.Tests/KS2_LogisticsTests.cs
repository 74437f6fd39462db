/*
 * Tests KS2_Logistics against a database rebuilt for each test. xUnit creates a new class instance
 * per test, and the constructor recreates the file from Kingshop.sql and seeds it. The seed adds
 * user U1 (张三), carriers SF and YTO, and e-waybill types 0, 1 and 2. Each test adds the rows it
 * needs with Execute, calls one method and checks the result through the DataSet or a plain Query.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;
using Torvoza.Kingshop.NewDal;
using Xunit;

namespace Torvoza.Kingshop.NewDal.Tests
{
    public class KS2_LogisticsTests
    {
        /// <summary>
        /// Each test instance gets its own KS2_Logistics.
        /// </summary>
        private readonly KS2_Logistics logistics = new KS2_Logistics();

        public KS2_LogisticsTests()
        {
            File.Delete("Kingshop.db");
            Execute(File.ReadAllText("Kingshop.sql"));
            // The statements are separated only by line breaks, which SqlDatabase splits at line
            // starts. SF carries operator U1 and product code P1, which later tests resolve to 张三
            // and 标快. YTO has only an ID and a name.
            Execute(@"INSERT INTO [Right] VALUES ('U1', '张三')
INSERT INTO KS2_Logistics (LogisticsID, LogisticsName, Operator, Modi_Operator, ProductCode) VALUES ('SF', '顺丰速运', 'U1', 'U1', 'P1')
INSERT INTO KS2_Logistics (LogisticsID, LogisticsName) VALUES ('YTO', '圆通速递')
INSERT INTO KS2_ExpressEBillType VALUES (0, '无')
INSERT INTO KS2_ExpressEBillType VALUES (1, '菜鸟')
INSERT INTO KS2_ExpressEBillType VALUES (2, '京东')");
        }

        /// <summary>
        /// The command has no connection, so ExecuteNonQuery opens and closes one of its own.
        /// </summary>
        private static void Execute(string sql)
        {
            Database database = DatabaseService.NewDatabase();
            using (DbCommand dbCommand = database.GetSqlStringCommand(sql))
            {
                database.ExecuteNonQuery(dbCommand);
            }
        }

        private static DataTable Query(string sql)
        {
            Database database = DatabaseService.NewDatabase();
            using (DbCommand dbCommand = database.GetSqlStringCommand(sql))
            {
                // Only the first result set is returned.
                return database.ExecuteDataSet(dbCommand).Tables[0];
            }
        }

        private static DataRow Single(DataTable dt)
        {
            // Fails the test unless the table holds exactly one row.
            Assert.Equal(1, dt.Rows.Count);
            return dt.Rows[0];
        }

        private static DataSet Condition(string column, object value)
        {
            DataSet ds = new DataSet();
            // The column takes the value's type, so "顺丰" gives a string column that FindHelper
            // matches with LIKE.
            ds.Tables.Add().Columns.Add(column, value.GetType());
            ds.Tables[0].Rows.Add(value);
            return ds;
        }

        [Fact]
        public void FindMatchesPartOfTheName()
        {
            // "顺丰" is found inside "顺丰速运" by the LIKE pattern, while "中通" matches neither seeded
            // carrier.
            DataTable found = logistics.Find(Condition("LogisticsName", "顺丰")).Tables["KS2_Logistics"];
            Assert.Equal("SF", Single(found)["LogisticsID"]);
            Assert.Empty(logistics.Find(Condition("LogisticsName", "中通")).Tables[0].Rows);
        }

        [Fact]
        public void FindHelperAddsOnlyConditionsWithValues()
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("LogisticsName");
            dt.Columns.Add("PlatformID", typeof(int));
            dt.Columns.Add("Contact");
            dt.Columns.Add("Phone");
            // The first two values are kept. Contact holds DBNull and Phone is empty, so neither
            // adds a condition, and Fax has no column at all.
            dt.Rows.Add("顺", 3, DBNull.Value, "");

            FindHelper helper = new FindHelper(ds);
            foreach (string name in new[] { "LogisticsName", "PlatformID", "Contact", "Phone", "Fax" })
            {
                // Only PlatformID is given Int32 and so gets "="; the string columns get LIKE.
                helper.AddCondition(name, "A." + name, name == "PlatformID" ? DbType.Int32 : DbType.AnsiString);
            }

            Assert.Equal(" AND A.LogisticsName LIKE @LogisticsName AND A.PlatformID = @PlatformID", helper.GetConditionSQL());
            // Values come back in call order, with the string already wrapped in %.
            Assert.Equal(new object[] { "%顺%", 3 }, helper.Parameters.ConvertAll(p => p.Value));
        }

        [Fact]
        public void GetExpressTypeReturnsAllTypes()
        {
            Execute("INSERT INTO KS2_ExpressType VALUES ('EMS', '邮政')\nINSERT INTO KS2_ExpressType VALUES ('SF', '顺丰')");
            // Both inserted express types are returned.
            Assert.Equal(2, logistics.GetExpressType().Tables[0].Rows.Count);
        }

        [Fact]
        public void GetExpressNoByEOrderIDReturnsTheNumberOrEmpty()
        {
            Execute("INSERT INTO KS2_RetailOrder VALUES ('E1', 'SF123')");
            Assert.Equal("SF123", logistics.GetExpressNoByEOrderID("E1"));
            // An unknown order ID gives an empty string rather than null.
            Assert.Equal("", logistics.GetExpressNoByEOrderID("E9"));
        }

        [Fact]
        public void SelectLogisticsAddByPlatformIDLeavesOutDeletedCarriers()
        {
            // GONE has no KS2_Logistics row and SF's second code belongs to platform 2, so only
            // 'a' is left.
            Execute("INSERT INTO KS2_LogisticsAdd VALUES ('SF', 1, 'a', NULL)\nINSERT INTO KS2_LogisticsAdd VALUES ('GONE', 1, 'b', NULL)\nINSERT INTO KS2_LogisticsAdd VALUES ('SF', 2, 'c', NULL)");
            DataTable found = logistics.SelectLogisticsAddByPlatformID(1).Tables["KS2_LogisticsAdd"];
            Assert.Equal("a", Single(found)["PlatformCode"]);
        }

        [Fact]
        public void GetEExpressDefaultCpCodeNarrowsByCarrierAndType()
        {
            Execute(@"INSERT INTO KS2_Logistics_Default VALUES ('SF', '顺丰')
INSERT INTO KS2_LogisticsEExpressAdd_Default VALUES ('SF', 1, 'SF')
INSERT INTO KS2_LogisticsEExpressAdd_Default VALUES ('SF', 2, 'SFJD')
INSERT INTO KS2_LogisticsEExpressAdd_Default VALUES ('YTO', 1, 'YTO')");
            // A null carrier with type 0 narrows nothing and returns all three rows. "SF" alone
            // leaves two, and "SF" with type 2 leaves one. That row is joined to the carrier name
            // in KS2_Logistics_Default.
            Assert.Equal(3, logistics.GetEExpressDefaultCpCode(null, 0, "U1").Result.Rows.Count);
            Assert.Equal(2, logistics.GetEExpressDefaultCpCode("SF", 0, "U1").Result.Rows.Count);
            DataRow row = Single(logistics.GetEExpressDefaultCpCode("SF", 2, "U1").Result);
            Assert.Equal("SFJD", row["CpCode"]);
            Assert.Equal("顺丰", row["LogisticsName"]);
        }

        [Fact]
        public void FindServiceSettingByCpCodeTakesTheSmallestValue()
        {
            Execute(@"INSERT INTO KS2_LogisticsServiceSetting VALUES ('SF', 'COD', 'a', '5', NULL)
INSERT INTO KS2_LogisticsServiceSetting VALUES ('SF', 'COD', 'a', '3', NULL)
INSERT INTO KS2_LogisticsServiceSetting VALUES ('SF', 'INS', 'b', '1', NULL)
INSERT INTO KS2_LogisticsServiceSetting VALUES ('YTO', 'COD', 'a', '0', NULL)");
            // SF has COD twice (5 and 3) and INS once. Two rows remain, one per service, and COD
            // keeps "3".
            DataTable settings = logistics.FindKS2_LogisticsServiceSettingByCpCode("SF");
            Assert.Equal(2, settings.Rows.Count);
            Assert.Equal("3", settings.Select("Service_code = 'COD'")[0]["Attribute_value"]);
        }

        [Fact]
        public void DeleteByIDRemovesTheCarrier()
        {
            // After the delete, a search by ID no longer finds SF.
            logistics.DeleteByID("SF", "U1");
            Assert.Empty(logistics.Find(Condition("LogisticsID", "SF")).Tables[0].Rows);
        }

        [Fact]
        public void SelectByIDReturnsTheCarrierWithItsCodesAndEBillSettings()
        {
            // P1 matches SF's ProductCode, SF has two platform codes, and an e-waybill setting is
            // stored only for type 1.
            Execute(@"INSERT INTO KS2_LogisticsProductCode VALUES ('SF', 'P1', '标快', 0)
INSERT INTO KS2_LogisticsAdd VALUES ('SF', 1, 'SF-TB', 'B')
INSERT INTO KS2_LogisticsAdd VALUES ('SF', 2, 'SF-JD', 'A')
INSERT INTO KS2_LogisticsEExpressAdd VALUES ('SF', 1, 'SF', '标准快递', 1, 0)");
            DataSet ds = logistics.SelectByID("SF");

            DataRow carrier = Single(ds.Tables["KS2_Logistics"]);
            // The operator ID U1 is resolved to its name through the [Right] table.
            Assert.Equal("张三", carrier["OperatorName"]);
            Assert.Equal("P1", carrier["ProductCodeID"]);
            Assert.Equal("标快", carrier["ProductDescription"]);
            // Assigning to a read-only column would throw, so this checks that the joined column
            // can be written.
            carrier["ProductCodeID"] = "SF/P1";
            // SF-JD, though inserted second, is expected as the first row.
            Assert.Equal("SF-JD", ds.Tables["KS2_LogisticsAdd"].Rows[0]["PlatformCode"]);
            DataTable eBill = ds.Tables["KS2_LogisticsEExpressAdd"];
            // Two rows come back although only type 1 is stored. The type 2 row has a null CpCode,
            // and type 0 (无) has no row.
            Assert.Equal(2, eBill.Rows.Count);
            Assert.Equal("SF", eBill.Select("ID = 1")[0]["CpCode"]);
            Assert.Equal(DBNull.Value, eBill.Select("ID = 2")[0]["CpCode"]);

            // Without the e-waybill table, SelectByID still returns the other two tables.
            Execute("DROP TABLE KS2_LogisticsEExpressAdd");
            ds = logistics.SelectByID("SF");
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("SF-JD", ds.Tables["KS2_LogisticsAdd"].Rows[0]["PlatformCode"]);
        }

        [Fact]
        public void SaveAddsANewCarrier()
        {
            // A template for CpCode YUNDA with type 1 exists, so the save below is accepted. The
            // refusal test lacks such a template.
            Execute("INSERT INTO KS2_ExpressEBillTemplate VALUES ('YUNDA', 1, 1)");
            DataSet ds = logistics.SelectByID("YD");
            // An unknown ID gives an empty carrier table, but the tables to fill are all present.
            Assert.Empty(ds.Tables["KS2_Logistics"].Rows);
            DataRow carrier = ds.Tables["KS2_Logistics"].NewRow();
            carrier["LogisticsID"] = "YD";
            carrier["LogisticsName"] = "韵达";
            ds.Tables["KS2_Logistics"].Rows.Add(carrier);
            DataRow code = ds.Tables["KS2_LogisticsAdd"].NewRow();
            code["LogisticsID"] = "YD";
            code["PlatformID"] = 1;
            code["PlatformCode"] = "YUNDA-TB";
            ds.Tables["KS2_LogisticsAdd"].Rows.Add(code);
            // The type 1 e-waybill row is already in the DataSet and is filled in place.
            DataRow eBill = ds.Tables["KS2_LogisticsEExpressAdd"].Select("ID = 1")[0];
            eBill["CpCode"] = "YUNDA";
            eBill["TemplateType"] = 1;

            logistics.Save(ds, false, "YD", "U1");

            DataSet saved = logistics.SelectByID("YD");
            carrier = Single(saved.Tables["KS2_Logistics"]);
            Assert.Equal("韵达", carrier["LogisticsName"]);
            Assert.Equal("张三", carrier["Modi_OperatorName"]);
            // The input date is set during the save and must lie within a minute of the test's
            // clock.
            Assert.True(Math.Abs((DateTime.Now - Convert.ToDateTime(carrier["InPut_Date"])).TotalMinutes) < 1);
            Assert.Equal("YUNDA-TB", Single(saved.Tables["KS2_LogisticsAdd"])["PlatformCode"]);
            Assert.Equal("YUNDA", saved.Tables["KS2_LogisticsEExpressAdd"].Select("ID = 1")[0]["CpCode"]);
        }

        [Fact]
        public void SaveModifiesTheCarrierAndReplacesItsCodes()
        {
            Execute("INSERT INTO KS2_LogisticsAdd VALUES ('SF', 1, 'SF-TB', 'B')\nINSERT INTO KS2_LogisticsAdd VALUES ('SF', 2, 'SF-JD', 'A')");
            DataSet ds = logistics.SelectByID("SF");
            ds.Tables["KS2_Logistics"].Rows[0]["LogisticsName"] = "顺丰快递";
            // This deletes SF-JD, the first row. After the save only SF-TB remains, because the
            // stored codes follow the DataSet.
            ds.Tables["KS2_LogisticsAdd"].Rows[0].Delete();
            ds.Tables["KS2_LogisticsEExpressAdd"].Select("ID = 2")[0]["CpCode"] = "SFJD";

            // Saving as a change keeps the original Operator U1 and records U2 as Modi_Operator.
            logistics.Save(ds, true, "SF", "U2");

            DataSet saved = logistics.SelectByID("SF");
            DataRow carrier = saved.Tables["KS2_Logistics"].Rows[0];
            Assert.Equal("顺丰快递", carrier["LogisticsName"]);
            Assert.Equal("U1", carrier["Operator"]);
            Assert.Equal("U2", carrier["Modi_Operator"]);
            Assert.Equal("SF-TB", Single(saved.Tables["KS2_LogisticsAdd"])["PlatformCode"]);
            Assert.Equal("SFJD", saved.Tables["KS2_LogisticsEExpressAdd"].Select("ID = 2")[0]["CpCode"]);
        }

        [Fact]
        public void SaveRefusesAnUnsupportedTemplateAndKeepsNothing()
        {
            // Template type 2 has a name, but no KS2_ExpressEBillTemplate row allows it for SF, so
            // Save must throw.
            Execute("INSERT INTO KS2_BaseData VALUES ('KS_TemplateType', 2, '一联单')");
            DataSet ds = logistics.SelectByID("SF");
            ds.Tables["KS2_Logistics"].Rows[0]["LogisticsName"] = "顺丰快递";
            DataRow eBill = ds.Tables["KS2_LogisticsEExpressAdd"].Select("ID = 1")[0];
            eBill["CpCode"] = "SF";
            eBill["TemplateType"] = 2;

            Exception ex = Assert.Throws<Exception>(() => logistics.Save(ds, true, "SF", "U2"));

            // The message is built from the CpCode, the e-waybill type name of ID 1 and the
            // template name.
            Assert.Equal("暂不支持电子面单编号为SF的[菜鸟] 打印 [一联单]", ex.Message);
            // The name change made in the same save was not stored either.
            Assert.Equal("顺丰速运", logistics.SelectByID("SF").Tables[0].Rows[0]["LogisticsName"]);
            string log = Path.Combine(AppContext.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // The failure is written to today's log under the source "KS2_Logistics(Save)".
            Assert.Contains("KS2_Logistics(Save)", File.ReadAllText(log));
        }

        [Fact]
        public void UpdateLogisticsServiceAttributeValueFillsTheCpCodesSettings()
        {
            Execute("INSERT INTO KS2_LogisticsServiceSetting VALUES ('SF', 'COD', 'a', '100', '代收金额')\nINSERT INTO KS2_LogisticsServiceSetting VALUES ('YTO', 'INS', 'b', '5', '保价')");
            DataTable dt = new DataTable();
            dt.Columns.Add("service_code");
            dt.Columns.Add("service_value");
            dt.Columns.Add("Attribute_name");
            // Null values are stored as DBNull.
            dt.Rows.Add("COD", null, null);
            dt.Rows.Add("INS", null, null);

            // Only SF's settings are used. COD gets its value and name, while INS, which is set
            // only for YTO, stays DBNull.
            DataTable updated = logistics.UpdateLogisticsServiceAttributeValue(dt, "SF");

            Assert.Equal("100", updated.Select("service_code = 'COD'")[0]["service_value"]);
            Assert.Equal("代收金额", updated.Select("service_code = 'COD'")[0]["Attribute_name"]);
            Assert.Equal(DBNull.Value, updated.Select("service_code = 'INS'")[0]["service_value"]);
        }

        [Fact]
        public void SaveServiceSettingReplacesTheSettingsOfEachCpCode()
        {
            Execute("INSERT INTO KS2_LogisticsServiceSetting VALUES ('SF', 'COD', 'a', '1', NULL)\nINSERT INTO KS2_LogisticsServiceSetting VALUES ('YTO', 'COD', 'a', '9', NULL)");
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            foreach (string column in new[] { "CpCode", "Service_code", "Attribute_code", "Attribute_value", "Attribute_name" })
            {
                dt.Columns.Add(column);
            }
            // Only SF appears in the DataSet. Its COD setting is replaced by INS, and YTO's
            // setting is left as it was.
            dt.Rows.Add("SF", "INS", "b", "2", "保价");

            logistics.SaveKS2_LogisticsServiceSetting(ds, "U1");

            Assert.Equal("INS", Single(logistics.FindKS2_LogisticsServiceSettingByCpCode("SF"))["Service_code"]);
            Assert.Equal("9", Single(logistics.FindKS2_LogisticsServiceSettingByCpCode("YTO"))["Attribute_value"]);
        }

        [Fact]
        public void SaveLogisticsProductSettingSetsShutOut()
        {
            Execute("INSERT INTO KS2_LogisticsProductCode VALUES ('SF', 'P1', '标快', 0)\nINSERT INTO KS2_LogisticsProductCode VALUES ('SF', 'P2', '特快', 0)");
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("LogisticsID");
            dt.Columns.Add("ProductCode");
            dt.Columns.Add("ShutOut", typeof(bool));
            // Only P1 is listed, with ShutOut true; P2 is not in the DataSet.
            dt.Rows.Add("SF", "P1", true);

            logistics.SaveLogisticsProductSetting(ds);

            DataTable codes = Query("SELECT ProductCode, ShutOut FROM KS2_LogisticsProductCode ORDER BY ProductCode");
            // SQLite returns integers as Int64, hence 1L and 0L. P1 is set and P2 stays 0.
            Assert.Equal(new object[] { 1L, 0L }, new[] { codes.Rows[0]["ShutOut"], codes.Rows[1]["ShutOut"] });
        }
    }
}
