/*
 * Takes one picture upload for the record whose number is in Session["sep_seq_no"]: it validates
 * the file, writes it under the Pictures folder, narrows images wider than 725 pixels, then stores
 * the bytes and details in tank_oilsep_picture through the data service and deletes the file. The
 * check helpers return "true" or "false" plus a message, and FileOK chains them so the first
 * failure wins. Data access uses the same hashed, service-selecting wrappers as the login page, so
 * Page_Load must set useWsSubstitude and picturesPhysicalDir before the button handler runs.
 * Outcomes reach the browser as written scripts that alert and close the window.
 */
using System;
using System.IO;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

public partial class UploadPicture : System.Web.UI.Page
{
    private bool useWsSubstitude;

    /// <summary>
    /// Physical path of the Pictures folder, set in Page_Load; DeleteFile only removes files
    /// directly in it.
    /// </summary>
    private string picturesPhysicalDir;
    private WebReference.Service_PrireVexWse webService = new WebReference.Service_PrireVexWse();
    private WsGESubstitute.Service_Substitute wsSubstitute = new WsGESubstitute.Service_Substitute();

    /// <summary>
    /// Holds the same literal as the login page, appended before hashing.
    /// </summary>
    private static string secret = "HASH_SECRET_PLACEHOLDER"; 

    public bool ThumbnailCallback()
    {
        return false;
    }

    /// <summary>
    /// Same as the login page: secret appended, ASCII-encoded, MD5-hashed, returned as 32 lowercase
    /// hex characters.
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
            // Response.Redirect ends a normal request with ThreadAbortException, so the throw runs
            // only during a callback; each wrapper here fails this way.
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
    /// Returns the service's sequence number text for a table; the hash covers only the table name.
    /// </summary>
    private string GetSeqNoFromService(string tableName, string hash)
    {
        try
        {            
            if (useWsSubstitude == true)
            {
                return wsSubstitute.GetSeq_no(tableName, hash);
            }
            else
            {
                return webService.GetSeq_no(tableName, hash);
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
    /// Sends an INSERT with one ? placeholder plus the bytes to fill it; SavePictureToDB hashes the
    /// SQL together with those bytes.
    /// </summary>
    private bool SaveFileToDB(string sql, byte[] filebinaryarray, string hash)
    {
        try
        {            
            if (useWsSubstitude == true)
            {
                return wsSubstitute.SaveFileToDB(sql, filebinaryarray, hash);
            }
            else
            {
                return webService.SaveFileToDB(sql, filebinaryarray, hash);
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
    /// Unlike the login page it does not write the session: a stored "da-DK" gives Danish, any
    /// other stored value gives "en-US", and no value keeps the thread's current culture.
    /// </summary>
    protected override void InitializeCulture()
    {
        string currentCultureSetting;
        if (Session["Language"] == null)
        {
            currentCultureSetting = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
        }
        else if (Session["Language"].ToString() == "da-DK")
        {
            currentCultureSetting = "da-DK";
        }
        else
        {
            currentCultureSetting = "en-US";
        }

        System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(currentCultureSetting);
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(currentCultureSetting);
    }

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
        
        // Without a record number the request goes back to the login page; the redirect ends it
        // before the lines below run.
        if (Session["sep_seq_no"] == null)
        {
            Response.Redirect("~/Default.aspx");
        }

        // Set on every request, including the upload postback, since fields do not survive between
        // requests.
        picturesPhysicalDir = this.Page.Server.MapPath("Pictures");
        
        //Set fileupload tool bar
        this.Fileupload_Pictures.Attributes.Add("size", "39");
    }

    //Check if theres a file to save
    private string FileExists( )
    {
        // Each check returns "true" or "false " plus a message; the caller strips the five letters
        // "false", so the message keeps a leading space.
        if ((this.Fileupload_Pictures.HasFile))
        {
            return "true";
        }
        else
        {
            return "false Der er ikke valgt en fil!";
        }
    }

    //Check Size of file
    private string FileSizeOK()
    {
        int fileSize = Fileupload_Pictures.PostedFile.ContentLength;
        // The limit is just under 2,000,000 bytes; a 2,500,000-byte file is reported as 2.50 MB,
        // with the current culture's decimal separator, so "2,50" under da-DK.
        if (fileSize < 2000000)
        {
            return "true";
        }
        else
        {
            string fileSizeMB = string.Format("{0:0.00}",(double)fileSize / 1000000);
            // The \\n stays a backslash and n in the C# text and becomes a line break once the
            // alert script runs.
            return "false Den fil du forsøger at uploade er pе " + fileSizeMB + " MB.\\nDen maximale tilladte fil-størrelse er 2 MB";
        }
    }

    //Check extension of file
    private string FileExtOK()
    {
        // Lower-casing lets ".JPG" pass; an allowed extension must still pass FileExtMatch,
        // otherwise the file is reported as damaged.
        string fileExt = System.IO.Path.GetExtension(Fileupload_Pictures.FileName).ToLower();
        string[] allowableExtArray = new string[] {".gif", ".jpeg", ".jpg"};
        foreach (string ext in allowableExtArray)
        {
            if (fileExt == ext)
            {
                if (FileExtMatch(Fileupload_Pictures.FileBytes, fileExt))
                {
                    return "true";
                }
                else
                {
                    return "false Den fil du forsøger at uploade er beskadiget!";
                }
            }
        }
        return "false Den fil du forsøger at uploades extension er ikke tilladt!";
    }

    /// <summary>
    /// Checks the leading bytes against the standard signatures: FF D8 starts a JPEG and the ASCII
    /// letters GIF start a GIF. The length tests keep the indexes in range, and any other extension
    /// gives false.
    /// </summary>
    private bool FileExtMatch(byte[] file, string ext)
    {
        bool extOK = false;
        switch (ext)
        {
        
            case ".jpg":
                if (file.Length > 1 && file[0] == 0xFF)
                {
                    if (file[1] == 0xD8)
                        extOK = true;
                }
                break;
            case ".jpeg":
                if (file.Length > 1 && file[0] == 0xFF)
                {
                    if (file[1] == 0xD8)
                        extOK = true;
                }
                break;
            case ".gif":
                if (file.Length > 2 && file[0] == 0x47)
                {
                    if (file[1] == 0x49)
                    {
                        if (file[2] == 0x46)
                            extOK = true;
                    }
                }
                break; 
        }

        return extOK;
    }

    //check the size and type of file before save
    private string FileOK( )
    {
        string returnString;    

        // Existence first, then size, so the full FileBytes are read for the extension check only
        // for files within the limit.
        returnString = FileExists();
        if (returnString != "true")
        {
            return returnString;
        }        
        
        returnString = FileSizeOK();
        if (returnString != "true")
        {
            return returnString;
        }  
        
        returnString = FileExtOK();
        if (returnString != "true")
        {
            return returnString;
        }
        else
        {
            return "true";
        }
    }

    //Save picture to filesystem and set directory to ad to database
    private string SavePictureToFileSystem()
    {
        // A timestamp prefix to the second plus the client's file name without folders gives the
        // stored name, so tank.jpg becomes fourteen digits, an underscore and tank.jpg. Returns
        // the full path or a string starting with "ERROR".
        string datePrefix = DateTime.Now.ToString("yyyyMMddHHmmss");
        string fileName = System.IO.Path.GetFileName(Fileupload_Pictures.FileName);
        string filePath = datePrefix + "_" + fileName;
        string fullFilePath = System.IO.Path.Combine(picturesPhysicalDir, filePath);
        try
        {
            Fileupload_Pictures.PostedFile.SaveAs(fullFilePath);
            // Image.FromFile keeps the file open until disposed, so img is disposed before the
            // file is reopened, deleted or overwritten.
            System.Drawing.Image img = System.Drawing.Image.FromFile(fullFilePath);

            if (img.Width > 725) 
            {
                int newWidth = 725;
                // Keeps the aspect ratio: a 1450 × 1000 image becomes 725 × 500; the cast drops
                // any fraction.
                int newHeight = (int)((double)newWidth / img.Width * img.Height);

                img.Dispose();

                using (Bitmap bm_dest = new Bitmap(newWidth, newHeight, PixelFormat.Format24bppRgb))
                {
                    // The source bitmap also holds the file open, so it is disposed at the end of
                    // this block, before DeleteFile and Save reuse the path.
                    using (Bitmap bm_source = new Bitmap(fullFilePath))
                    using (Graphics gr_dest = Graphics.FromImage(bm_dest))
                    {
                        gr_dest.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        gr_dest.DrawImage(bm_source, 0, 0, bm_dest.Width, bm_dest.Height);
                    }

                    DeleteFile(fullFilePath); 
                    bm_dest.Save(fullFilePath);
                }
            }
            else
            {
                img.Dispose();
            }
            
            return fullFilePath;
        }
        catch
        {
            // Removes whatever was written; DeleteFile does nothing if the file was never created.
            DeleteFile(fullFilePath);
            return "ERROR Could not save file";
        }
    }

    /// <summary>
    /// Joins the server number and the sequence text as strings, so server 12 and sequence 345 give
    /// 12345; the INSERT uses it unquoted as a number.
    /// </summary>
    private string Get_pic_seq_no()
    {
        string sql_source = "SELECT last_used FROM increment WHERE table_name = 'source'";
        DataSet source_Ds = GetDataFromService(sql_source, GetMd5Hash(sql_source));
        string serverNumber = source_Ds.Tables[0].Rows[0].ItemArray[0].ToString();
        string seqTableName = "tank_oilsep_picture";
        string seqNo = GetSeqNoFromService(seqTableName, GetMd5Hash(seqTableName));
        return serverNumber + seqNo;
    }

    /// <summary>
    /// All file bytes and the image size are read before the finally block deletes the file, so the
    /// file on disk lasts only for this request. The picture bytes go into the ? placeholder rather
    /// than the SQL text; the record number is inserted unquoted.
    /// </summary>
    private bool SavePictureToDB(string a_sep_seq_no, string filePath, string a_comment)
    {
        //Convert file directory to byte[]
        FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        int numBytes = (int)fs.Length;
        byte[] fileBytes = new byte[numBytes];
        fs.Read(fileBytes, 0, numBytes);
        fs.Close();

        System.Drawing.Image picture = System.Drawing.Image.FromFile(filePath);

        string sql;
        try
        {
            string pic_seq_no = Get_pic_seq_no();
            string sep_seq_no = a_sep_seq_no;
            string path_name = "'" + System.IO.Path.GetFileName(filePath).Replace("'", "''") + "'";
            // Extension without its dot: ".jpg" gives 'jpg'.
            string extension = "'" + System.IO.Path.GetExtension(filePath).Substring(1) + "'";
            string width = picture.Width.ToString();
            string height = picture.Height.ToString();
            string pic_date = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
            string comments = "'" + a_comment.Replace("'", "''") + "'";
            string created = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'"; 
            string created_by = "'WEB'";
            sql = "INSERT INTO tank_oilsep_picture (pic_seq_no, sep_seq_no, path_name, extension, picture, width, height, pic_date, comments, created, created_by) values(" + pic_seq_no + ", " + sep_seq_no + ", " + path_name + ", " + extension + ", ?, " + width + ", " + height + ", " + pic_date + ", " + comments + ", " + created + ", " + created_by + ")";
        }
        finally
        {
            picture.Dispose();
        
            DeleteFile(filePath);
        }

        // Bytes above 0x7F decode to '?' in ASCII before hashing, so the hash covers the SQL plus
        // that text.
        string hash = GetMd5Hash(sql + Encoding.ASCII.GetString(fileBytes));
        if (SaveFileToDB(sql, fileBytes, hash))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Deletes only an entry of the Pictures folder whose full path equals the argument exactly;
    /// any other path deletes nothing.
    /// </summary>
    private void DeleteFile(String path)
    {
        DirectoryInfo directory = new DirectoryInfo(picturesPhysicalDir);
        FileInfo[] files = directory.GetFiles();

        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].FullName.Equals(path))
                files[i].Delete();
        }
    }

    /// <summary>
    /// The &amp;&amp; skips the database step when the file save returned ERROR; a failed save
    /// alerts in Danish or English by session language, and success just closes the window.
    /// </summary>
    protected void Button_SavePicture_Click(object sender, EventArgs e)
    {
        string fileOK = FileOK();
        if (fileOK != "true")
        {
            // Skips the word "false" and shows the rest in an alert, then closes the window.
            Response.Write("<script language='javascript'> { alert('" + fileOK.Substring("false".Length) + "'); window.close(); } </script>");
            return;
        }

        string filePath = SavePictureToFileSystem();
        bool pictureSaved = !filePath.StartsWith("ERROR") && SavePictureToDB(Session["sep_seq_no"].ToString(), filePath, TextBox_Comment.Text);
        if (pictureSaved == false)
        {
            if (Convert.ToString(Session["Language"]) == "da-DK")
            {
                Response.Write("<script language='javascript'> { alert('fil sender fejl');}</script>");
            }
            else
            {
                Response.Write("<script language='javascript'> { alert('file sending error');}</script>");
            }
            return;
        }
        Response.Write("<script language='javascript'> { window.close();}</script>");
    }
}
