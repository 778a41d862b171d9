/*
 * Runs one SQL string on a connection supplied by the caller. Each call opens the connection and
 * closes it in finally, so the connection is closed even when a SqlException reaches the caller.
 */
using System.Data;
using System.Data.SqlClient;
using SelsaRo.AIF.MOM.Common.Log;

namespace SelsaRo.AIF.MOM.Common.DB
{
	/// <summary>
	/// 执行SQL并关闭连接; SqlException交给调用者
	/// </summary>
	public class DbUtility
	{
		private SqlConnection __cn;
		public DbUtility(SqlConnection cn, Logger log)
		{
			__cn = cn;
		}

		public int ExecuteNonQueryAndCloseConnection(string sSQL)
		{
			try
			{
				__cn.Open();
				SqlCommand cmd = new SqlCommand(sSQL, __cn);
				// Returns the affected-row count that ExecuteNonQuery reports.
				return cmd.ExecuteNonQuery();
			}
			finally
			{
				__cn.Close();
			}
		}

		/// <summary>
		/// 返回第一个结果集
		/// </summary>
		public DataTable GetDataAndCloseConnection(string sSQL)
		{
			try
			{
				__cn.Open();
				DataTable dt = new DataTable();
				new SqlDataAdapter(sSQL, __cn).Fill(dt);
				return dt;
			}
			finally
			{
				__cn.Close();
			}
		}
	}
}
