// 替身(stand-in): Enterprise Library Data 的 Database, 只有本项目调用的成员。
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        protected Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public virtual DbCommand GetSqlStringCommand(string query)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = query;
            return command;
        }

        public abstract DbDataAdapter GetDataAdapter();

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.DbType = dbType;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            return Execute(command, command.ExecuteNonQuery);
        }

        public object ExecuteScalar(DbCommand command)
        {
            return Execute(command, command.ExecuteScalar);
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            return Execute(command, () =>
            {
                DbDataAdapter adapter = GetDataAdapter();
                adapter.SelectCommand = command;
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            });
        }

        /// <summary>
        /// 命令已有连接时在该连接上执行(临时表只在其连接上), 否则打开一个新连接, 用后关闭
        /// </summary>
        private T Execute<T>(DbCommand command, Func<T> action)
        {
            // Unlike Enterprise Library, whose Execute methods give the command an open connection
            // of their own, this stub runs on a connection already set on the command and does not
            // open it.
            if (command.Connection != null)
            {
                return action();
            }
            using (DbConnection connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                return action();
            }
        }
    }
}
