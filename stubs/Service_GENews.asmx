<%@ WebService Language="C#" Class="Service_GENews" %>
// Stand-in for the maker's news service, which is told the versions that the sites run.
// Each report is kept as a line in App_Data/news.log.

using System;
using System.IO;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class Service_GENews : WebService
{
    private void Record(string report)
    {
        File.AppendAllText(Server.MapPath("~/App_Data/news.log"), DateTime.Now.ToString("s") + " " + report + Environment.NewLine);
    }

    [WebMethod]
    public void LogActiveApplicationVersion(int serverNumber, string applId, string applVersion)
    {
        Record("LogActiveApplicationVersion " + serverNumber + " " + applId + " " + applVersion);
    }

    [WebMethod]
    public void LogInactiveApplicationVersion(int serverNumber, string applId, string applVersion)
    {
        Record("LogInactiveApplicationVersion " + serverNumber + " " + applId + " " + applVersion);
    }

    [WebMethod]
    public void LogDatabaseVersion(int serverNumber, string dbVersion)
    {
        Record("LogDatabaseVersion " + serverNumber + " " + dbVersion);
    }
}
