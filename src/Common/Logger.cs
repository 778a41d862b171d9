/*
 * Appends one line per call to the path given to each instance, with the timestamp, class name and
 * message. The lock is static, so writes are serialised across all Logger instances.
 */
using System;
using System.IO;

namespace SelsaRo.AIF.MOM.Common.Log
{
	/// <summary>
	/// 把调试信息追加到LOG设置的日志文件
	/// </summary>
	public class Logger
	{
		private static object __lock = new object();
		private string __sClassName;
		private string __sLogPath;
		public Logger(string sClassName, string sLogPath)
		{
			__sClassName = sClassName;
			__sLogPath = sLogPath;
		}

		public void WriteDebug(string sMsg)
		{
			lock (__lock)
			{
				File.AppendAllText(__sLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + __sClassName + " " + sMsg + Environment.NewLine);
			}
		}
	}
}
