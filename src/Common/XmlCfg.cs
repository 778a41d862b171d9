/*
 * Loads an XML settings file once, when constructed, and answers lookups by section, parent ID and
 * key name.
 */
using System.Xml;

namespace SelsaRo.AIF.MOM.Common.XmlUtility
{
	/// <summary>
	/// 读取XML配置文件: &lt;Config&gt;&lt;App ID=".."&gt;&lt;Key Name=".." Value=".."/&gt;&lt;/App&gt;&lt;Database ID=".."&gt;...&lt;/Database&gt;&lt;/Config&gt;
	/// </summary>
	public class XmlCfg
	{
		private XmlDocument __doc = new XmlDocument();
		public XmlCfg(string sCfgPath)
		{
			__doc.Load(sCfgPath);
		}

		/// <summary>
		/// 取得sSection(App或Database)中ID为sID的sKey的值, 没有时返回null
		/// </summary>
		public string GetValue(string sSection, string sID, string sKey)
		{
			foreach (XmlElement e in __doc.DocumentElement.SelectNodes(sSection + "/Key"))
			{
				// A Key matches on its parent's ID and its own Name. The first match that carries
				// a Value attribute wins; a matching Key without Value is skipped.
				if (((XmlElement)e.ParentNode).GetAttribute("ID") == sID && e.GetAttribute("Name") == sKey && e.HasAttribute("Value"))
				{
					return e.GetAttribute("Value");
				}
			}
			return null;
		}
	}
}
