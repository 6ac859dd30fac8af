/*
 * Page reached by redirect when a data service call fails.
 */
using System;
using System.Web.UI;
using System.Web;

public partial class ServiceNotAvailable : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        
    }
}
