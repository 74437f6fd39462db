/*
 * Reads and writes logistics records kept in KS2_Logistics and its related tables: platform
 * mappings in KS2_LogisticsAdd, per e-bill type settings in KS2_LogisticsEExpressAdd, service
 * settings in KS2_LogisticsServiceSetting and product codes in KS2_LogisticsProductCode. Each
 * method builds T-SQL in a StringBuilder, binds values as parameters through the Enterprise
 * Library Database object and runs the command; most methods also log the command text through
 * Log.Instance before rethrowing on failure. The write methods first copy caller DataTables into
 * server temp tables with DatabaseService.DataTableToSqlTmpTable on an open connection, then run
 * set-based statements joined against those temp tables on that same connection. SelectByID
 * returns a DataSet whose table names are the ones Save looks up, so the two are meant to be used
 * as a read-edit-write pair.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Torvoza.Common.Dal;

namespace Torvoza.Kingshop.NewDal
{
    /// <summary>
    /// Holds no fields; every method gets its own Database from DatabaseService.NewDatabase, so no
    /// state is shared between calls on one instance.
    /// </summary>
    public class KS2_Logistics
    {
        /// <summary>
        /// Runs up to three SELECTs in one batch for a single logistics ID: the header row, its
        /// platform mapping rows, and, when the database has KS2_LogisticsEExpressAdd, one row per
        /// e-bill type. The result tables are then renamed so Save can find them by name.
        /// </summary>
        public DataSet SelectByID(string logisticsID)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                queryCmd.Length = 0;

                // The two LEFT JOINs on [Right] turn the creating and last-modifying user numbers
                // into names; because they are LEFT JOINs, the logistics row is still returned
                // when a user number has no match, with a null name.
                queryCmd.AppendLine("SELECT A.*,op.UserName AS OperatorName, mp.UserName AS Modi_OperatorName");
                // ProductCodeID joins owner and code with a slash: owner 'X' and code 'P1' give
                // 'X/P1'; an empty or null owner gives just 'P1'; a null code with no owner gives
                // an empty string rather than null.
                queryCmd.AppendLine("       , CASE WHEN ISNULL(A.ProductCodeBelongLogisticsID, '') <> '' THEN A.ProductCodeBelongLogisticsID + '/' ELSE '' END + ISNULL(A.ProductCode, '') AS ProductCodeID, PC.Description AS ProductDescription ");
                queryCmd.AppendLine(" FROM KS2_Logistics A");
                queryCmd.AppendLine("     LEFT JOIN [Right] op ON op.UserNo=a.Operator");
                queryCmd.AppendLine("     LEFT JOIN [Right] mp ON mp.UserNo=a.Modi_Operator");
                // The description lookup matches the product code under
                // ProductCodeBelongLogisticsID when that is set; otherwise it uses the code set
                // 'SF' when LogisticsName contains a particular substring, and '' for any other
                // name.
                queryCmd.AppendLine("     LEFT JOIN KS2_LogisticsProductCode PC ON PC.ProductCode = A.ProductCode AND PC.LogisticsID = CASE WHEN ISNULL(A.ProductCodeBelongLogisticsID,'') <> '' THEN A.ProductCodeBelongLogisticsID ELSE CASE WHEN A.LogisticsName LIKE '%顺丰%' THEN 'SF' ELSE '' END END");
                queryCmd.AppendLine(" WHERE A.LogisticsID = @LogisticsID");
                // A second SELECT in the same batch becomes the second table of the DataSet,
                // ordered by [System].
                queryCmd.AppendLine("SELECT A.*");
                queryCmd.AppendLine(" FROM KS2_LogisticsAdd A");
                queryCmd.AppendLine(" WHERE A.LogisticsID = @LogisticsID");
                queryCmd.AppendLine("ORDER BY A.[System]");
                // The third SELECT is added only when the table exists, so the batch never names a
                // missing table; this is why the code below checks Tables.Count before touching a
                // third table.
                if (Tool.ExistsTable("KS2_LogisticsEExpressAdd"))
                {
                    // The e-bill type list is the left side, so every type appears even when this
                    // logistics ID has no saved setting; such rows carry null CpCode, ExpressType,
                    // TemplateType and UseLocalDeliveryAddress, while LogisticsID is always filled
                    // from the parameter.
                    queryCmd.AppendLine("SELECT A.[ID],@LogisticsID LogisticsID,B.CpCode,B.ExpressType,B.TemplateType, b.UseLocalDeliveryAddress");
                    queryCmd.AppendLine(" FROM KS2_ExpressEBillType A");
                    queryCmd.AppendLine(" LEFT JOIN  KS2_LogisticsEExpressAdd B ON A.[ID]=B.EExpressType AND B.LogisticsID = @LogisticsID");
                    queryCmd.AppendLine(" WHERE 1=1");
                    // isnull turns a null ID into 0, so types with a null or zero ID are left out.
                    queryCmd.AppendLine(" AND isnull(A.[ID],0)<>0");
                }


                using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                {
                    // The one parameter serves every statement of the batch; AnsiString binds it
                    // as a non-Unicode string.
                    database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);

                    DataSet ds = DatabaseService.ExecuteDataSetWithKey(dbCommand);
                    // Clearing ReadOnly lets callers write to the derived ProductCodeID column of
                    // the returned table.
                    ds.Tables[0].Columns["ProductCodeID"].ReadOnly = false;
                    // These names must stay in step with the ds.Tables lookups in Save.
                    ds.Tables[0].TableName = "KS2_Logistics";
                    ds.Tables[1].TableName = "KS2_LogisticsAdd";
                    // The third table is present only when the KS2_LogisticsEExpressAdd query
                    // above was added to the batch.
                    if (ds.Tables.Count > 2)
                    {
                        ds.Tables[2].TableName = "KS2_LogisticsEExpressAdd";
                    }
                    return ds;
                }
            }
            catch (Exception ex)
            {
                // The logged text is the full SQL batch, which helps match an error to the
                // statement that raised it; the exception is then rethrown to the caller.
                Log.Instance.SaveLog("KS2_Logistics(SelectByID)", ex, queryCmd.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the header row for one logistics ID; the statement names only KS2_Logistics, and
        /// an unknown ID deletes zero rows without error.
        /// </summary>
        public void DeleteByID(string logisticsID, string userNo)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                queryCmd.Length = 0;

                queryCmd.AppendLine("DELETE FROM KS2_Logistics");
                queryCmd.AppendLine(" WHERE LogisticsID = @LogisticsID");

                using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                {
                    database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);

                    // Runs through the Database object's own connection handling with no explicit
                    // transaction.
                    database.ExecuteNonQuery(dbCommand);
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(SelectByID)", ex, queryCmd.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Writes a whole logistics record in one transaction: the header (UPDATE when isModify,
        /// INSERT otherwise), then the e-bill settings after a template check when that table is
        /// present, then the platform mappings. ds must hold tables named KS2_Logistics and
        /// KS2_LogisticsAdd; logisticsID is the key that is written.
        /// </summary>
        public void Save(DataSet ds, Boolean isModify, string logisticsID, string userNo)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder commandText = new StringBuilder();
            DbConnection db = null;
            DbTransaction dbTransaction = null;
            try
            {
                // This one open connection is used for the temp tables and every later command;
                // the temp tables are reached only through it.
                db = database.CreateConnection();
                db.Open();

                DataTable dtKS2_Logistics = ds.Tables["KS2_Logistics"];
                DataTable dtKS2_LogisticsAdd = ds.Tables["KS2_LogisticsAdd"];

                // The temp tables are loaded before BeginTransaction, so loading them is not part
                // of the transaction; their names are spliced into the SQL inside brackets.
                string tmpKS2_Logistics = DatabaseService.DataTableToSqlTmpTable(database, db, dtKS2_Logistics);
                string tmpKS2_LogisticsAdd = DatabaseService.DataTableToSqlTmpTable(database, db, dtKS2_LogisticsAdd);

                // The e-bill part runs only when the caller sent that table and the database has
                // it; otherwise stored e-bill rows are left as they are.
                Boolean needKS2_LogisticsEExpressAdd = ds.Tables.Contains("KS2_LogisticsEExpressAdd") && (Tool.ExistsTable("KS2_LogisticsEExpressAdd"));
                string tmpKS2_LogisticsEExpressAdd = "";
                if (needKS2_LogisticsEExpressAdd)
                {
                    tmpKS2_LogisticsEExpressAdd = DatabaseService.DataTableToSqlTmpTable(database, db, ds.Tables["KS2_LogisticsEExpressAdd"]);
                }

                // Each command below is given both this connection and this transaction, so the
                // header, e-bill and mapping writes commit or roll back together.
                dbTransaction = db.BeginTransaction();

                if (isModify)
                {
                    commandText.Length = 0;

                    // The join on LogisticsID together with the WHERE on @LogisticsID means only
                    // the row for the passed ID changes, and only when the temp table has a row
                    // with that same ID; the LogisticsID assignment therefore writes back the
                    // value it already holds.
                    commandText.AppendLine("UPDATE KS2_Logistics SET LogisticsID   = B.LogisticsID");
                    commandText.AppendLine("                      , LogisticsName = B.LogisticsName");
                    commandText.AppendLine("                      , Contact       = B.Contact");
                    commandText.AppendLine("                      , Phone         = B.Phone");
                    commandText.AppendLine("                      , Fax           = B.Fax");
                    commandText.AppendLine("                      , WebSite       = B.WebSite");
                    commandText.AppendLine("                      , Materials     = B.Materials");
                    commandText.AppendLine("                      , Printer       = B.Printer");
                    commandText.AppendLine("                      , CpCode        = B.CpCode");
                    commandText.AppendLine("                      , ExpressType   = B.ExpressType");
                    commandText.AppendLine("                      , JDCpCode      = B.JDCpCode");
                    commandText.AppendLine("                      , JDExpressType = B.JDExpressType");
                    commandText.AppendLine("                      , JDSFType      = B.JDSFType");
                    commandText.AppendLine("                      , [System]      = B.[System]");
                    commandText.AppendLine("                      , [ShutOut]      = B.[ShutOut]");
                    // The modifier comes from @UserNo and the time from the server clock; Operator
                    // and InPut_Date are not in the SET list, so the creator fields are kept on
                    // update.
                    commandText.Append("        , [Modi_Operator]      = @UserNo");
                    commandText.AppendLine("                      , [ProductCode]      = B.[ProductCode]");
                    commandText.AppendLine("                      , [ProductCodeBelongLogisticsID]      = B.[ProductCodeBelongLogisticsID]");
                    commandText.AppendLine("             , [Modi_OperatorTime]      = GETDATE()");
                    commandText.AppendLine(" FROM KS2_Logistics A INNER JOIN [" + tmpKS2_Logistics + "] B ON A.LogisticsID = B.LogisticsID");
                    commandText.AppendLine(" WHERE A.LogisticsID = @LogisticsID");
                }
                else
                {
                    commandText.Length = 0;

                    // Every column comes from the temp table except the key, which is always
                    // @LogisticsID, so each temp row is inserted under that ID; creator and
                    // modifier are both userNo, and both timestamps are the server's GETDATE().
                    commandText.AppendLine("INSERT INTO KS2_Logistics (LogisticsID, LogisticsName, Contact, Phone, Fax, WebSite, Materials, Printer, CpCode, ExpressType");
                    commandText.AppendLine("                         , JDCpCode, JDExpressType, JDSFType, [System], [ShutOut],Operator,InPut_Date,Modi_Operator,Modi_OperatorTime,ProductCode,ProductCodeBelongLogisticsID)");
                    commandText.AppendLine("SELECT @LogisticsID, LogisticsName, Contact, Phone, Fax, WebSite, Materials, Printer, CpCode, ExpressType");
                    commandText.Append("                         , JDCpCode, JDExpressType, JDSFType, [System], [ShutOut],@UserNo,GETDATE(),@UserNo,GETDATE(), ProductCode,ProductCodeBelongLogisticsID");
                    commandText.AppendLine(" FROM [" + tmpKS2_Logistics + "]");
                }

                using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                {
                    dbCommand.Connection = db;
                    dbCommand.Transaction = dbTransaction;
                    database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);
                    // A null userNo is sent as an empty string.
                    database.AddInParameter(dbCommand, "UserNo", DbType.AnsiString, userNo ?? "");
                    dbCommand.ExecuteNonQuery();
                }

                //电子面单信息
                if (needKS2_LogisticsEExpressAdd)
                {
                    // Checks the e-bill rows before they are written: a row fails when its
                    // TemplateType is non-zero, its ID is not 2, and KS2_ExpressEBillTemplate has
                    // no entry for the same CpCode, type ID and TemplateType.
                    commandText.Clear();
                    // The message is built from CpCode, the type name from KS2_ExpressEBillType
                    // and the template name from KS2_BaseData; each part goes through ISNULL so
                    // that one null part does not turn the whole string into null.
                    commandText.AppendLine("SELECT '暂不支持电子面单编号为'+ISNULL(A.CpCode,' ')+'的['+ISNULL(C.EExpressType,'')+'] 打印 ['+ISNULL(B.[Name],'')+']'");
                    commandText.AppendLine(" FROM [" + tmpKS2_LogisticsEExpressAdd + "] A");
                    commandText.AppendLine("  LEFT JOIN KS2_ExpressEBillType C ON A.[ID]=C.[ID]");
                    commandText.AppendLine(" LEFT JOIN KS2_BaseData B ON B.ModuleName='KS_TemplateType' AND ISNULL(A.TemplateType,0)=ISNULL(B.Code,'0')");
                    commandText.AppendLine(" WHERE 1=1 AND A.[ID]<>2");
                    commandText.AppendLine("  AND NOT EXISTS(SELECT 1 FROM KS2_ExpressEBillTemplate CA WHERE A.CpCode=CA.CpCode AND ISNULL(A.[ID],0)=ISNULL(CA.EExpressType,0) AND ISNULL(CA.TemplateType,0)=ISNULL(A.TemplateType,0))");
                    // Rows with a null or zero TemplateType have no template to check and pass.
                    commandText.AppendLine("  AND ISNULL(A.TemplateType,0)<>0");



                    using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                    {
                        dbCommand.Connection = db;
                        dbCommand.Transaction = dbTransaction;
                        // ExecuteScalar reads the first column of the first row, so only one
                        // failing row's message is raised even when several rows fail.
                        string errMsg = ConvertService.ConvertToString(dbCommand.ExecuteScalar());
                        if (!string.IsNullOrWhiteSpace(errMsg))
                        {
                            // Throwing here goes to the catch block, which rolls back the header
                            // write already made in this transaction.
                            throw new Exception(errMsg);
                        }
                    }


                    commandText.Clear();
                    // Delete then insert replaces all of this ID's e-bill rows with one row per
                    // temp row, including types the user left blank; a null TemplateType or
                    // UseLocalDeliveryAddress is stored as 0. Since SelectByID returns one row for
                    // each type, a read-then-save round trip writes one row for each type.
                    commandText.AppendLine("DELETE A FROM KS2_LogisticsEExpressAdd A WHERE A.LogisticsID=@LogisticsID");
                    commandText.AppendLine("INSERT KS2_LogisticsEExpressAdd([LogisticsID], [EExpressType], [CpCode], [ExpressType],[TemplateType], UseLocalDeliveryAddress)");
                    commandText.AppendLine("SELECT @LogisticsID, A.[ID], A.[CpCode], A.[ExpressType],ISNULL([TemplateType],0),ISNULL(UseLocalDeliveryAddress,0)");
                    commandText.AppendLine("FROM [" + tmpKS2_LogisticsEExpressAdd + "] A");
                    commandText.AppendLine(" WHERE 1=1");


                    using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                    {
                        // This command is built fresh, so it needs its own LogisticsID parameter.
                        database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);
                        dbCommand.Connection = db;
                        dbCommand.Transaction = dbTransaction;
                        dbCommand.ExecuteNonQuery();
                    }
                }

                commandText.Length = 0;

                // The same delete-then-insert pattern for platform mappings; an empty
                // KS2_LogisticsAdd table leaves the ID with no mappings.
                commandText.AppendLine("DELETE KS2_LogisticsAdd");
                commandText.AppendLine(" WHERE LogisticsID = @LogisticsID");

                commandText.AppendLine("INSERT INTO KS2_LogisticsAdd (LogisticsID, PlatformID, PlatformCode, [System])");
                commandText.AppendLine(" SELECT @LogisticsID, PlatformID, PlatformCode, [System]");
                commandText.AppendLine(" FROM [" + tmpKS2_LogisticsAdd + "]");

                using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                {
                    dbCommand.Connection = db;
                    dbCommand.Transaction = dbTransaction;


                    database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);

                    dbCommand.ExecuteNonQuery();
                }

                // Reached only after all parts have run without error.
                dbTransaction.Commit();
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(Save)", ex, commandText.ToString());

                // The null check covers failures while the temp tables are built, before any
                // transaction exists, when there is nothing to roll back.
                if (dbTransaction != null) dbTransaction.Rollback();

                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is always closed.
                if (db != null) db.Close();
            }
        }

        /// <summary>
        /// FindHelper turns dsFindCondition into extra WHERE text and a parameter list; each
        /// AddCondition call pairs a condition name with a column of alias A and the DbType used
        /// for its value.
        /// </summary>
        public DataSet Find(DataSet dsFindCondition)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();
            try
            {
                FindHelper helper = new FindHelper(dsFindCondition);
                helper.AddCondition("LogisticsID", "A.LogisticsID", DbType.AnsiString);
                helper.AddCondition("LogisticsName", "A.LogisticsName", DbType.AnsiString);
                helper.AddCondition("Contact", "A.Contact", DbType.AnsiString);
                helper.AddCondition("Phone", "A.Phone", DbType.AnsiString);
                helper.AddCondition("Fax", "A.Fax", DbType.AnsiString);
                helper.AddCondition("WebSite", "A.WebSite", DbType.AnsiString);
                helper.AddCondition("Materials", "A.Materials", DbType.AnsiString);
                helper.AddCondition("Printer", "A.Printer", DbType.AnsiString);
                using (DbConnection dbConnection = database.CreateConnection())
                {
                    dbConnection.Open();

                    queryCmd.Length = 0;
                    queryCmd.AppendLine("SELECT A.*");
                    queryCmd.AppendLine(" FROM KS2_Logistics A");
                    // The always-true clause lets the helper's text be appended directly; when the
                    // helper adds no condition, every logistics row is returned.
                    queryCmd.AppendLine(" WHERE 1 = 1" + helper.GetConditionSQL());
                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        dbCommand.Connection = dbConnection;

                        //判断是否要进行参数化
                        foreach (FindParameter fp in helper.Parameters)
                        {
                            database.AddInParameter(dbCommand, fp.Name, fp.DbType, fp.Value);
                        }

                        // Returns only KS2_Logistics columns, without the operator names or
                        // ProductCodeID that SelectByID adds.
                        DataSet ds = database.ExecuteDataSet(dbCommand);
                        ds.Tables[0].TableName = "KS2_Logistics";

                        return ds;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(Find)", ex, queryCmd.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// 获取快递方式
        /// </summary>
        public DataSet GetExpressType()
        {
            // Returns every row of KS2_ExpressType with no filter, and the result table keeps its
            // default name.
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                using (DbConnection dbConnection = database.CreateConnection())
                {

                    queryCmd.Length = 0;

                    queryCmd.AppendLine("SELECT * FROM KS2_ExpressType ");

                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        DataSet ds = DatabaseService.ExecuteDataSetWithKey(dbCommand);
                        return ds;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_ExpressEBill(GetExpressType)", ex, queryCmd.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// 根据EOrderID获取物流单号
        /// </summary>
        public string GetExpressNoByEOrderID(string EOrderID)
        {
            // Reads ExpressNo for one EOrderID; when there is no row or the column is NULL, it
            // returns an empty string; when several rows match, ExecuteScalar takes the value from
            // the first row.
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                using (DbConnection dbConnection = database.CreateConnection())
                {

                    queryCmd.Length = 0;

                    queryCmd.AppendLine("SELECT ExpressNo FROM KS2_RetailOrder WHERE EOrderID=@EOrderID ");

                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        database.AddInParameter(dbCommand, "EOrderID", DbType.AnsiString, EOrderID);
                        object obj = database.ExecuteScalar(dbCommand);
                        if (obj == null || obj == DBNull.Value) return "";
                        return obj.ToString();
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_ExpressEBill(GetExpressType)", ex, queryCmd.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// 根据平台获取物流
        /// </summary>
        public DataSet SelectLogisticsAddByPlatformID(int PlatformID)
        {
            // Returns mapping rows for one platform; the EXISTS drops rows whose logistics header
            // is gone, such as the rows left behind when DeleteByID removes only the header.
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();


            try
            {
                using (DbConnection dbConnection = database.CreateConnection())
                {
                    dbConnection.Open();

                    queryCmd.Length = 0;
                    queryCmd.AppendLine("SELECT A.*");
                    queryCmd.AppendLine(" FROM KS2_LogisticsAdd A");
                    queryCmd.AppendLine(" WHERE PlatformID=@PlatformID");
                    queryCmd.AppendLine(" AND EXISTS(SELECT 1 FROM KS2_Logistics WHERE LogisticsID=A.LogisticsID)");


                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        dbCommand.Connection = dbConnection;

                        // The int is bound as Int16, so PlatformID has to fit in the range -32768
                        // to 32767.
                        database.AddInParameter(dbCommand, "PlatformID", DbType.Int16, PlatformID);
                        DataSet ds = database.ExecuteDataSet(dbCommand);
                        ds.Tables[0].TableName = "KS2_LogisticsAdd";

                        return ds;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(SelectLogisticsAddByPlatformID)", ex, queryCmd.ToString());
                throw ex;
            }
        }
        
        /// <summary>
        /// 获取电子面单默认KS2_LogisticsEExpressAdd_Default的CPCode
        /// </summary>
        public ResultDataTable GetEExpressDefaultCpCode(string logisticsID, int EExpressTypeID, string userNo)
        {
            // Both filters are optional: a blank logisticsID skips the ID filter and an
            // EExpressTypeID of 0 or less skips the type filter, so ("", 0) returns every default
            // row and ("X", 3) returns only X's rows of type 3.
            ResultDataTable result = new ResultDataTable();
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();

            try
            {
                using (DbConnection dbConnection = database.CreateConnection())
                {
                    dbConnection.Open();

                    queryCmd.Length = 0;
                    queryCmd.AppendLine("SELECT A.*,B.LogisticsName");
                    // Reads from the _Default tables, not from the live KS2_Logistics and
                    // KS2_LogisticsEExpressAdd tables.
                    queryCmd.AppendLine(" FROM KS2_LogisticsEExpressAdd_Default A");
                    queryCmd.AppendLine(" LEFT JOIN  KS2_Logistics_Default B ON A.LogisticsID=B.LogisticsID");
                    queryCmd.AppendLine(" WHERE 1=1");
                    if (!string.IsNullOrWhiteSpace(logisticsID))
                    {
                        queryCmd.AppendLine(" AND A.LogisticsID=@LogisticsID");
                    }
                    if (EExpressTypeID > 0)
                    {
                        queryCmd.AppendLine(" AND A.EExpressType=@EExpressType");
                    }

                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        dbCommand.Connection = dbConnection;
                        // Both parameters are always bound, even when the filter that uses them
                        // was not added to the SQL text.
                        database.AddInParameter(dbCommand, "LogisticsID", DbType.AnsiString, logisticsID);
                        database.AddInParameter(dbCommand, "EExpressType", DbType.Int16, EExpressTypeID);
                        DataSet ds = database.ExecuteDataSet(dbCommand);
                        ds.Tables[0].TableName = "KS2_LogisticsEExpressAdd_Default";

                        // Copy gives the result its own table with the same structure and data,
                        // separate from the DataSet it came from.
                        result.Result = ds.Tables[0].Copy();

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(GetEExpressDefaultCpCode)", ex, queryCmd.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns one row per CpCode, Service_code and Attribute_code; when several stored rows
        /// share those three, MIN keeps the smallest Attribute_value.
        /// </summary>
        public DataTable FindKS2_LogisticsServiceSettingByCpCode(string CpCode)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder queryCmd = new StringBuilder();


            try
            {
                using (DbConnection dbConnection = database.CreateConnection())
                {
                    dbConnection.Open();

                    queryCmd.Length = 0;
                    queryCmd.AppendLine("SELECT CpCode,Service_code,Attribute_code,MIN(Attribute_value) AS Attribute_value");
                    queryCmd.AppendLine(" FROM KS2_LogisticsServiceSetting ");
                    queryCmd.AppendLine(" WHERE CpCode=@CpCode");
                    queryCmd.AppendLine(" GROUP BY CpCode,Service_code,Attribute_code");

                    using (DbCommand dbCommand = database.GetSqlStringCommand(queryCmd.ToString()))
                    {
                        dbCommand.Connection = dbConnection;
                        database.AddInParameter(dbCommand, "CpCode", DbType.AnsiString, CpCode);
                        return database.ExecuteDataSet(dbCommand).Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.SaveLog("KS2_Logistics(FindKS2_LogisticsServiceSettingByCpCode)", ex, queryCmd.ToString());
                throw ex;
            }

        }

        /// <summary>
        /// Fills in the caller's rows and returns them without writing to any permanent table: dt
        /// is copied to a temp table, each row whose service_code matches a setting of CpCode gets
        /// that setting's value and name, and rows with no match keep their own values.
        /// </summary>
        public DataTable UpdateLogisticsServiceAttributeValue(DataTable dt, string CpCode)
        {
            Database database = DatabaseService.NewDatabase();
            StringBuilder commandText = new StringBuilder();
            DbConnection db = null;
            try
            {
                using (db = database.CreateConnection())
                {
                    db.Open();
                    string tmp = DatabaseService.DataTableToSqlTmpTable(database, db, dt);

                    commandText.Length = 0;
                    commandText.AppendLine("UPDATE A SET A.service_value= B.Attribute_value,A.Attribute_name=B.Attribute_name");
                    commandText.AppendLine(" FROM [" + tmp + "] A INNER JOIN KS2_LogisticsServiceSetting B ON A.service_code = B.Service_Code AND B.CpCode=@CpCode");
                    // The same batch then reads back the whole temp table, and that becomes the
                    // returned DataTable.
                    commandText.AppendLine("SELECT * FROM [" + tmp + "]");

                    using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                    {
                        dbCommand.Connection = db;
                        database.AddInParameter(dbCommand, "CpCode", DbType.AnsiString, CpCode);
                        return database.ExecuteDataSet(dbCommand).Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For every CpCode in ds.Tables[0], deletes all of its stored settings and inserts the
        /// table's rows, in one transaction; CpCodes that are not in the table are left unchanged.
        /// On success it returns a new Result; failures reach the caller as exceptions.
        /// </summary>
        public Result SaveKS2_LogisticsServiceSetting(DataSet ds, string userNo)
        {
            Result result = new Result();
            Database database = DatabaseService.NewDatabase();
            StringBuilder commandText = new StringBuilder();
            DbConnection db = null;
            DbTransaction dbTransaction = null;
            try
            {
                using (db = database.CreateConnection())
                {
                    db.Open();

                    // The temp table is loaded before the transaction starts, on the same
                    // connection that the transaction uses.
                    string tmp= DatabaseService.DataTableToSqlTmpTable(database, db, ds.Tables[0]);

                    dbTransaction = db.BeginTransaction();

                    commandText.Length = 0;
                    commandText.AppendLine("DELETE KS2_LogisticsServiceSetting");
                    // The delete is keyed on CpCode alone: input rows for 'A' and 'B' remove every
                    // stored row of 'A' and 'B', including attributes the input no longer lists.
                    commandText.AppendLine(" WHERE EXISTS(SELECT 1 FROM [" + tmp+ "] A WHERE A.CpCode=KS2_LogisticsServiceSetting.CpCode)");

                    commandText.AppendLine("INSERT INTO KS2_LogisticsServiceSetting (CpCode, Service_code, Attribute_code, Attribute_value,Attribute_name)");
                    commandText.AppendLine(" SELECT CpCode,Service_code, Attribute_code,Attribute_value,Attribute_name");
                    commandText.AppendLine(" FROM [" + tmp+ "]");

                    using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                    {
                        dbCommand.Connection = db;
                        dbCommand.Transaction = dbTransaction;
                        dbCommand.ExecuteNonQuery();
                    }

                    dbTransaction.Commit();
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 保存面单跳转商品编号设置
        /// </summary>
        public void SaveLogisticsProductSetting(DataSet dsData)
        {
            // Updates only ShutOut on KS2_LogisticsProductCode rows that match an input row on
            // both LogisticsID and ProductCode; input rows with no match change nothing, and no
            // rows are inserted.
            Result result = new Result();
            Database database = DatabaseService.NewDatabase();
            StringBuilder commandText = new StringBuilder();
            DbConnection db = null;
            try
            {
                using (db = database.CreateConnection())
                {
                    db.Open();

                    string tmp = DatabaseService.DataTableToSqlTmpTable(database, db, dsData.Tables[0]);

                    commandText.Length = 0;
                    commandText.AppendLine(" UPDATE A SET A.ShutOut = B.ShutOut");
                    commandText.AppendLine(" FROM KS2_LogisticsProductCode A ");
                    commandText.AppendLine(" INNER JOIN [" + tmp + "] B ON A.LogisticsID = B.LogisticsID AND A.ProductCode = B.ProductCode ");

                    // A single UPDATE, run without an explicit transaction.
                    using (DbCommand dbCommand = database.GetSqlStringCommand(commandText.ToString()))
                    {
                        dbCommand.Connection = db;
                      
                        dbCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
