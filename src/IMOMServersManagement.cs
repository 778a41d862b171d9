/*
 * Declares the session calls a client uses: login, error lookup and logout.
 */
namespace SelsaRo.AIF.MOM.MOMServersManagement
{
	/// <summary>
	/// MOM服务器管理的会话接口
	/// </summary>
	public interface IMOMServersManagement
	{
		string GetError(string sSessionID, string sFunctionName);
		string Login();
		void Logout(string sSessionID);
	}
}
