// Stand-in for the PDF Creator ActiveX control's interop assemblies (ACPDFCREACTIVEX and
// AxACPDFCREACTIVEX). It keeps the PDF that WebKit.dll hands it, saves it to a file and
// shows its text lines; it opens, edits and prints nothing, and no licence key unlocks it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ACPDFCREACTIVEX
{
    public enum FileSaveOptionConstants
    {
        acFileSaveView
    }

    // The vtable slots matter: WebKit.dll calls LoadPDF as slot 5, after IUnknown, SetLicenseKey and Save.
    [ComVisible(true), Guid("5D3F8C2A-7E14-4B09-9A61-2C8E0F4B7D13"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPDFCreactiveX
    {
        void SetLicenseKey(string licenseName, string licenseKey);
        void Save(string fileName, FileSaveOptionConstants option);
        void LoadPDF([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] data, int count);
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class PDFCreactiveX : IPDFCreactiveX
    {
        private string licenseName, licenseKey;
        private byte[] pdf;

        public void SetLicenseKey(string licenseName, string licenseKey)
        {
            this.licenseName = licenseName;
            this.licenseKey = licenseKey;
        }

        public void Save(string fileName, FileSaveOptionConstants option)
        {
            File.WriteAllBytes(fileName, pdf);
        }

        public void LoadPDF(byte[] data, int count)
        {
            pdf = new byte[count];
            Array.Copy(data, pdf, count);
        }

        // The text of each "(...) Tj" of the document's uncompressed content.
        internal string[] TextLines()
        {
            if (pdf == null) return new string[0];
            MatchCollection shows = Regex.Matches(Encoding.UTF8.GetString(pdf), @"\(((?:\\.|[^\\)])*)\)\s*Tj");
            string[] lines = new string[shows.Count];
            for (int i = 0; i < lines.Length; i++)
                lines[i] = Regex.Replace(shows[i].Groups[1].Value, @"\\(.)", "$1");
            return lines;
        }
    }
}

namespace AxACPDFCREACTIVEX
{
    // Mono's AxHost can't host an ActiveX control, so this host is a plain control that draws the document's text.
    public class AxPDFCreactiveX : Control, ISupportInitialize
    {
        private readonly ACPDFCREACTIVEX.PDFCreactiveX ocx = new ACPDFCREACTIVEX.PDFCreactiveX();

        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void SetLicenseKey(string licenseName, string licenseKey)
        {
            ocx.SetLicenseKey(licenseName, licenseKey);
        }

        public object GetOcx()
        {
            return ocx;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            float y = 10;
            foreach (string line in ocx.TextLines())
            {
                e.Graphics.DrawString(line, Font, Brushes.Black, 10, y);
                y += Font.Height;
            }
        }
    }
}
