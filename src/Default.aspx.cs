/*
 * Serves the login page: on a first load it logs the site and database versions, runs startup
 * checks and shows the connected database, and on login it checks the credentials and stores the
 * company in the session. Every database call goes through a wrapper that sends the SQL text with
 * an MD5 hash of that text plus a secret to one of two service proxies, so Page_Load must set
 * useWsSubstitude first. A failed check stores an HTML message in Session["errorMessage"] and
 * redirects to Error.aspx. InitializeCulture runs before Page_Load and fills Session["Language"],
 * which Page_Load reads.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.IO;


public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// False on each new page instance; Page_Load sets it from the UseWsSubstitude app setting
    /// before any wrapper call.
    /// </summary>
    private bool useWsSubstitude;

    /// <summary>
    /// Page_Load applies the "Signing" policy to this proxy only when the substitute is not
    /// selected.
    /// </summary>
    private WebReference.Service_PrireVexWse webService = new WebReference.Service_PrireVexWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();

    /// <summary>
    /// Appended to every string before hashing; UploadPicture holds the same literal.
    /// </summary>
    private static string secret = "HASH_SECRET_PLACEHOLDER";

    /// <summary>
    /// Appends the secret, encodes as ASCII (non-ASCII characters become '?'), hashes with MD5 and
    /// returns 32 lowercase hex characters; "x2" pads each byte, so 10 gives "0a". Callers hash the
    /// exact SQL text they send.
    /// </summary>
    private static string GetMd5Hash(string input)
    {
        //See Example 6-44 in Learning ASP.NET 2.0 with AJAX p.587
        MD5 md5Hasher = MD5.Create();

        //Convert the input string to a byte array and compute the hash. Add a secret to make function more resistant to outside attack.
        byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(input + secret));

        //Create a new Stringbuilder to collect the bytes and create a string
        StringBuilder sBuilder = new StringBuilder();

        //Loop through each byte of the hashed data and format each one as hexadecimal string
        for (int i = 0; i < data.Length; i++)
        {
            sBuilder.Append(data[i].ToString("x2"));
        }
        //Return the hexadecimal string
        return sBuilder.ToString();
    }

    private string ConnectedToDB()
    {
        try
        {          
            if (useWsSubstitude == true)
            {
                 return wsSubstitute.ConnectedToDB();
            }
            else
            {
                return webService.ConnectedToDB();
            }
        }
        catch 
        {
            // Response.Redirect ends a normal request by throwing ThreadAbortException, so the
            // ArgumentException below is reached only during a callback; every wrapper in this
            // class fails the same way.
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        } 
    }

    /// <summary>
    /// Several callers read Tables[0].Rows[0] without checking the row count, so a query with no
    /// rows makes them throw.
    /// </summary>
    private DataSet GetDataFromService(string sql, string hash)
    {
        try
        {          
            if (useWsSubstitude == true)
            {
                 return wsSubstitute.Get(sql,hash);
            }
            else
            {
                return webService.Get(sql,hash);
            }
        }
        catch 
        {
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        } 
    }

    /// <summary>
    /// One hash covers the statements concatenated in array order; IsSettingsOK reads Tables[0],
    /// [1] and [2] as the results of its statements in that order.
    /// </summary>
    private DataSet GetMultipleDataFromService(string[] sql, string hash)
    {
        try
        {          
            if (useWsSubstitude == true)
            {
                 return wsSubstitute.GetMultiple(sql,hash);
            }
            else
            {
                return webService.GetMultiple(sql,hash);
            }
        }
        catch 
        {
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        } 
    }

    private int SetDataToService(string sql, string hash)
    {
        try
        {
            if (useWsSubstitude == true)
            {
                return wsSubstitute.Set(sql,hash);
            }
            else
            {
                return webService.Set(sql,hash);
            }
        }
        catch 
        {
            if (!IsCallback)
            {
                Response.Redirect("~/ServiceNotAvailable.aspx");
            }
            throw new ArgumentException("Servicen er ikke tilgængelig i øjeblikket.\nPrøv venligst igen senere.");
        }
    }

    /// <summary>
    /// Returns "Succes" or "ERROR " followed by the message to show. Quotes in the user name are
    /// doubled but removed from the password, so ab'c is compared as abc. Columns code, name and
    /// active arrive as ItemArray[0], [1] and [2].
    /// </summary>
    private string GetCompanyName(string userName, string password)
    {
        string sql = "SELECT drainage_company.code, drainage_company.name, drainage_company.active FROM drainage_company WHERE drainage_company.user_id = '" + userName.Replace("'", "''") + "' AND drainage_company.password = '" + password.Replace("'", "") + "'";

        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        if (ds.DataSetName == "ERROR")
        {
            return "ERROR Ukendt Bruger-navn og/eller Adgangskode!";
        }

        if (ds.Tables[0].Rows.Count == 0)
        {
            return "ERROR Ukendt Bruger-navn og/eller Adgangskode!";
        }
        else
        {
            // Only the text "0" marks an inactive account; any other value in the active column
            // lets the login through.
            if (ds.Tables[0].Rows[0].ItemArray[2].ToString() == "0")
            {
                return "ERROR Konto ikke aktiv";
            }
         }

        Session["drainageCompanyCode"] = ds.Tables[0].Rows[0].ItemArray[0].ToString();
        // Apostrophes in the company name become an acute accent before it is stored.
        Session["drainageCompanyName"] = ds.Tables[0].Rows[0].ItemArray[1].ToString().Replace("'", "´");

        return "Succes";
    }

    /// <summary>
    /// Parses at most four dot-separated parts into a four-element array, leaving missing parts at
    /// 0: "8.4" gives {8,4,0,0} and "8.4.1.2.9" gives {8,4,1,2}; a non-numeric part makes
    /// Int32.Parse throw.
    /// </summary>
    private int[] GetDBVersionAsIntArray(string dbVersion)
    {        
        int[] dbVersionInt = new int[4];
        string[] strArr = dbVersion.Split('.');
        int iFormatArrLength = strArr.Length;
        if(iFormatArrLength > 4)
        {
            iFormatArrLength = 4;
        }
        for(int i = 0; i < iFormatArrLength; i++)
        {
            dbVersionInt[i] = Int32.Parse(strArr[i]);
        }
        return dbVersionInt;
    }

    private bool IsCurrentDBVersionSufficient(string currentDBVersion, string requiredDBVersion)
    {
        int[] iRequiredDBVersionTempArr = GetDBVersionAsIntArray(requiredDBVersion);
        int[] iCurrentDBVersionTempArr = GetDBVersionAsIntArray(currentDBVersion);
        // The first unequal part, from the most significant, decides; equal versions pass. Current
        // 8.5.0 against required 8.4.1 passes at part 1 (5 > 4), while 8.4.0 fails at part 2 (0 <
        // 1).
        for(int i = 0; i < 4; i++)
        {
            if(iRequiredDBVersionTempArr[i] != iCurrentDBVersionTempArr[i])
            {
                if(iRequiredDBVersionTempArr[i] > iCurrentDBVersionTempArr[i])
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        return true;
    }

    private bool IsDBVersionOK(string neededVersion)
    {
        // Get Database version

        String sql = "SELECT programsetup.value FROM programsetup WHERE programsetup.parm = 'databasever'";
        DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

        string dBversion = ds.Tables[0].Rows[0].ItemArray[0].ToString();
        
        if (!IsCurrentDBVersionSufficient(dBversion, neededVersion))
        {
            // HTML, since Error.aspx writes this message with InnerHtml.
            Session["errorMessage"] = "ERROR:<br />Databaseversionen er forældet!" +
                                      "<br />Den nuværende databaseversion er " + dBversion +
                                      "<br />Denne version af sitet skal bruge en database med versionsnummer " + neededVersion + " eller nyere.";
            return false;
        }
        return true;
    }

    private bool IsSettingsOK()
    {
        String[] sqlCollection = new String[3];

        sqlCollection[0] = "SELECT settings_name FROM web_settings WHERE module_code = 'UDSKILLER' AND settings_value IS NULL AND settings_code IN ('01','02','03','04', '05', '06') ORDER BY settings_code";
        // COALESCE falls back to 'off', so this query always yields one row; the third query
        // checks setting 07, which SetGoogleMapsScript reads as the map key.
        sqlCollection[1] = "SELECT COALESCE((SELECT value FROM programsetup WHERE parm = 'tank_google_maps'), 'off')";
        sqlCollection[2] = "SELECT settings_name FROM web_settings WHERE module_code = 'UDSKILLER' AND settings_value IS NULL AND settings_code IN ('07') ORDER BY settings_code";

        DataSet ds = GetMultipleDataFromService(sqlCollection, GetMd5Hash(sqlCollection[0] + sqlCollection[1] + sqlCollection[2]));

        if (ds.Tables[0].Rows.Count > 0)
        {
            string missingSettingsCollection = "";
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                missingSettingsCollection = missingSettingsCollection + " * " + ds.Tables[0].Rows[i].ItemArray[0].ToString() + "<br />";
            }

            Session["errorMessage"] = "ERROR:<br />Følgende opsætningsparametre er ikke defineret:<br />" + missingSettingsCollection;

            return false;
        }

        // Lower-casing makes "ON" count as enabled; setting 07 is required only then.
        bool googleMapsOn = ds.Tables[1].Rows[0].ItemArray[0].ToString().ToLower().Equals("on");
        
        if (googleMapsOn)
        {
            if (ds.Tables[2].Rows.Count > 0)
            {
                string missingSettingsCollection = "";
                for ( int i = 0; i < ds.Tables[2].Rows.Count; i++)
                {
                    missingSettingsCollection = missingSettingsCollection + " * " + ds.Tables[2].Rows[i].ItemArray[0].ToString() + "<br />";
                }
                Session["errorMessage"] = "ERROR:<br />Følgende opsætningsparametre er ikke defineret:<br />" + missingSettingsCollection;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the stored key of module "weboilsep" against the server number. The query has no
    /// join, so its first row pairs increment.last_used with the module's app_key. The key must be
    /// four characters equal to the last four digits of 421105 + n² − 8679; for n = 12 that sum is
    /// 412570, so the key must be 2570. No row, or any exception such as a non-numeric key or a sum
    /// under four digits, gives false.
    /// </summary>
    private bool IsModuleRegistered()
    {
        // Check if module is registered
        string moduleName = "weboilsep";

        int moduleStart = 8679;

        try
        {
            string sql = "SELECT increment.last_used, app_modules.app_key " +
                        "FROM increment, app_modules " +
                        "WHERE increment.table_name = 'SOURCE' " +
                        "AND app_modules.app_module = '" + moduleName + "'";
            DataSet ds = GetDataFromService(sql, GetMd5Hash(sql));

            if (ds.Tables[0].Rows.Count == 0)
            {
                return false;
            }

            object[] obj = ds.Tables[0].Rows[0].ItemArray;

            if (obj[1].ToString().Length != 4)
            {
                return false;
            }

            int serverNumber = Int32.Parse(obj[0].ToString());
            int key = Int32.Parse(obj[1].ToString());

            string calcString = (421105 + serverNumber * serverNumber - moduleStart).ToString();
            int checksum = Int32.Parse(calcString.Substring(calcString.Length - 4));

            if (checksum != key)
            {
                return false;
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    private void SetGoogleMapsScript()
    {
        // Get Google Maps key
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'UDSKILLER' AND settings_code = '07'";
        string googleMapsKey = GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
     
        string googleSource = "<script src='http://maps.google.com/maps?file=api&amp;v=2&amp;sensor=true&amp;key=" + googleMapsKey + "' type='text/javascript'></script>";

        // The fixed key "googleSource" means a repeat registration in the same request adds
        // nothing.
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "googleSource", googleSource);
    }

    /// <summary>
    /// Runs on every request, postbacks included, since registered script blocks are not kept
    /// between requests; the hidden field passes the on/off state to the client.
    /// </summary>
    private void SetGoogleMaps()
    {        
        //check if google maps is enabled
        string sql = "SELECT COALESCE((SELECT value FROM programsetup WHERE parm = 'tank_google_maps'), 'off')";
        string googleMapsSetting = GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString().ToLower();

        if (googleMapsSetting == "on")
        {
            HiddenField_GoogleMapsEnabled.Value = "true";
            SetGoogleMapsScript();
        }
        else
        {
            HiddenField_GoogleMapsEnabled.Value = "false";
        }
    }

    private void SetProgVers()
    {
        // Get Version text
        TextFromToFile.TextFromFile textFromFile = new TextFromToFile.TextFromFile(Page, "");
        System.Collections.ArrayList progVersArr = textFromFile.GetTextFromFileAsArray("Version.txt", false);

        // An empty list from Version.txt makes index 0 throw.
        div_progVers.InnerText = progVersArr[0].ToString();
    }

    private string GetWebSetting(string settings_code)
    {
        string sql = "SELECT settings_value FROM web_settings WHERE module_code = 'UDSKILLER' AND settings_code = '" + settings_code + "'";
        return GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
    }

    private string GetServerNumber()
    {
        string sql = "SELECT last_used FROM increment WHERE table_name = 'source'";
        return GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
    }

    /// <summary>
    /// Takes the second space-separated word of the first Version.txt line: "Version 2.1.0" gives
    /// "2.1.0"; a line without a space throws.
    /// </summary>
    private string GetApplVersionNumber()
    {
        TextFromToFile.TextFromFile textFromFile = new TextFromToFile.TextFromFile(Page, "");
        System.Collections.ArrayList progVersArr = textFromFile.GetTextFromFileAsArray("Version.txt", false);
        string version = progVersArr[0].ToString();

        return version.Split(' ')[1];
    }

    private string GetDbVersionNumber()
    {
        string sql = "SELECT value FROM programsetup WHERE parm = 'databasever'";
        return GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString();
    }

    /// <summary>
    /// Completion callback for the logging calls; being empty, the page neither waits for nor reads
    /// their outcome.
    /// </summary>
    protected void AsyncCallbackMethod(IAsyncResult asyncResult)
    {
    }

    /// <summary>
    /// Values are gathered before the try, so a data service failure there goes through the
    /// wrappers' redirect. Inside the try, application logging picks active or inactive by
    /// registration, then the database version is logged; any exception there, such as a
    /// non-numeric server number, is swallowed and the page load continues.
    /// </summary>
    private void LogApplAndDbVersion(string applId)
    {
        bool isApplRegistered = IsModuleRegistered();
        string serverNumber = GetServerNumber();
        string applVersion = GetApplVersionNumber();
        string dbVersion = GetDbVersionNumber();

        try
        {
            NewsReference.Service_GENews gENewsService = new NewsReference.Service_GENews();
            gENewsService.Url = "http://news-service.example/Service_GENews.asmx";
            
            if (isApplRegistered)
            {
                gENewsService.BeginLogActiveApplicationVersion(Int32.Parse(serverNumber), applId, applVersion, new AsyncCallback(AsyncCallbackMethod), gENewsService);
            }
            else
            {
                gENewsService.BeginLogInactiveApplicationVersion(Int32.Parse(serverNumber), applId, applVersion, new AsyncCallback(AsyncCallbackMethod), gENewsService);
            }
            
            gENewsService.BeginLogDatabaseVersion(Int32.Parse(serverNumber), dbVersion, new AsyncCallback(AsyncCallbackMethod), gENewsService);
        }
        catch
        {           
        }
    }


    private void LogApplVersion(string applId)
    {
        string appl_id = applId;
        string appl_version = GetApplVersionNumber();
        string appl_registered = "0";
        if (IsModuleRegistered())
        {
            appl_registered = "1";
        }

        // Passes application id, version and a registered flag of "1" or "0" to the stored
        // procedure; the returned count is not read.
        string sql = "caltetix.up_geo_ext_appl_version_current '" + appl_id + "', '" + appl_version + "', '" + appl_registered + "'";
        SetDataToService(sql, GetMd5Hash(sql));
    }

    private bool IsApplVersionOK(string applId)
    {
        string appl_id = applId;
        string appl_version = GetApplVersionNumber();

        // Yields '0' when the expired table lists this id and version, otherwise '1'; only '0'
        // fails the check.
        string sql = "SELECT COALESCE((SELECT '0' FROM geo_ext_appl_version_expired WHERE appl_id = '" + appl_id + "' AND version_number = '" + appl_version + "'), '1')";
        
        if (GetDataFromService(sql, GetMd5Hash(sql)).Tables[0].Rows[0].ItemArray[0].ToString().Equals("0"))
        {
            Session["errorMessage"] = "ERROR:<br />Denne version (" + appl_version + ") af sitet er forældet og skal opgraderes!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Selects the service first, since every later step queries it. A first load runs, in order:
    /// version logging, database version, application version logging, expiry, settings and
    /// registration checks; the first failure redirects and the return skips the rest. Versions are
    /// logged before any check, so a failing site still reports them. Postbacks only refresh the
    /// map setting and language links.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        if (System.Configuration.ConfigurationManager.AppSettings["UseWsSubstitude"] == "true")
        {
             useWsSubstitude = true;
        }
        else
        {
              webService.SetPolicy("Signing");
        }
        
        if (!IsPostBack)
        {
            string applName = "web_Olieudskiller";
            LogApplAndDbVersion(applName);

            // Parts compare as numbers: "8.4.0" fails and "8.10" passes, since 10 > 4 at part 1.
            if (!IsDBVersionOK("8.4.1"))
            {
                Response.Redirect("~/Error.aspx");
                return;
            }
            LogApplVersion(applName);

            if (!IsApplVersionOK(applName))
            {
                Response.Redirect("~/Error.aspx");
                return;
            }
            if (!IsSettingsOK())
            {
                Response.Redirect("~/Error.aspx");
                return;
            }

            if (!IsModuleRegistered())
            {
                Response.Redirect("~/ModuleNotRegistered.aspx");
                return;
            }

            div_connectedTo.InnerText = ConnectedToDB();  

            SetProgVers();
        }
        SetGoogleMaps();

        //set language
        if (Session["Language"].ToString() == "da-DK")
        {
            // The session holds either the CultureInfo stored by InitializeCulture, whose ToString
            // gives its name, or the name saved at login, so the text comparison above works for
            // both.
            link_DA.Attributes.Add("class", "active");
            link_EN.Attributes.Remove("class");
        }
        else
        {
            link_EN.Attributes.Add("class", "active"); 
            link_DA.Attributes.Remove("class");
        }

        if (HiddenField_SelectedLanguage.Value == string.Empty)
        {
            // The login handler copies this field into Session["Language"].
            HiddenField_SelectedLanguage.Value = Thread.CurrentThread.CurrentCulture.ToString();
        }
    }

    protected void Button_Login_Click(object sender, EventArgs e)
    {        
        string loginResult = GetCompanyName(TextBox_UserName.Text, TextBox_Password.Text);

        // Only the first five characters are compared, and the text after "ERROR " goes to the
        // alert: "ERROR Konto ikke aktiv" shows "Konto ikke aktiv".
        if (loginResult.Substring(0, "ERROR".Length) == "ERROR")
        {
            String strMsg = loginResult.Substring("ERROR ".Length);
            ServerMessage(strMsg);
            return;
        }

        Session["login"] = "OK";
        Session["userName"] = TextBox_UserName.Text;


        Session["Language"] = HiddenField_SelectedLanguage.Value;
        Session["FirstLoad"] = "true";
        // Redirecting to this page starts a new, non-postback request with the login stored in the
        // session.
        Response.Redirect("~/Default.aspx");
    }

    /// <summary>
    /// On a first visit it stores the thread's CultureInfo in the session and leaves the thread as
    /// is; later it sets both thread cultures from the stored name, where CreateSpecificCulture
    /// turns a neutral name such as "da" into a specific one.
    /// </summary>
    protected override void InitializeCulture()
    {
        if (Session["Language"] == null)
        {
            Session["Language"] = System.Threading.Thread.CurrentThread.CurrentCulture;
        }
        else
        {
            string theSelectedLanguage = Session["Language"].ToString();
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(theSelectedLanguage);

            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(theSelectedLanguage);
        }
        base.InitializeCulture();
    }

    /// <summary>
    /// The message goes into single quotes as is, and the fixed key "alert" lets only the first
    /// message registered in a request show.
    /// </summary>
    protected void ServerMessage(string message)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("<script type = 'text/javascript'>");
        sb.Append("window.onload=function(){");
        sb.Append("alert('");
        sb.Append(message);
        sb.Append("')};");
        sb.Append("</script>");
        ClientScript.RegisterClientScriptBlock(this.GetType(), "alert", sb.ToString());
    }
}
