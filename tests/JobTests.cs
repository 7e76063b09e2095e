/*
 * Calls the worker program's private static jobs through reflection on a small HTML page written
 * into a fresh temporary directory, then checks the files they write. The constructor creates one
 * directory per test, and Dispose deletes it. PDF output must have the PDF header, the trailer and
 * the page text. XAML output must be a zip whose one .xaml entry starts with a Page element.
 */
using ACPDFCREACTIVEX;
using AxACPDFCREACTIVEX;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using WebKitPDFTester.Net.Worker;
using Xunit;

// Runs Program's jobs as Main does, behind its licence check, on a page written here.
public class JobTests : IDisposable
{
    private static readonly Type program = typeof(WebKitPDFCreactiveXForm).Assembly.GetType("WebKitPDFTester.Net.Worker.Program");
    private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly string url;

    public JobTests()
    {
        Directory.CreateDirectory(dir);
        string page = Path.Combine(dir, "page.html");
        // The extra spaces and the bold tag mean the expected strings "Quarterly report" and
        // "Sales rose" never appear verbatim in this markup.
        File.WriteAllText(page, "<html><body>\n<h1>Quarterly   report</h1>\n<p>Sales <b>rose</b></p></body></html>");
        url = new Uri(page).AbsoluteUri;
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    private static void Run(string job, params object[] args)
    {
        // A misspelt job name makes GetMethod return null, and Invoke then throws. An exception
        // thrown inside the job reaches the test wrapped in TargetInvocationException.
        program.GetMethod(job, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    private static void AssertHoldsPage(string text)
    {
        Assert.Contains("Quarterly report", text);
        Assert.Contains("Sales rose", text);
    }

    private static void AssertPdf(string file)
    {
        string text = Encoding.ASCII.GetString(File.ReadAllBytes(file));
        Assert.StartsWith("%PDF-", text);
        // The file has to end with a single line feed after %%EOF.
        Assert.EndsWith("%%EOF\n", text);
        AssertHoldsPage(text);
    }

    private static void AssertXamlZip(string file)
    {
        // Single throws if the archive has no entry ending in .xaml, or more than one.
        using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
        using (StreamReader reader = new StreamReader(zip.Entries.Single(entry => entry.Name.EndsWith(".xaml")).Open()))
        {
            string xaml = reader.ReadToEnd();
            Assert.StartsWith("<Page ", xaml);
            AssertHoldsPage(xaml);
        }
    }

    [Theory]
    [InlineData("SaveToFile")]
    [InlineData("SaveToPDFCreactiveX")]
    [InlineData("SaveToStream")]
    public void PdfJobsWriteThePage(string job)
    {
        string file = Path.Combine(dir, "out.pdf");
        Run(job, url, file);
        AssertPdf(file);
    }

    [Theory]
    [InlineData("SaveToXAMLFile")]
    [InlineData("SaveToXAMLStream")]
    public void XamlJobsWriteThePage(string job)
    {
        string file = Path.Combine(dir, "out.zip");
        Run(job, url, file);
        AssertXamlZip(file);
    }

    [Fact]
    public void OpenURL_SavePDF_SaveXAMLWritesBoth()
    {
        // The job gets a base name and adds .pdf and .zip itself.
        string file = Path.Combine(dir, "out");
        Run("OpenURL_SavePDF_SaveXAML", url, file);
        AssertPdf(file + ".pdf");
        AssertXamlZip(file + ".zip");
    }

    [Fact]
    public void SaveToPDFCreactiveXUIShowsThePageInTheControl()
    {
        string shown = Path.Combine(dir, "shown.pdf");
        EventHandler idle = null;
        idle = (sender, e) =>
        {
            // Idle also fires before the form is shown, so the handler waits for a visible form
            // and then unhooks itself. Closing the form lets Run return.
            if (Application.OpenForms.Count == 0 || !Application.OpenForms[0].Visible) return;
            Application.Idle -= idle;
            Form form = Application.OpenForms[0];
            AxPDFCreactiveX control = (AxPDFCreactiveX)form.Controls["axPDFCreactiveX1"];
            ((PDFCreactiveX)control.GetOcx()).Save(shown, FileSaveOptionConstants.acFileSaveView);
            form.Close();
        };
        Application.Idle += idle;
        Run("SaveToPDFCreactiveXUI", url, Path.Combine(dir, "unused.pdf"));
        AssertPdf(shown);
    }

    [Fact]
    public void MainStopsAtTheLicenceCheck()
    {
        string file = Path.Combine(dir, "out.pdf");
        // The cast passes the array as Main's single args parameter instead of spreading it as
        // params.
        Run("Main", (object)new[] { "SaveToFile", url, file });
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void AUrlThatCannotBeOpenedWritesNothing()
    {
        string file = Path.Combine(dir, "out.pdf");
        Run("SaveToFile", new Uri(Path.Combine(dir, "missing.html")).AbsoluteUri, file);
        // The job must return without throwing and write nothing.
        Assert.False(File.Exists(file));
    }
}
