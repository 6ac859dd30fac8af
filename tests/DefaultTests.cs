/*
 * Drives Default.aspx of the running site over HTTP and checks its start-up checks, its login with
 * language choice, and its map setting. Each test prepares the rows it needs through Site.Sql. A
 * test that changes a row, web.config or the database file restores it in a finally block, because
 * every test shares one site and database and the tests run one after another. A first visit is
 * judged by the redirect it gets. A postback is needed to reach the login form, and Login posts
 * that form's hidden fields back with the entered values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace OilSeparatorSite.Tests
{
    /// <summary>Default.aspx: the start-up checks, the login, the language and Google Maps.</summary>
    public class DefaultTests
    {
        /// <summary>
        /// The same alert is expected both for an unknown user name and for a known user with a
        /// wrong password.
        /// </summary>
        private const string UnknownUser = "Ukendt Bruger-navn og/eller Adgangskode!";

        /// <summary>Where a first visit of Default.aspx ends, and the page that it shows there.</summary>
        private static async Task<(string Location, string Page)> FirstVisit()
        {
            // A new browser starts a new session, so the start-up checks run as for a fresh
            // visitor. It does not follow redirects, which lets the test read where the site sends
            // it.
            using (HttpClient browser = Site.NewBrowser())
            {
                string location = Site.Location(await browser.GetAsync("Default.aspx"));
                // The second request fetches the redirect target, so the failing-check tests can
                // look for their error text in it.
                return (location, await browser.GetStringAsync(location));
            }
        }

        /// <summary>A postback of Default.aspx, which renders the login form behind the start-up checks.</summary>
        private static async Task<string> PostBack(HttpClient browser)
        {
            // An empty __EVENTTARGET is all that is posted. The returned HTML carries the hidden
            // fields that Login sends back.
            HttpResponseMessage response = await browser.PostAsync("Default.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { ["__EVENTTARGET"] = "" }));
            return await response.Content.ReadAsStringAsync();
        }

        private static async Task<HttpResponseMessage> Login(HttpClient browser, string userName, string password, string language)
        {
            // The hidden fields come from a postback made with this same browser, so they and the
            // session cookie belong to the session that then logs in.
            Dictionary<string, string> form = Site.HiddenFields(await PostBack(browser));
            form["TextBox_UserName"] = userName;
            form["TextBox_Password"] = password;
            form["HiddenField_SelectedLanguage"] = language;
            // Sending the button's name and caption marks it as the pressed button, which is how
            // the page knows to run the login.
            form["Button_Login"] = "Log ind";
            return await browser.PostAsync("Default.aspx", new FormUrlEncodedContent(form));
        }

        private static void AddCompanies()
        {
            // INSERT OR REPLACE lets every login test run this again on the shared table without a
            // key clash. K1 is the active account used for a successful login; K2 has active = 0
            // and so gets the inactive-account alert.
            Site.Sql("INSERT OR REPLACE INTO drainage_company (code, name, active, user_id, password) VALUES " +
                     "('K1', 'Kloak A/S', 1, 'kloak', 'hemmelig'), ('K2', 'Lukket ApS', 0, 'lukket', 'hemmelig')");
        }

        [Fact]
        public async Task FirstVisitLogsTheVersionAndStopsAtTheLicenceCheck()
        {
            // Emptying the table first means that any row found afterwards was written by this
            // visit.
            Site.Sql("DELETE FROM geo_ext_appl_version_current");

            Assert.Equal("/ModuleNotRegistered.aspx", (await FirstVisit()).Location);
            // Sql joins fields with '|'. The visit logged application web_Olieudskiller at version
            // 8.4.1 with registered set to 0.
            Assert.Equal("web_Olieudskiller|8.4.1|0", Site.Sql("SELECT appl_id, version_number, registered FROM geo_ext_appl_version_current"));
        }

        [Fact]
        public async Task SubstituteClientServesTheStartUpChecks()
        {
            string configPath = Path.Combine(Site.Root, "src", "web.config");
            string config = File.ReadAllText(configPath);
            Site.Sql("DELETE FROM geo_ext_appl_version_current");
            try
            {
                // Turning UseWsSubstitude on switches the site to the client built on the plain
                // SOAP protocol. WriteConfig waits for the restart, so the visit below already
                // runs under the new setting.
                await Site.WriteConfig(config.Replace("\"UseWsSubstitude\" value=\"false\"", "\"UseWsSubstitude\" value=\"true\""));
                Assert.Equal("/ModuleNotRegistered.aspx", (await FirstVisit()).Location);
                // A logged row shows that the start-up checks still reached the database with the
                // setting on.
                Assert.Equal("web_Olieudskiller", Site.Sql("SELECT appl_id FROM geo_ext_appl_version_current"));
            }
            finally
            {
                // The original config is written back even when an assertion fails, so the tests
                // that follow run with the default client.
                await Site.WriteConfig(config);
            }
        }

        [Theory]
        [InlineData("UPDATE programsetup SET value = '8.4.0' WHERE parm = 'databasever'",
                    "UPDATE programsetup SET value = '8.4.1' WHERE parm = 'databasever'",
                    "Den nuværende databaseversion er 8.4.0<br />Denne version af sitet skal bruge en database med versionsnummer 8.4.1 eller nyere.")]
        [InlineData("UPDATE web_settings SET settings_value = NULL WHERE settings_code = '03'",
                    "UPDATE web_settings SET settings_value = '8000 Aarhus C' WHERE settings_code = '03'",
                    "Følgende opsætningsparametre er ikke defineret:<br /> * Postnummer og by<br />")]
        [InlineData("UPDATE programsetup SET value = 'on' WHERE parm = 'tank_google_maps'",
                    "UPDATE programsetup SET value = 'off' WHERE parm = 'tank_google_maps'",
                    "Følgende opsætningsparametre er ikke defineret:<br /> * Google Maps nøgle<br />")]
        [InlineData("INSERT INTO geo_ext_appl_version_expired VALUES ('web_Olieudskiller', '8.4.1')",
                    "DELETE FROM geo_ext_appl_version_expired",
                    "Denne version (8.4.1) af sitet er forældet og skal opgraderes!")]
        public async Task FailingStartUpCheckShowsItsError(string breakSql, string mendSql, string error)
        {
            // Each case breaks one start-up check and then restores it: a database version below
            // 8.4.1, a missing postal-code-and-town setting, the map switched on without a key, or
            // this version listed as expired. Each case also names the text that Error.aspx must
            // show.
            Site.Sql(breakSql);
            try
            {
                (string location, string page) = await FirstVisit();
                Assert.Equal("/Error.aspx", location);
                Assert.Contains(error, page);
            }
            finally
            {
                Site.Sql(mendSql);
            }
        }

        [Fact]
        public async Task DatabaseVersionPartsCompareAsNumbers()
        {
            // The version parts are compared as numbers, so 8.10 counts as newer than 8.4.1
            // because 10 > 4. The check passes and the visit goes on to the licence check.
            // Compared as text, '8.10' would sort before '8.4.1'.
            Site.Sql("UPDATE programsetup SET value = '8.10' WHERE parm = 'databasever'");
            try
            {
                Assert.Equal("/ModuleNotRegistered.aspx", (await FirstVisit()).Location);
            }
            finally
            {
                // Restores the version the other tests expect.
                Site.Sql("UPDATE programsetup SET value = '8.4.1' WHERE parm = 'databasever'");
            }
        }

        [Fact]
        public async Task DataServiceNotAnsweringShowsServiceNotAvailable()
        {
            string database = Path.Combine(Site.Root, "stubs", "App_Data", "backend.db");
            // With the database file moved away the data service cannot answer. The finally block
            // moves the file back for the other tests.
            File.Move(database, database + ".away");
            try
            {
                Assert.Equal("/ServiceNotAvailable.aspx", (await FirstVisit()).Location);
            }
            finally
            {
                File.Move(database + ".away", database);
            }
        }

        [Theory]
        [InlineData("ukendt", "hemmelig", UnknownUser)]
        [InlineData("kloak", "forkert", UnknownUser)]
        [InlineData("lukket", "hemmelig", "Konto ikke aktiv")]
        public async Task LoginIsRefused(string userName, string password, string alert)
        {
            AddCompanies();
            using (HttpClient browser = Site.NewBrowser())
            {
                // da-DK is put in the hidden language field, as the page's language picker would
                // set it.
                HttpResponseMessage response = await Login(browser, userName, password, "da-DK");

                // A refused login stays on the page and shows its reason in a script alert.
                Assert.Contains("alert('" + alert + "')", await response.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task LoginWithDanishPickedLeadsToDefaultWithDanishActive()
        {
            AddCompanies();
            using (HttpClient browser = Site.NewBrowser())
            {
                // A successful login answers with a redirect back to Default.aspx.
                Assert.Equal("/Default.aspx", Site.Location(await Login(browser, "kloak", "hemmelig", "da-DK")));

                // A further postback in the same session shows the page as seen after login: the
                // Danish link has class active, and the English link has no class at all.
                string page = await PostBack(browser);
                Assert.Matches("<a id=\"link_DA\"[^>]* class=\"active\"", page);
                Assert.DoesNotMatch("<a id=\"link_EN\"[^>]* class=", page);
            }
        }

        [Fact]
        public async Task GoogleMapsScriptCarriesTheKeyOnlyWhenTurnedOn()
        {
            using (HttpClient browser = Site.NewBrowser())
            {
                // Both the switch and the key are set, because turning the map on without a key
                // fails a start-up check, as the theory above shows.
                Site.Sql("UPDATE programsetup SET value = 'on' WHERE parm = 'tank_google_maps'; UPDATE web_settings SET settings_value = 'kortnøgle' WHERE settings_code = '07'");
                try
                {
                    string page = await PostBack(browser);
                    Assert.Matches("id=\"HiddenField_GoogleMapsEnabled\"[^>]* value=\"true\"", page);
                    // The key is appended to the script URL, HTML-encoded as &amp;key=.
                    Assert.Contains("&amp;key=kortnøgle' type='text/javascript'></script>", page);
                }
                finally
                {
                    // Switching the map off and clearing the key lets the second half check the
                    // switched-off page in the same session.
                    Site.Sql("UPDATE programsetup SET value = 'off' WHERE parm = 'tank_google_maps'; UPDATE web_settings SET settings_value = NULL WHERE settings_code = '07'");
                }

                string pageOff = await PostBack(browser);
                Assert.Matches("id=\"HiddenField_GoogleMapsEnabled\"[^>]* value=\"false\"", pageOff);
                // With the switch off, the hidden field reads false and no map script is emitted.
                Assert.DoesNotContain("maps.google.com", pageOff);
            }
        }
    }
}
