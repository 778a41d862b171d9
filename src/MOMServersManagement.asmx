<%@ WebService Language="C#" Class="SelsaRo.AIF.MOM.MOMServersManagement.MOMServersManagement" %>
