/*
 * Builds a new database from the Kingshop.sql schema and adds the carrier "YD" through
 * KS2_Logistics. The carrier gets a name, a phone number, a code for platform 1 and an e-waybill
 * CpCode. It then reads the carrier back by ID and by a search on part of its name. SelectByID on
 * an ID that is not stored yet supplies the empty tables that Save later takes, so the calls must
 * run in this order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;
using Torvoza.Kingshop.NewDal;

namespace Torvoza.Kingshop.Example
{
    public class Program
    {
        public static void Main()
        {
            //用表结构建库, 并加一种电子面单类型
            File.Delete("Kingshop.db");
            Database database = DatabaseService.NewDatabase();
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Kingshop.sql"));
            // The schema and one e-waybill type row go in as one command. SqlDatabase splits
            // command text into statements where a line starts with a keyword, so the INSERT has
            // to begin on its own line.
            using (DbCommand dbCommand = database.GetSqlStringCommand(schema + "\nINSERT INTO KS2_ExpressEBillType VALUES (1, '菜鸟')"))
            {
                database.ExecuteNonQuery(dbCommand);
            }

            //新物流公司: 从 SelectByID 的空表开始
            KS2_Logistics logistics = new KS2_Logistics();
            DataSet ds = logistics.SelectByID("YD");
            DataRow carrier = ds.Tables["KS2_Logistics"].NewRow();
            carrier["LogisticsID"] = "YD";
            carrier["LogisticsName"] = "韵达快递";
            carrier["Phone"] = "95546";
            ds.Tables["KS2_Logistics"].Rows.Add(carrier);
            DataRow code = ds.Tables["KS2_LogisticsAdd"].NewRow();
            code["LogisticsID"] = "YD";
            code["PlatformID"] = 1;
            code["PlatformCode"] = "YUNDA";
            ds.Tables["KS2_LogisticsAdd"].Rows.Add(code);
            // No e-waybill row is added. SelectByID already returns a row for the type inserted
            // above, even for a carrier not yet stored, so only its CpCode is set.
            ds.Tables["KS2_LogisticsEExpressAdd"].Rows[0]["CpCode"] = "YUNDA";
            // The tests pass false when saving a new carrier and true when changing a stored one.
            // The last argument is recorded as the operator.
            logistics.Save(ds, false, "YD", "admin");

            DataSet saved = logistics.SelectByID("YD");
            DataRow row = saved.Tables["KS2_Logistics"].Rows[0];
            Console.WriteLine("SelectByID: " + row["LogisticsID"] + " " + row["LogisticsName"] + " " + row["Phone"] + ", operator " + row["Operator"] + " at " + row["InPut_Date"]);
            Console.WriteLine("  platform " + saved.Tables["KS2_LogisticsAdd"].Rows[0]["PlatformID"] + ": " + saved.Tables["KS2_LogisticsAdd"].Rows[0]["PlatformCode"]);
            Console.WriteLine("  e-waybill type " + saved.Tables["KS2_LogisticsEExpressAdd"].Rows[0]["ID"] + ": CpCode " + saved.Tables["KS2_LogisticsEExpressAdd"].Rows[0]["CpCode"]);

            // FindHelper reads only the first row of the first table. A column added without a
            // type is a string column, so "韵达" is matched as part of the name "韵达快递".
            DataSet condition = new DataSet();
            condition.Tables.Add().Columns.Add("LogisticsName");
            condition.Tables[0].Rows.Add("韵达");
            Console.WriteLine("Find 韵达: " + logistics.Find(condition).Tables["KS2_Logistics"].Rows.Count + " carrier(s)");
        }
    }
}
