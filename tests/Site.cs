using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The tests share one running site and its database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OilSeparatorSite.Tests
{
    /// <summary>The site that start.sh runs, and the stand-in database behind it.</summary>
    public static class Site
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "start.sh")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }

        /// <summary>A browser of its own, with its own session; it follows no redirect.</summary>
        public static HttpClient NewBrowser()
        {
            HttpClientHandler handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri("http://localhost:8080/") };
        }

        /// <summary>Runs SQL on the stand-in database with the sqlite3 command; its output, fields joined by '|'.</summary>
        public static string Sql(string sql)
        {
            string database = Path.Combine(Root, "stubs", "App_Data", "backend.db");
            ProcessStartInfo start = new ProcessStartInfo("sqlite3", new[] { "-cmd", ".timeout 5000", database, sql }) { RedirectStandardOutput = true };
            using (Process sqlite3 = Process.Start(start))
            {
                string output = sqlite3.StandardOutput.ReadToEnd();
                sqlite3.WaitForExit();
                Assert.Equal(0, sqlite3.ExitCode);
                return output.Trim();
            }
        }

        /// <summary>The hidden fields of a rendered form, which its postback sends back.</summary>
        public static Dictionary<string, string> HiddenFields(string page)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match field in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            {
                fields[field.Groups[1].Value] = field.Groups[2].Value;
            }
            return fields;
        }

        /// <summary>Where a page redirects to.</summary>
        public static string Location(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return response.Headers.Location.OriginalString;
        }

        /// <summary>Writes the site's web.config and waits until the site runs with it: a session from before is gone.</summary>
        public static async Task WriteConfig(string config)
        {
            using (HttpClient browser = NewBrowser())
            {
                await browser.GetAsync("TestSession.aspx?sep_seq_no=1");
                File.WriteAllText(Path.Combine(Root, "src", "web.config"), config);
                for (int i = 0; i < 120; i++)
                {
                    await Task.Delay(500);
                    HttpResponseMessage response = await browser.GetAsync("UploadPicture.aspx");
                    if (response.StatusCode == HttpStatusCode.Found)
                    {
                        return;
                    }
                }
                throw new TimeoutException("The site did not restart with its new web.config.");
            }
        }
    }
}
