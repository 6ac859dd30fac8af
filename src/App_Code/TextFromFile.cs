using System.Collections;
using System.IO;
using System.Web.UI;

namespace TextFromToFile
{
    /// <summary>Reads the text files of the site, in the folder given relative to the site's root.</summary>
    public class TextFromFile
    {
        private string folder;

        public TextFromFile(Page page, string folder)
        {
            this.folder = page.Server.MapPath("~/" + folder);
        }

        /// <summary>The lines of the file; empty lines are left out when skipEmptyLines is true.</summary>
        public ArrayList GetTextFromFileAsArray(string fileName, bool skipEmptyLines)
        {
            ArrayList lines = new ArrayList();
            foreach (string line in File.ReadAllLines(Path.Combine(folder, fileName)))
            {
                if (!skipEmptyLines || line.Trim().Length > 0)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }
    }
}
