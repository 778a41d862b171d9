/*
 * Gives derived web services their settings and a per-session store of error messages. Init reads
 * a log path and a connection string through XmlCfg and builds the Logger; the results stay in
 * protected fields. Login puts a new GUID key into the static table. SetError keeps the latest
 * message per function name under that key, GetError reads it back, and Logout drops the session
 * with all its messages.
 */
using System;
using System.Collections;
using System.Web.Services;
using SelsaRo.AIF.MOM.Common.Log;
using SelsaRo.AIF.MOM.Common.XmlUtility;

namespace SelsaRo.AIF.MOM.Common.WSBase
{
	/// <summary>
	/// Web服务基类: 读取配置, 会话和会话的错误信息
	/// </summary>
	public class WebServiceBase : WebService
	{
		// 会话ID -> (函数名 -> 错误信息); 每个请求都有新的服务对象, 所以是静态的
		private static Hashtable __htSessions = new Hashtable();
		protected string __sDbConStr;
		protected Logger __log;

		protected bool Init(string sClassName, string sCfgPath, string sAppID, string sDbID, string sLogKey, string sDbConKey)
		{
			try
			{
				XmlCfg cfg = new XmlCfg(sCfgPath);
				string sLogPath = cfg.GetValue("App", sAppID, sLogKey);
				__sDbConStr = cfg.GetValue("Database", sDbID, sDbConKey);
				// If either setting is missing, Init returns false, though __sDbConStr may already
				// hold a value.
				if (sLogPath == null || __sDbConStr == null)
				{
					return false;
				}
				__log = new Logger(sClassName, sLogPath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected void SetError(string sSessionID, string sFunctionName, string sError)
		{
			lock (__htSessions)
			{
				Hashtable htErrors = sSessionID == null ? null : (Hashtable)__htSessions[sSessionID];
				// An unknown or logged-out session records nothing and raises no error.
				if (htErrors != null)
				{
					htErrors[sFunctionName] = sError;
				}
			}
		}

		[WebMethod]
		public string GetError(string sSessionID, string sFunctionName)
		{
			lock (__htSessions)
			{
				Hashtable htErrors = sSessionID == null ? null : (Hashtable)__htSessions[sSessionID];
				if (htErrors == null || sFunctionName == null || htErrors[sFunctionName] == null)
				{
					return string.Empty;
				}
				return (string)htErrors[sFunctionName];
			}
		}

		[WebMethod]
		public string Login()
		{
			string sSessionID = Guid.NewGuid().ToString();
			lock (__htSessions)
			{
				__htSessions[sSessionID] = new Hashtable();
			}
			return sSessionID;
		}

		[WebMethod]
		public void Logout(string sSessionID)
		{
			lock (__htSessions)
			{
				if (sSessionID != null)
				{
					__htSessions.Remove(sSessionID);
				}
			}
		}
	}
}
