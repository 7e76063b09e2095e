/*
 * Command-line worker that renders a URL through WebKit.dll and saves the result in the form that
 * args[0] selects, with args[1] as the URL and args[2] as the output path. Main initializes the
 * library before any handler runs and terminates it after the handler returns. Each handler opens
 * a context with WKPDFOpenURL, saves only when that call returned 0, and then calls
 * WKPDFCloseContext whether or not the open succeeded. The stream handlers pass an IStream pointer
 * over a FileStream, while the PDFCreactiveX handlers pass that control's COM interface.
 */
using ACPDFCREACTIVEX;
using AxACPDFCREACTIVEX;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace WebKitPDFTester.Net.Worker
{
    static class Program
    {
        // Product License Information (required on UI thread)
        public const string licenseName = "";
        /// <summary>
        /// Both constants go to WKPDFInitialize in Main and to PDFCreactiveX.SetLicenseKey in
        /// SaveToPDFCreactiveX.
        /// </summary>
        public const string licenseKey = "";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Initialize thread & init license
            if (WebKitPDF.WKPDFInitialize(licenseName, licenseKey) != 0) { return; }

            // Only the first three arguments are read, and fewer than three throws here.
            string cmd = args[0];
            string url = args[1];
            string file = args[2];

            // An unmatched command runs no handler and goes straight to termination.
            switch (cmd)
            {
                case "SaveToFile":
                    SaveToFile(url, file);
                    break;
                case "SaveToPDFCreactiveX":
                    SaveToPDFCreactiveX(url, file);
                    break;
                case "SaveToPDFCreactiveXUI":
                    SaveToPDFCreactiveXUI(url, file);
                    break;
                case "SaveToXAMLFile":
                    SaveToXAMLFile(url, file);
                    break;
                case "SaveToStream":
                    SaveToStream(url, file);
                    break;
                case "SaveToXAMLStream":
                    SaveToXAMLStream(url, file);
                    break;
                case "OpenURL_SavePDF_SaveXAML":
                    OpenURL_SavePDF_SaveXAML(url, file);
                    break;
            }

            // Terminate thread on UI thread
            WebKitPDF.WKPDFTerminate();
        }

        private static void SaveToFile(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                result = WebKitPDF.WKPDFSaveToFile(file, context);
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }

        private static void SaveToPDFCreactiveX(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                PDFCreactiveX pdfReac = new PDFCreactiveX();
                pdfReac.SetLicenseKey(licenseName, licenseKey);

                // Produces a native IPDFCreactiveX pointer over the managed control so that the
                // library can fill it. This adds a COM reference, which is released after saving.
                IntPtr pPDFCreactiveX = Marshal.GetComInterfaceForObject(pdfReac, typeof(IPDFCreactiveX));
                result = WebKitPDF.WKPDFSaveToPDFCreactiveX(pPDFCreactiveX, context);
                // The order matters here: the library fills the control first, and only then does
                // the control write its content to file. If Save throws, result becomes -1.
                try
                {
                    pdfReac.Save(file, FileSaveOptionConstants.acFileSaveView);
                }
                catch
                {
                    result = -1; // Error while saving file
                }
                Marshal.Release(pPDFCreactiveX);
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }

        /// <summary>
        /// Runs a message loop on the STA main thread. The form's Load handler does the rendering,
        /// and Application.Run returns only when the form closes.
        /// </summary>
        private static void SaveToPDFCreactiveXUI(string url, string file)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WebKitPDFCreactiveXForm form = new WebKitPDFCreactiveXForm();
            form.url = url;
            form.file = file;
            Application.Run(form);
        }

        private static void SaveToXAMLFile(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                result = WebKitPDF.WKPDFSaveToXAMLFile(file, context);
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }

        private static void SaveToStream(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                // This method owns fileStream. COMIStreamImpl only forwards calls to it, so the
                // stream is closed here after the COM pointer is released.
                FileStream fileStream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                COMIStreamImpl streamImpl = new COMIStreamImpl(fileStream);

                // The native save writes its output into fileStream through this pointer.
                IntPtr pStream = Marshal.GetComInterfaceForObject(streamImpl, typeof(IStream));
                result = WebKitPDF.WKPDFSaveToStream(pStream, context);
                Marshal.Release(pStream);
                fileStream.Close();
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }

        private static void SaveToXAMLStream(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                FileStream fileStream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                COMIStreamImpl streamImpl = new COMIStreamImpl(fileStream);

                IntPtr pStream = Marshal.GetComInterfaceForObject(streamImpl, typeof(IStream));
                // Follows the same flow as SaveToStream, except that the XAML output is written.
                result = WebKitPDF.WKPDFSaveToXAMLStream(pStream, context);
                Marshal.Release(pStream);
                fileStream.Close();
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }

        /// <summary>
        /// Saves one opened page twice from the same context: the PDF goes to file + ".pdf" and the
        /// XAML output to file + ".zip". The second save runs only if both the open and the first
        /// save returned 0. Example: file "out" gives out.pdf and then out.zip.
        /// </summary>
        private static void OpenURL_SavePDF_SaveXAML(string url, string file)
        {
            IntPtr context = IntPtr.Zero;

            // Init context
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to method specific output
            if (result == 0)
            {
                result = WebKitPDF.WKPDFSaveToFile(file + ".pdf", context);
            }
            if (result == 0)
            {
                result = WebKitPDF.WKPDFSaveToXAMLFile(file + ".zip", context);
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);
        }
    }
}
