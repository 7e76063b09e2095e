/*
 * Declares the WebKit.dll entry points as P/Invoke methods. Each returns an int that the callers
 * in this program treat as success when it is 0. Methods marked CharSet.Unicode pass their strings
 * as UTF-16. WKPDFOpenURL creates a context, the save and option calls use it, and
 * WKPDFCloseContext frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class WebKitPDF
{
    [DllImport("WebKit.dll", CharSet = CharSet.Unicode)]
    public static extern int WKPDFInitialize(string license, string key);

    [DllImport("WebKit.dll")]
    public static extern int WKPDFTerminate();

    /// <summary>
    /// All callers pass 0 for pageRenderingOptions and false for isJavaScriptEnabled. The handle
    /// written to context must later go to WKPDFCloseContext.
    /// </summary>
    [DllImport("WebKit.dll", CharSet = CharSet.Unicode)]
    public static extern int WKPDFOpenURL(string url, out IntPtr context, int pageRenderingOptions, bool isJavaScriptEnabled);

    [DllImport("WebKit.dll")]
    public static extern int WKPDFCloseContext(IntPtr context);

    [DllImport("WebKit.dll")]
    public static extern int WKPDFSetOptions(int options, IntPtr context);

    [DllImport("WebKit.dll")]
    public static extern int WKPDFSaveToPDFCreactiveX(IntPtr pdfControl, IntPtr context);

    [DllImport("WebKit.dll", CharSet = CharSet.Unicode)]
    public static extern int WKPDFSaveToFile(string fileName, IntPtr context);

    [DllImport("WebKit.dll", CharSet = CharSet.Unicode)]
    public static extern int WKPDFSaveToXAMLFile(string fileName, IntPtr context);

    /// <summary>
    /// stream is a raw IStream COM pointer, such as the one Marshal.GetComInterfaceForObject
    /// returns over COMIStreamImpl.
    /// </summary>
    [DllImport("WebKit.dll")]
    public static extern int WKPDFSaveToStream(IntPtr stream, IntPtr context);

    [DllImport("WebKit.dll")]
    public static extern int WKPDFSaveToXAMLStream(IntPtr stream, IntPtr context);
}
