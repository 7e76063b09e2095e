/*
 * On load, the form hides itself and renders url through WebKit.dll into its embedded
 * PDFCreactiveX ActiveX control. It then closes the context, centers itself and shows itself
 * again, so the rendered result appears in the control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WebKitPDFTester.Net.Worker
{
    public partial class WebKitPDFCreactiveXForm : Form
    {
        public string url;
        public string file;

        public WebKitPDFCreactiveXForm()
        {
            InitializeComponent();
        }

        private void WebKitPDFCreactiveXForm_Load(object sender, EventArgs e)
        {
            // Hide form
            Visible = false;

            IntPtr context = IntPtr.Zero;
            int result = WebKitPDF.WKPDFOpenURL(url, out context, 0, false);

            // Save to PDFCreactiveX output
            if (result == 0)
            {
                // The license key must also be set on PDFCreactiveX.
                axPDFCreactiveX1.SetLicenseKey("", "");

                // GetOcx returns the underlying ActiveX object. The library fills that object
                // through its IPDFCreactiveX pointer, and the reference is released right after
                // the save.
                IntPtr pPDFCreactiveX = Marshal.GetComInterfaceForObject(axPDFCreactiveX1.GetOcx(), typeof(ACPDFCREACTIVEX.IPDFCreactiveX));
                result = WebKitPDF.WKPDFSaveToPDFCreactiveX(pPDFCreactiveX, context);
                Marshal.Release(pPDFCreactiveX);
            }

            // Free resources
            WebKitPDF.WKPDFCloseContext(context);

            // Show form
            this.CenterToScreen();
            Visible = true;
        }
    }
}
