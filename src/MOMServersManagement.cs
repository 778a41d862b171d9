/*
 * Provides web methods that add, change, list and delete rows in two tables: MOMSrvReg, and
 * MOMClusterSrvReg, whose rows point at a MOMSrvReg row through MOMEntityID. Each method checks
 * the flag set by the constructor and validates its arguments. It then builds a SQL string,
 * passing text values through EscapeSql, and runs it via DbUtility on a new SqlConnection that the
 * finally block closes if it is still open. Failures are not thrown to the caller. They are
 * recorded with SetError under the session ID and method name, written to the debug log, and
 * signalled by a false, -1 or null return. The three explicit interface members forward GetError,
 * Login and Logout to the base class.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using SelsaRo.AIF.MOM.Common.WSBase;
using SelsaRo.AIF.MOM.Common.Log;
using SelsaRo.AIF.MOM.Common.DB;
using SelsaRo.AIF.MOM.Common.XmlUtility;
using SelsaRo.AIF.MOM.Common.Error;

namespace SelsaRo.AIF.MOM.MOMServersManagement
{
	/// <summary>
	/// Web service class: every public [WebMethod] here shares the same init check, connection
	/// handling and error-reporting pattern, so a new method should follow it.
	/// </summary>
	public class MOMServersManagement : WebServiceBase, IMOMServersManagement
	{
		/// <summary>
		/// Holds the result of base.Init. Each web method returns its failure value at once when
		/// this is false, without calling SetError, so GetError has nothing to report for that
		/// case.
		/// </summary>
		private bool __bInit = false;
		/// <summary>
		/// These five static strings are passed unchanged to base.Init in the constructor and are
		/// read nowhere else in this class.
		/// </summary>
		private static string __sLogKey = "LOG";
		private static string __sDbConKey = "DBCON";
		private static string __sCfgPath = "\\DALVOLIX\\MOMServersManagement\\MOMServersManagement.xml";
		private static string __sAppID = "MOMServersManagement";
		private static string __sDbID = "MOMMGR";		
		public MOMServersManagement():base()
		{			
			// __sDbConStr and __log, which every method uses, are inherited members rather than
			// fields declared here.
			__bInit = base.Init("SelsaRo.AIF.MOM.MOMServersManagement.MOMServersManagement",__sCfgPath,__sAppID,__sDbID,__sLogKey,__sDbConKey);
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Brien
		/// becomes O''Brien. Null stays null, and C# concatenation turns null into nothing, so a
		/// null argument ends up as the literal '' rather than SQL NULL.
		/// </summary>
		private static string EscapeSql(string sValue)
		{
			return sValue == null ? null : sValue.Replace("'", "''");
		}

		#region seddion定义
		#region delete 函数
		/// <summary>
		/// 删除ＭＯＭ实体相关的信息
		/// </summary>
		[WebMethod]
		public bool DeleteMOMSrv(int iMOMEntityID, string sSessionID)
		{
			if (!__bInit)
			{
				return false;
			}			
			// Zero is rejected along with negative IDs, and this happens before any connection is
			// made.
			if (iMOMEntityID<=0)
			{
				base.SetError(sSessionID,"DeleteMOMSrv","iMOMEntityID不能为负值");
				return false;
			}						
			// Created outside the try so the finally block can see it; DbUtility receives this
			// same connection.
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{
				string sSQL = "DELETE FROM MOMSrvReg WHERE ID=" + iMOMEntityID.ToString();
				DbUtility dbu = new DbUtility(cn,this.__log);
				
				// The return is treated as the affected-row count: 0 means no row had this ID,
				// which is reported as a missing record.
				int iRetvalue = dbu.ExecuteNonQueryAndCloseConnection(sSQL);
				if (iRetvalue<=0)
				{
					base.SetError(sSessionID,"DeleteMOMSrv","没有该记录");
					return false;
				}
				return true;
			}
			catch (System.Data.SqlClient.SqlException sex)
			{
				// A foreign-key error means MOMClusterSrvReg rows still reference this entity; the
				// message asks the caller to delete those cluster servers first.
				if (sex.Number == SQLErrorCodes.FOREIGN_KEY )
				{
					base.SetError(sSessionID,"DeleteMOMSrv","请先删除群集服务器");
				}
				else
				{
					base.SetError(sSessionID,"DeleteMOMSrv",sex.Message);
				}
				__log.WriteDebug(sex.StackTrace + sex.Message);

				return false;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"DeleteMOMSrv",ex.Message);
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return false;
			}
			finally
			{
				// Closes only if still open, covering exceptions raised before DbUtility could
				// close the connection.
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion
		#region modify函数
		/// <summary>
		/// 修改ＭＯＭ实体的相关的信息
		/// </summary>
		[WebMethod]
		public bool ModifyMOMSrv(int iMOMEntityID,string sMOMName,string sNewPubKey,string sExtendInfos,string sDes, string sSessionID)
		{
			if (!__bInit)
			{
				return false;
			}			
			if (iMOMEntityID<=0)
			{
				base.SetError(sSessionID,"ModifyMOMSrv","iMOMEntityID不能为负值");
				return false;
			}						
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{
				// Only non-blank arguments become SET items, so null or whitespace means keep the
				// stored value, and this method can't set a column to empty. Each later item adds
				// a leading comma only if the list already has content; e.g. only sNewPubKey="k"
				// and sDes="d" gives PubKey='k',Description='d'.
				string sModifyColunms = string.Empty;
				if (sMOMName != null && sMOMName.Trim() != string.Empty )
				{
					sModifyColunms = "MOMEntityName='" + EscapeSql(sMOMName) + "'";
				}
				if (sNewPubKey!= null && sNewPubKey.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "PubKey='" + EscapeSql(sNewPubKey) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",PubKey='" + EscapeSql(sNewPubKey) + "'";
					}					
				}
				if (sExtendInfos!= null && sExtendInfos.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "ExtendInfos='" + EscapeSql(sExtendInfos) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",ExtendInfos='" + EscapeSql(sExtendInfos) + "'";
					}					
				}
				if (sDes!= null && sDes.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "Description='" + EscapeSql(sDes) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",Description='" + EscapeSql(sDes) + "'";
					}					
				}
				// All four text arguments blank: no statement is sent and the call fails with an
				// error.
				if (sModifyColunms.Trim() == string.Empty )
				{
					base.SetError(sSessionID,"ModifyMOMSrv","没有要修改的字段");
					return false;
				}
				string sSQL = "UPDATE MOMSrvReg SET " + sModifyColunms + " WHERE ID="  + iMOMEntityID.ToString();
				DbUtility dbu = new DbUtility(cn,this.__log);
				
				int iRetvalue = dbu.ExecuteNonQueryAndCloseConnection(sSQL);
				// 0 rows updated means no MOMSrvReg row has this ID.
				if (iRetvalue<=0)
				{
					base.SetError(sSessionID,"ModifyMOMSrv","执行失败");
					return false;
				}
				return true;
			}
			catch (System.Data.SqlClient.SqlException sex)
			{
				// A unique-constraint error is reported as a duplicate entity name.
				if (sex.Number == SQLErrorCodes.UNIQUE)
				{
					base.SetError(sSessionID,"ModifyMOMSrv","不能输入重复的MOM实体名");
				}
				else
				{
					base.SetError(sSessionID,"ModifyMOMSrv",sex.Message);
				}
				__log.WriteDebug(sex.StackTrace + sex.Message);
				return false;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"ModifyMOMSrv",ex.Message);
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return false;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion 
		
		#region append函数
		/// <summary>
		/// 向数据库中添加MOM实体的相关信息
		/// </summary>		
		[WebMethod]
		public int AppendMOMSrv(string sMOMName, 
								string sPubKey, 
								string sExtendInfos, 
								string sDescription, 
								string sSessionID)
		{
			if (!__bInit)
			{
				return -1;
			}			
			// Only the name is required; the other values may be null or empty and are stored as
			// ''.
			if (sMOMName == null || sMOMName.Trim() == string.Empty)
			{
				base.SetError(sSessionID,"AppendMOMSrv","MOMName不能为空");								
				return -1;
			}
			SqlConnection cn = new SqlConnection(__sDbConStr);								
			try
			{
				// The INSERT and SELECT @@identity run as one batch, so a single round trip
				// returns the new row's ID.
				string sSQL = "INSERT INTO MOMSrvReg(MOMEntityName,PubKey,ExtendInfos,Description) VALUES('" + EscapeSql(sMOMName) + "','" + EscapeSql(sPubKey) + "','" +EscapeSql(sExtendInfos) + "','" + EscapeSql(sDescription) +"');SELECT @@identity";        				
				DbUtility dbu = new DbUtility(cn,this.__log);
				DataTable dt =dbu.GetDataAndCloseConnection(sSQL);
				if (dt.Rows.Count>0)
				{
					// The identity value is parsed from its string form, e.g. "17" becomes 17;
					// every failure path returns -1 instead.
					return int.Parse(dt.Rows[0][0].ToString());
				}
				return -1;
			}
			catch (System.Data.SqlClient.SqlException sex)
			{
				if (sex.Number == SQLErrorCodes.UNIQUE)
				{
					base.SetError(sSessionID,"AppendMOMSrv","不能输入重复的MOM实体名");										
				}
				else
				{
					base.SetError(sSessionID,"AppendMOMSrv",sex.Message);															
				}
				__log.WriteDebug(sex.StackTrace + sex.Message);
				return -1;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"AppendMOMSrv",ex.Message);									
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return -1;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion
		#region modify 函数
		/// <summary>
		/// 修改群集服务器的相关的信息
		/// </summary>
		[WebMethod]
		public bool ModifyClusteringSrv(int iServerID,string sServerName,string sNewAddress,bool bPrimarySrv,string sExtendInfos,string sDes, string sSessionID)
		{
			if (!__bInit)
			{
				return false;
			}			
			if (iServerID<=0)
			{
				base.SetError(sSessionID,"ModifyClusteringSrv","iServerID不能为负值");
				return false;
			}						
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{
				// Same SET-list building as ModifyMOMSrv, over ServerName, Address, ExtendInfos
				// and Description.
				string sModifyColunms = string.Empty;
				if (sServerName != null && sServerName.Trim() != string.Empty )
				{
					sModifyColunms = "ServerName='" + EscapeSql(sServerName) + "'";
				}
				if (sNewAddress!= null && sNewAddress.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "Address='" + EscapeSql(sNewAddress) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",Address='" + EscapeSql(sNewAddress) + "'";
					}					
				}
				if (sExtendInfos!= null && sExtendInfos.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "ExtendInfos='" + EscapeSql(sExtendInfos) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",ExtendInfos='" + EscapeSql(sExtendInfos) + "'";
					}					
				}
				if (sDes!= null && sDes.Trim() != string.Empty)
				{
					if (sModifyColunms.Trim() == string.Empty )
					{
						sModifyColunms = sModifyColunms + "Description='" + EscapeSql(sDes) + "'";
					}
					else
					{
						sModifyColunms = sModifyColunms + ",Description='" + EscapeSql(sDes) + "'";
					}					
				}
				// The bool is stored as 1 or 0.
				int iPrimaryServer =0;
				if (bPrimarySrv)
				{
					iPrimaryServer = 1;
				}
				// PrimaryServer is always written, so a caller who only wants to change other
				// fields must still pass the server's current primary flag or it is overwritten.
				if (sModifyColunms.Trim() == string.Empty )
				{
					sModifyColunms = sModifyColunms + "PrimaryServer=" + iPrimaryServer.ToString();
				}
				else
				{
					sModifyColunms = sModifyColunms + ",PrimaryServer=" + iPrimaryServer.ToString();
				}
				if (sModifyColunms.Trim() == string.Empty )
				{
					base.SetError(sSessionID,"ModifyClusteringSrv","没有要修改的字段");
					return false;
				}
				string sSQL = "UPDATE MOMClusterSrvReg SET " + sModifyColunms + " WHERE ID="  + iServerID.ToString();
				DbUtility dbu = new DbUtility(cn,this.__log);
				
				int iRetvalue = dbu.ExecuteNonQueryAndCloseConnection(sSQL);
				if (iRetvalue<=0)
				{
					base.SetError(sSessionID,"ModifyClusteringSrv","执行失败");
					return false;
				}
				return true;
			}
			catch (System.Data.SqlClient.SqlException sex)
			{
				// A unique-constraint error is reported as a duplicate cluster server name.
				if (sex.Number == SQLErrorCodes.UNIQUE)
				{
					base.SetError(sSessionID,"ModifyClusteringSrv","不能输入重复的群集服务器名");
				}
				else
				{
					base.SetError(sSessionID,"ModifyClusteringSrv",sex.Message);
				}
				__log.WriteDebug(sex.StackTrace + sex.Message);
				return false;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"ModifyClusteringSrv",ex.Message);
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return false;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion 
		#region Get函数
		/// <summary>
		/// 取得ＭＯＭ实体的相关的信息集合
		/// </summary>
		[WebMethod]
		public DataSet GetMOMSrvList(string sSessionID)
		{
			if (!__bInit)
			{
				return null;
			}						
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{
				
				// Reads every MOMSrvReg row with no filter.
				string sSQL = "SELECT * FROM MOMSrvReg";
				DbUtility dbu = new DbUtility(cn,this.__log);				
				DataTable res = dbu.GetDataAndCloseConnection(sSQL);
				// An empty result returns null without SetError, while an exception returns null
				// with SetError, so GetError is the only way to tell the two apart.
				if (res != null && res.Rows.Count>0)
				{
					// Wraps the table in a DataSet named after it, which is what the web method
					// returns.
					DataSet ds = new DataSet("MOMSrvReg");
					ds.Tables.Add(res);
					return ds;
				}
				return null;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"GetMOMSrvList",ex.Message);											
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return null;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion	
		#region append函数
		/// <summary>
		/// 向数据库中添加群集服务器的相关信息
		/// </summary>		
		[WebMethod]
		public int AppendClusteringSrv(string sServerName, 
			string sAddress, 
			bool bPrimarySrv, 
			string sExtendInfos, 
			string sDescription, 
			int iMOMEntityID, 
			string sSessionID)
		{
			if (!__bInit)
			{
				return -1;
			}			
			// Name and address are required. iMOMEntityID is not checked here and is written
			// straight into the statement.
			if (sServerName == null || sServerName.Trim() == string.Empty)
			{
				base.SetError(sSessionID,"AppendClusteringSrv","ServerName不能为空");						
				return -1;
			}
			if (sAddress == null || sAddress.Trim() == string.Empty)
			{
				base.SetError(sSessionID,"AppendClusteringSrv","服务器地址不能为空");						
				return -1;
			}
			SqlConnection cn = new SqlConnection(__sDbConStr);								
			try
			{
				int iPrimaryServer = 0;
				string sSQL = "";
				if (bPrimarySrv)
				{
					iPrimaryServer = 1;
				}				
				// Text values are escaped and quoted; the entity ID and the 0/1 flag go in as bare
				// numbers.
				sSQL = "INSERT INTO MOMClusterSrvReg(ServerName,Address,MOMEntityID,PrimaryServer,ExtendInfos,Description) VALUES('" + EscapeSql(sServerName) + "','" + EscapeSql(sAddress) + "'," + iMOMEntityID.ToString() + "," + iPrimaryServer.ToString() + ",'" +EscapeSql(sExtendInfos) + "','" + EscapeSql(sDescription) +"');SELECT @@identity";				
				DbUtility dbu = new DbUtility(cn,this.__log);
				DataTable dt =dbu.GetDataAndCloseConnection(sSQL);
				if (dt.Rows.Count>0)
				{
					// Returns the new cluster server ID, or -1 on any failure path.
					return int.Parse(dt.Rows[0][0].ToString());
				}
				return -1;
			}
			catch (System.Data.SqlClient.SqlException sex)
			{
				if (sex.Number == SQLErrorCodes.UNIQUE)
				{
					base.SetError(sSessionID,"AppendClusteringSrv","不能输入重复的群集服务器名");										
				}
				else
				{
					base.SetError(sSessionID,"AppendClusteringSrv",sex.Message);															
				}
				__log.WriteDebug(sex.StackTrace + sex.Message);
				return -1;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"AppendClusteringSrv",ex.Message);									
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return -1;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion
		#region UpdateChanges函数
		[WebMethod]
		public string UpdateChanges(string sXmlOperationData, string sSessionID)
		{
			return null;
		}
		#endregion
		#region GetClusteringSrvList函数
		/// <summary>
		/// 取得ＭＯＭ实体所有群集服务器的相关的信息集合
		/// </summary>
		[WebMethod]
		public DataSet GetClusteringSrvList(int iMOMEntityID,string sSessionID)
		{
			if (!__bInit)
			{
				return null;
			}			
			if (iMOMEntityID<=0)
			{
				base.SetError(sSessionID,"GetClusteringSrvList","iMOMEntityID不能为负值");						
				return null;
			}									
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{				
				// Returns only the cluster servers of one entity. As in GetMOMSrvList, no matching
				// rows yields null without an error.
				string sSQL = "SELECT * FROM MOMClusterSrvReg WHERE MOMEntityID=" + iMOMEntityID.ToString();
				DbUtility dbu = new DbUtility(cn,this.__log);				
				DataTable res = dbu.GetDataAndCloseConnection(sSQL);
				if (res != null && res.Rows.Count>0)
				{
					DataSet ds = new DataSet("MOMClusterSrvReg");
					ds.Tables.Add(res);
					return ds;
				}
				return null;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"GetClusteringSrvList",ex.Message);											
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return null;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}				
		}
		#endregion
		#region delete 函数
		/// <summary>
		/// 删除群集服务器相关的信息
		/// </summary>
		[WebMethod]
		public bool DeleteClusteringSrv(int iServerID, string sSessionID)
		{
			if (!__bInit)
			{
				return false;
			}			
			if (iServerID<=0)
			{
				base.SetError(sSessionID,"DeleteClusteringSrv","iServerID不能为负值");
				return false;
			}						
			SqlConnection cn = new SqlConnection(__sDbConStr);				
			try
			{
				string sSQL = "DELETE FROM MOMClusterSrvReg WHERE ID=" + iServerID.ToString();
				DbUtility dbu = new DbUtility(cn,this.__log);
				
				// 0 rows deleted means no cluster server has this ID.
				int iRetvalue = dbu.ExecuteNonQueryAndCloseConnection(sSQL);
				if (iRetvalue<=0)
				{
					base.SetError(sSessionID,"DeleteClusteringSrv","没有该记录");
					return false;
				}
				return true;
			}
			catch(Exception ex)
			{			
				base.SetError(sSessionID,"DeleteClusteringSrv",ex.Message);				
				__log.WriteDebug(ex.StackTrace + ex.Message);
				return false;
			}
			finally
			{
				if (cn.State == ConnectionState.Open)
				{
					cn.Close();
				}
			}		
		}
		#endregion
		#endregion

		/// <summary>
		/// Explicit interface implementations carry no [WebMethod] and are reachable only through
		/// an IMOMServersManagement reference; each just forwards to the base class.
		/// </summary>
		string IMOMServersManagement.GetError(string sSessionID, string sFunctionName)
		{
			return base.GetError(sSessionID, sFunctionName);
		}

		string IMOMServersManagement.Login()
		{
			return base.Login();
		}

		void IMOMServersManagement.Logout(string sSessionID)
		{
			base.Logout(sSessionID);
		}
	}
}
