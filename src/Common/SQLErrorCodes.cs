namespace SelsaRo.AIF.MOM.Common.Error
{
	/// <summary>
	/// SQL Server的错误号
	/// </summary>
	public class SQLErrorCodes
	{
		public const int FOREIGN_KEY = 547;
		public const int UNIQUE = 2627;
	}
}
