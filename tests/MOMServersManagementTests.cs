/*
 * Runs the MOMServersManagement service against a database: sessions, then add, modify, list and
 * delete for MOM entities and their cluster servers, then the rules on names and references. Each
 * test logs in once in its constructor and builds names from a fresh GUID, so rows from other runs
 * or tests don't collide. A failing call is checked by its return value (-1, false or null) and by
 * the message that GetError gives for that session and function.
 */
using System;
using System.Data;
using SelsaRo.AIF.MOM.MOMServersManagement;
using Xunit;

// Each test makes the service as ASMX does, so Init reads the settings file and SQL goes to the database (run.sh test).
public class MOMServersManagementTests
{
	private MOMServersManagement svc = new MOMServersManagement();
	private string sSession;
	/// <summary>
	/// The "N" format gives 32 hex digits with no hyphens; the suffixes passed to AppendEntity keep
	/// names within one test distinct.
	/// </summary>
	private string sName = Guid.NewGuid().ToString("N");

	public MOMServersManagementTests()
	{
		sSession = svc.Login();
	}

	private int AppendEntity(string sSuffix)
	{
		return svc.AppendMOMSrv(sName + sSuffix, "key", "ext", "des", sSession);
	}

	private static DataRow Row(DataSet ds, int iID)
	{
		// Select uses a DataTable filter expression; indexing [0] throws if no row has that ID.
		return ds.Tables[0].Select("ID=" + iID)[0];
	}

	#region web methods
	[Fact]
	public void LoginGivesNewSessions()
	{
		Assert.NotEqual(sSession, svc.Login());
		// A GUID's default string form is 36 characters: 32 hex digits and four hyphens.
		Assert.Equal(36, sSession.Length);
	}

	[Fact]
	public void GetErrorReadsTheFunctionsLastMessage()
	{
		svc.AppendClusteringSrv("", "host", true, null, null, 1, sSession);
		// Both calls fail, the second for a blank address. GetError then shows only this second
		// message, since each failure overwrites the one stored for its function.
		svc.AppendClusteringSrv(sName, " ", true, null, null, 1, sSession);
		Assert.Equal("服务器地址不能为空", svc.GetError(sSession, "AppendClusteringSrv"));
		// A function not yet called in this session reports an empty string.
		Assert.Equal("", svc.GetError(sSession, "DeleteClusteringSrv"));
		// Messages belong to one session, so a fresh login sees none.
		Assert.Equal("", svc.GetError(svc.Login(), "AppendClusteringSrv"));
	}

	[Fact]
	public void LogoutDropsTheSessionsMessages()
	{
		// ID 0 is refused, so a message exists before logout.
		svc.DeleteMOMSrv(0, sSession);
		Assert.NotEqual("", svc.GetError(sSession, "DeleteMOMSrv"));
		((IMOMServersManagement)svc).Logout(sSession);
		// After Logout the session is gone, so GetError returns empty and later failures are not
		// stored under that key.
		Assert.Equal("", svc.GetError(sSession, "DeleteMOMSrv"));
		svc.DeleteMOMSrv(0, sSession);
		Assert.Equal("", svc.GetError(sSession, "DeleteMOMSrv"));
	}

	[Fact]
	public void AppendMOMSrvReturnsNewIDs()
	{
		int iFirst = AppendEntity("a");
		Assert.True(iFirst > 0);
		Assert.True(AppendEntity("b") > iFirst);
		// Append signals failure with -1; here the name is null.
		Assert.Equal(-1, svc.AppendMOMSrv(null, "key", null, null, sSession));
		Assert.Equal("MOMName不能为空", svc.GetError(sSession, "AppendMOMSrv"));
	}

	[Fact]
	public void ModifyMOMSrvChangesOnlyTheGivenFields()
	{
		int iID = AppendEntity("");
		// Empty, null or whitespace arguments leave their field unchanged, so only the key changes
		// here.
		Assert.True(svc.ModifyMOMSrv(iID, "", "newkey", null, " ", sSession));
		DataRow row = Row(svc.GetMOMSrvList(sSession), iID);
		// ItemArray follows the column order: ID, name, key, extend info, description.
		Assert.Equal(new object[] { iID, sName, "newkey", "ext", "des" }, row.ItemArray);
		Assert.True(svc.ModifyMOMSrv(iID, sName + "x", null, "ext2", "des2", sSession));
		row = Row(svc.GetMOMSrvList(sSession), iID);
		Assert.Equal(new object[] { iID, sName + "x", "newkey", "ext2", "des2" }, row.ItemArray);
	}

	[Fact]
	public void ModifyMOMSrvChecksItsInput()
	{
		Assert.False(svc.ModifyMOMSrv(-3, "a", null, null, null, sSession));
		Assert.Equal("iMOMEntityID不能为负值", svc.GetError(sSession, "ModifyMOMSrv"));
		// When every field is empty, null or blank, there is nothing to change and the call fails.
		Assert.False(svc.ModifyMOMSrv(AppendEntity(""), null, "", " ", null, sSession));
		Assert.Equal("没有要修改的字段", svc.GetError(sSession, "ModifyMOMSrv"));
		// An ID with no row makes the update fail with a general failure message, while delete
		// reports a missing record.
		Assert.False(svc.ModifyMOMSrv(int.MaxValue, sName, null, null, null, sSession));
		Assert.Equal("执行失败", svc.GetError(sSession, "ModifyMOMSrv"));
	}

	[Fact]
	public void GetMOMSrvListHasEveryRow()
	{
		int iFirst = AppendEntity("a");
		int iSecond = AppendEntity("b");
		DataSet ds = svc.GetMOMSrvList(sSession);
		// The DataSet name identifies the source table in the returned XML.
		Assert.Equal("MOMSrvReg", ds.DataSetName);
		Assert.Equal(sName + "a", Row(ds, iFirst)["MOMEntityName"]);
		Assert.Equal(sName + "b", Row(ds, iSecond)["MOMEntityName"]);
	}

	[Fact]
	public void DeleteMOMSrvRemovesTheRow()
	{
		int iID = AppendEntity("");
		Assert.True(svc.DeleteMOMSrv(iID, sSession));
		// Deleting the same ID a second time finds no row.
		Assert.False(svc.DeleteMOMSrv(iID, sSession));
		Assert.Equal("没有该记录", svc.GetError(sSession, "DeleteMOMSrv"));
		// ID 0 gets the same message as a negative ID.
		Assert.False(svc.DeleteMOMSrv(0, sSession));
		Assert.Equal("iMOMEntityID不能为负值", svc.GetError(sSession, "DeleteMOMSrv"));
	}

	[Fact]
	public void AppendClusteringSrvReturnsNewIDs()
	{
		int iEntity = AppendEntity("");
		int iFirst = svc.AppendClusteringSrv(sName + "a", "host-a", true, null, null, iEntity, sSession);
		Assert.True(iFirst > 0);
		Assert.True(svc.AppendClusteringSrv(sName + "b", "host-b", false, "ext", "des", iEntity, sSession) > iFirst);
		Assert.Equal(-1, svc.AppendClusteringSrv("", "host", true, null, null, iEntity, sSession));
		Assert.Equal("ServerName不能为空", svc.GetError(sSession, "AppendClusteringSrv"));
	}

	[Fact]
	public void ModifyClusteringSrvAlwaysSetsPrimaryServer()
	{
		int iEntity = AppendEntity("");
		int iID = svc.AppendClusteringSrv(sName, "host", true, "ext", "des", iEntity, sSession);
		// Null name, extend info and description are kept. PrimaryServer is a plain bool, so every
		// modify writes it, false here and then true below.
		Assert.True(svc.ModifyClusteringSrv(iID, null, "host2", false, null, null, sSession));
		DataRow row = Row(svc.GetClusteringSrvList(iEntity, sSession), iID);
		// Convert.ToBoolean accepts the column whether it comes back as a bool or as a number.
		Assert.Equal(new object[] { sName, "host2", false, "ext", "des" }, new object[] { row["ServerName"], row["Address"], Convert.ToBoolean(row["PrimaryServer"]), row["ExtendInfos"], row["Description"] });
		Assert.True(svc.ModifyClusteringSrv(iID, null, null, true, null, null, sSession));
		Assert.True(Convert.ToBoolean(Row(svc.GetClusteringSrvList(iEntity, sSession), iID)["PrimaryServer"]));
		Assert.False(svc.ModifyClusteringSrv(0, "a", null, true, null, null, sSession));
		Assert.Equal("iServerID不能为负值", svc.GetError(sSession, "ModifyClusteringSrv"));
		Assert.False(svc.ModifyClusteringSrv(int.MaxValue, "a", null, true, null, null, sSession));
		Assert.Equal("执行失败", svc.GetError(sSession, "ModifyClusteringSrv"));
	}

	[Fact]
	public void GetClusteringSrvListHasTheEntitysRows()
	{
		int iEntity = AppendEntity("");
		// An entity with no cluster servers yields null, not an empty DataSet.
		Assert.Null(svc.GetClusteringSrvList(iEntity, sSession));
		svc.AppendClusteringSrv(sName + "a", "host-a", true, null, null, iEntity, sSession);
		svc.AppendClusteringSrv(sName + "b", "host-b", false, null, null, iEntity, sSession);
		// This server belongs to another entity, so the count below stays at 2.
		svc.AppendClusteringSrv(sName + "c", "host-c", false, null, null, AppendEntity("other"), sSession);
		DataSet ds = svc.GetClusteringSrvList(iEntity, sSession);
		Assert.Equal("MOMClusterSrvReg", ds.DataSetName);
		Assert.Equal(2, ds.Tables[0].Rows.Count);
		Assert.Null(svc.GetClusteringSrvList(-1, sSession));
		Assert.Equal("iMOMEntityID不能为负值", svc.GetError(sSession, "GetClusteringSrvList"));
	}

	[Fact]
	public void DeleteClusteringSrvRemovesTheRow()
	{
		int iEntity = AppendEntity("");
		int iID = svc.AppendClusteringSrv(sName, "host", true, null, null, iEntity, sSession);
		Assert.True(svc.DeleteClusteringSrv(iID, sSession));
		Assert.Null(svc.GetClusteringSrvList(iEntity, sSession));
		Assert.False(svc.DeleteClusteringSrv(iID, sSession));
		Assert.Equal("没有该记录", svc.GetError(sSession, "DeleteClusteringSrv"));
		Assert.False(svc.DeleteClusteringSrv(-1, sSession));
		Assert.Equal("iServerID不能为负值", svc.GetError(sSession, "DeleteClusteringSrv"));
	}
	#endregion

	#region rules
	[Fact]
	public void DuplicateNamesAreRefused()
	{
		int iEntity = AppendEntity("");
		int iOther = AppendEntity("b");
		// Repeating the same suffix reproduces an existing entity name.
		Assert.Equal(-1, AppendEntity(""));
		Assert.Equal("不能输入重复的MOM实体名", svc.GetError(sSession, "AppendMOMSrv"));
		// Renaming to a name held by another entity is refused the same way.
		Assert.False(svc.ModifyMOMSrv(iOther, sName, null, null, null, sSession));
		Assert.Equal("不能输入重复的MOM实体名", svc.GetError(sSession, "ModifyMOMSrv"));
		svc.AppendClusteringSrv(sName, "host", true, null, null, iEntity, sSession);
		int iServer = svc.AppendClusteringSrv(sName + "b", "host", true, null, null, iEntity, sSession);
		// Cluster server names must be unique across all entities, not only within one.
		Assert.Equal(-1, svc.AppendClusteringSrv(sName, "host", true, null, null, iOther, sSession));
		Assert.Equal("不能输入重复的群集服务器名", svc.GetError(sSession, "AppendClusteringSrv"));
		Assert.False(svc.ModifyClusteringSrv(iServer, sName, null, true, null, null, sSession));
		Assert.Equal("不能输入重复的群集服务器名", svc.GetError(sSession, "ModifyClusteringSrv"));
	}

	[Fact]
	public void AnEntityWithClusterServersIsNotDeleted()
	{
		int iEntity = AppendEntity("");
		int iServer = svc.AppendClusteringSrv(sName, "host", true, null, null, iEntity, sSession);
		// An entity that still has a cluster server can't be deleted; once the server is removed,
		// deleting the entity succeeds.
		Assert.False(svc.DeleteMOMSrv(iEntity, sSession));
		Assert.Equal("请先删除群集服务器", svc.GetError(sSession, "DeleteMOMSrv"));
		Assert.True(svc.DeleteClusteringSrv(iServer, sSession));
		Assert.True(svc.DeleteMOMSrv(iEntity, sSession));
	}
	#endregion
}
