/*
 * Tests picture upload for a separator held in the session. A session page first puts the
 * separator into a new browser's session. Upload then resends the form's hidden fields with a
 * comment, the save button and an optional file. Each test then reads tank_oilsep_picture through
 * Site.Sql. An accepted picture must be stored in that table, with a wide one scaled down, and a
 * refused one must leave the row count unchanged. The Pictures folder must be empty afterwards, so
 * no working file is left on disk.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace OilSeparatorSite.Tests
{
    /// <summary>UploadPicture.aspx: a picture of the separator in the session, checked, scaled and stored.</summary>
    public class UploadPictureTests
    {
        /// <summary>
        /// The separator key put into the session; each stored row must carry it as sep_seq_no.
        /// </summary>
        private const string SepSeqNo = "4711";

        /// <summary>
        /// This folder must hold nothing after an upload, whether the upload was accepted or
        /// refused.
        /// </summary>
        private static readonly string Pictures = Path.Combine(Site.Root, "src", "Pictures");

        private static byte[] TestFile(string name)
        {
            return File.ReadAllBytes(Path.Combine(Site.Root, "tests", "Data", name));
        }

        /// <summary>A browser whose session holds a separator, as the part of the program that picks one leaves it.</summary>
        private static async Task<HttpClient> BrowserWithSeparator()
        {
            // The call to TestSession.aspx below puts the separator and the language into this
            // browser's session. EnsureSuccessStatusCode stops the test at once if that page does
            // not answer with success.
            HttpClient browser = Site.NewBrowser();
            (await browser.GetAsync("TestSession.aspx?sep_seq_no=" + SepSeqNo + "&Language=da-DK")).EnsureSuccessStatusCode();
            return browser;
        }

        /// <summary>Posts the upload form with the file (none where fileName is null); the page's answer.</summary>
        private static async Task<string> Upload(HttpClient browser, string fileName, byte[] file, string comment)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            // The form is fetched first with the same browser, so the hidden __ fields that are
            // sent back belong to this session.
            foreach (var field in Site.HiddenFields(await browser.GetStringAsync("UploadPicture.aspx")))
            {
                form.Add(new StringContent(field.Value), field.Key);
            }
            form.Add(new StringContent(comment), "TextBox_Comment");
            // The save button's name and caption mark it as pressed, which makes the page run its
            // save step.
            form.Add(new StringContent("Gem billede"), "Button_SavePicture");
            if (fileName != null)
            {
                ByteArrayContent content = new ByteArrayContent(file);
                // The file goes as plain octet-stream, so the page gets only the file name and the
                // bytes to judge it by.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The name sent here is the one the page checks, which is why a GIF's bytes can be
                // posted under a .jpg or .png name.
                form.Add(content, "Fileupload_Pictures", fileName);
            }
            HttpResponseMessage response = await browser.PostAsync("UploadPicture.aspx", form);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Predicts the key of the next stored picture: the source row's last_used followed by the
        /// picture counter plus one. For example, 3 and 41 give "342".
        /// </summary>
        private static string NextPicSeqNo()
        {
            string serverNumber = Site.Sql("SELECT last_used FROM increment WHERE table_name = 'source'");
            return serverNumber + (long.Parse(Site.Sql("SELECT last_used FROM increment WHERE table_name = 'tank_oilsep_picture'")) + 1);
        }

        [Fact]
        public async Task PictureIsStoredScaledToWidth725AndTheWindowCloses()
        {
            using (HttpClient browser = await BrowserWithSeparator())
            {
                // The key is read before the upload, so the row that the upload creates can be
                // found afterwards.
                string wideSeqNo = NextPicSeqNo();
                Assert.Contains("window.close();", await Upload(browser, "wide.jpg", TestFile("wide.jpg"), "Bob's udskiller"));
                // Expects the separator key and a stored name of 14 digits followed by _wide.jpg.
                // It also expects extension jpg, width 725, height 36, the comment as typed with
                // its apostrophe, creator WEB, and a non-empty picture (length(picture) > 0 gives
                // 1).
                Assert.Matches("^" + SepSeqNo + @"\|\d{14}_wide\.jpg\|jpg\|725\|36\|Bob's udskiller\|WEB\|1$",
                    Site.Sql("SELECT sep_seq_no, path_name, extension, width, height, comments, created_by, length(picture) > 0 FROM tank_oilsep_picture WHERE pic_seq_no = " + wideSeqNo));

                string smallSeqNo = NextPicSeqNo();
                await Upload(browser, "small.gif", TestFile("small.gif"), "");
                // This 20 by 10 GIF is narrower than 725, so it is stored as it is: the hex of the
                // stored picture must equal the hex of the file, byte for byte.
                Assert.Equal("gif|20|10|" + Convert.ToHexString(TestFile("small.gif")),
                    Site.Sql("SELECT extension, width, height, hex(picture) FROM tank_oilsep_picture WHERE pic_seq_no = " + smallSeqNo));

                // After both uploads no file may remain in Pictures.
                Assert.Empty(Directory.GetFileSystemEntries(Pictures));
            }
        }

        [Theory]
        [InlineData(null, null, "Der er ikke valgt en fil!")]
        [InlineData("billede.png", "small.gif", "Den fil du forsøger at uploades extension er ikke tilladt!")]
        [InlineData("billede.jpg", "small.gif", "Den fil du forsøger at uploade er beskadiget!")]
        [InlineData("stor.jpg", null, "Den maximale tilladte fil-størrelse er 2 MB")]
        public async Task FileIsRefusedWithItsMessage(string fileName, string testFile, string message)
        {
            // Where no test file is named, 2,000,000 zero bytes are used. Under stor.jpg they must
            // draw the size message. In the case with a null name nothing is sent at all, because
            // Upload adds no file when fileName is null.
            byte[] file = testFile != null ? TestFile(testFile) : new byte[2000000];
            // The row count is taken before the upload and compared after it, so a refused file
            // must add no row.
            string count = Site.Sql("SELECT count(*) FROM tank_oilsep_picture");
            using (HttpClient browser = await BrowserWithSeparator())
            {
                Assert.Contains(message, await Upload(browser, fileName, file, ""));
            }
            Assert.Equal(count, Site.Sql("SELECT count(*) FROM tank_oilsep_picture"));
        }

        [Fact]
        public async Task PictureThatCannotBeReadIsRefusedAndNotKept()
        {
            string count = Site.Sql("SELECT count(*) FROM tank_oilsep_picture");
            using (HttpClient browser = await BrowserWithSeparator())
            {
                // These bytes begin with a GIF signature but hold no picture. The page must answer
                // with a script alert and store nothing.
                Assert.Contains("alert('fil sender fejl')", await Upload(browser, "billede.gif", Encoding.ASCII.GetBytes("GIF89a uden billede"), ""));
            }
            Assert.Equal(count, Site.Sql("SELECT count(*) FROM tank_oilsep_picture"));
            // The unreadable file must not be left in Pictures either.
            Assert.Empty(Directory.GetFileSystemEntries(Pictures));
        }

        [Fact]
        public async Task WithoutSeparatorInTheSessionTheSiteGoesToDefault()
        {
            using (HttpClient browser = Site.NewBrowser())
            {
                // Without a separator in the session the page redirects to Default.aspx.
                // Site.WriteConfig waits for this same redirect to tell that the site has
                // restarted.
                Assert.Equal("/Default.aspx", Site.Location(await browser.GetAsync("UploadPicture.aspx")));
            }
        }
    }
}
