/*
 * Opens each of the site's four plain status pages in a new browser and checks that it shows its
 * fixed message. The start-up checks in the Default.aspx tests redirect to these pages.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace OilSeparatorSite.Tests
{
    public class PlainPagesTests
    {
        [Theory]
        [InlineData("ModuleNotRegistered.aspx", "Modulet er ikke registreret.")]
        [InlineData("ServiceNotAvailable.aspx", "Servicen er ikke tilgængelig i øjeblikket.")]
        [InlineData("BrowserError.aspx", "Din browser understøttes ikke.")]
        [InlineData("Error.aspx", "Der er opstået en fejl")]
        public async Task PageOpensWithItsText(string page, string text)
        {
            using (HttpClient browser = Site.NewBrowser())
            {
                Assert.Contains(text, await browser.GetStringAsync(page));
            }
        }
    }
}
