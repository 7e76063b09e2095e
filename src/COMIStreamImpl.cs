/*
 * Adapts a .NET Stream to the COM IStream interface so that native code can read, write and seek
 * it through a COM pointer. Read, Write, Seek and Commit forward to the wrapped stream. CopyTo
 * reads one block and hands it to another IStream's Write. LockRegion, UnlockRegion, Revert and
 * SetSize do nothing, Clone returns null and Stat returns an empty STATSTG. Exceptions from the
 * wrapped stream are caught, so a failed read reports zero bytes and a failed write leaves
 * pcbWritten unwritten.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace WebKitPDFTester.Net.Worker
{
    class COMIStreamImpl : System.Runtime.InteropServices.ComTypes.IStream
    {
        /// <summary>
        /// Null after Detach or when the parameterless constructor is used. This class never closes
        /// the stream, so its creator must close it.
        /// </summary>
        private Stream strm;

        public COMIStreamImpl()
        {
        }

        public COMIStreamImpl(Stream _strm)
        {
            strm = _strm;
        }

        /// <summary>
        /// Hands the wrapped stream back to the caller and clears the field, so later calls on this
        /// object no longer reach it.
        /// </summary>
        public Stream Detach()
        {
            Stream tmp = strm;

            strm = null;
            return tmp;
        }

        /// <summary>
        /// Only drops the reference; the stream is neither flushed nor closed here.
        /// </summary>
        ~COMIStreamImpl()
        {
            strm = null;
        }

        public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
        {
            ppstm = null;
        }

        public void Commit(int grfCommitFlags)
        {
            strm.Flush();
        }

        /// <summary>
        /// Reads up to cb bytes into a buffer of exactly cb bytes and reports that count through
        /// pcbRead. It then writes only that many bytes to pstm, whose Write fills pcbWritten.
        /// Example: cb = 4096 with 1000 bytes left reads 1000 and writes 1000.
        /// </summary>
        public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            Byte[] buff = new Byte[cb];
            int readBytes = 0;
            try
            {
                readBytes = strm.Read(buff, 0, (int)cb);
            }
            catch
            {
            }

            Marshal.WriteInt32(pcbRead, readBytes);
            pstm.Write(buff, readBytes, pcbWritten);
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int readBytes = 0;
            try
            {
                readBytes = strm.Read(pv, 0, cb);
            }
            catch
            {
            }

            Marshal.WriteInt32(pcbRead, readBytes);
        }

        public void Revert()
        {
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // STREAM_SEEK_SET (0) maps to Begin and STREAM_SEEK_END (2) maps to End; any other
            // value, 1 included, stays Current.
            SeekOrigin origin = SeekOrigin.Current;
            //STREAM_SEEK_SET 0x0     The file pointer is set to libMove bytes from the beginning of the file.
            //STREAM_SEEK_CUR      1
            //STREAM_SEEK_END 0x2     The file pointer is set to libMove bytes from the end of the file. Set libMove to a negative value to position the pointer back from the end of the file.
            if (dwOrigin == 0x0)
                origin = SeekOrigin.Begin;
            else
                if (dwOrigin == 0x2)
                    origin = SeekOrigin.End;
            try
            {
                // Example: on a 100-byte stream, dlibMove -10 with dwOrigin 2 gives 90, which is
                // stored in plibNewPosition. If Seek throws, nothing is stored.
                long pos = strm.Seek(dlibMove, origin);
                Marshal.WriteInt32(plibNewPosition, (int)pos);
            }
            catch
            {
            }
        }

        public void SetSize(long libNewSize)
        {
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        /// <summary>
        /// pcbWritten is set to cb only after the write returns without throwing, so it reports the
        /// whole buffer as written.
        /// </summary>
        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            try
            {
                strm.Write(pv, 0, cb);
                Marshal.WriteInt32(pcbWritten, cb);
            }
            catch
            {
            }
        }
    }
}
