/*
 * Drives a native zip library through P/Invoke: the constructor opens a native session and keeps
 * its id, the caller fills ItemList and sets the options, and Compress pushes each setting into
 * that session before calling the run function. The session id is shared by every native call and
 * is released only by Dispose(true), since the class has no finalizer, so instances belong in a
 * using block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace VALTABEX.Repository
{
    public class EasyZip : IDisposable
    {
        #region Extern Functions
        [DllImport("Dz_ez32.dll", EntryPoint = "dzipstart")]
        static extern Int16 dzipstart();

        [DllImport("Dz_ez32.dll", EntryPoint = "setzipvalue")]
        static extern Int16 setzipvalue(Int16 id, Int16 iValue, Int16 theValue);

        [DllImport("Dz_ez32.dll", EntryPoint = "setzipstring")]
        static extern Int16 setzipstring(Int16 id, Int16 iValue, string theString);

        [DllImport("Dz_ez32.dll", EntryPoint = "dzipeasy")]
        static extern Int16 dzipeasy(Int16 id);

        [DllImport("Dz_ez32.dll", EntryPoint = "dzipend")]
        static extern Int16 dzipend(Int16 id);

        #endregion

        #region Variables

        /// <summary>
        /// Stays -1 until dzipstart returns; Dispose skips dzipend for any negative id.
        /// </summary>
        private Int16 _SessionId = -1;
        private string _ZipFilePath;
        byte _CompFactor;
        private bool _disposed = false;

        #endregion

        #region Constructors

        protected EasyZip()
        {
            // The session opens before any setting is stored, so the id is valid for Compress.
            this._SessionId = dzipstart();
            this.ItemList = new List<string>();
            // Goes through the property setter, so the default is range-checked like any caller
            // value.
            CompFactor = 5;

        }

        public EasyZip(string zipPath)
            : this()
        {
            this.ZipFilePath = zipPath;
        }

        #endregion

        #region Properties

        public string ZipFilePath
        {
            get { return this._ZipFilePath; }
            set
            {
                // A relative path is resolved against the current directory at assignment time,
                // not when Compress runs.
                this._ZipFilePath = System.IO.Path.GetFullPath(value);
            }
        }

        public List<string> ItemList
        {
            get;
            private set;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Every setting is rewritten on each call, so changes made between calls take effect on
        /// the next run.
        /// </summary>
        public bool Compress()
        {
            Int16 error = 0;
            //function
            error = setzipvalue(_SessionId, (short)ZipCommand.ZIP_FUNCTION, (short)ZipFunction.ADD);
            //zipfile
            error |= setzipstring(_SessionId, (short)ZipCommand.ZIP_ZIPFILE, this.ZipFilePath);
            //itemlist
            StringBuilder fileListSB = new StringBuilder();
            // Each item is wrapped in quotes and followed by a space, so paths containing spaces
            // stay whole; ["a.txt", "b c.txt"] becomes "a.txt" "b c.txt" with a trailing space.
            foreach (string file in this.ItemList)
                fileListSB.AppendFormat("\"{0}\" ", file);
            // Removes that trailing space; an empty ItemList leaves an empty string, because the
            // length check prevents going below zero.
            if (fileListSB.Length > 0) fileListSB.Length -= 1;

            error |= setzipstring(_SessionId, (short)ZipCommand.ZIP_ITEMLIST, fileListSB.ToString());
            //recurse
            short recurseFlag = 0;
            // The native side takes a short flag, so the bool maps to 1 or 0.
            if (Recurse) recurseFlag = 1;
            error |= setzipvalue(_SessionId, (short)ZipCommand.ZIP_RECURSE, recurseFlag);
            //nodirnames
            short nodirnamesFlag = 0;
            if (NoDirNames) nodirnamesFlag = 1;
            error |= setzipvalue(_SessionId, (short)ZipCommand.ZIP_NODIRNAMES, nodirnamesFlag);
            //set compression factor
            error |= setzipvalue(_SessionId, (short)ZipCommand.ZIP_COMPFACTOR, CompFactor);

            error |= dzipeasy(_SessionId);
            
            // Success means the bitwise OR of every native return code is zero, so any call
            // returning nonzero makes the whole result false.
            return (error == 0);
        }

        public bool Recurse
        { get; set; }

        public bool NoDirNames 
        { get; set; }

        public byte CompFactor
        {
            get
            { return this._CompFactor; }
            set
            {
                // Accepts only 1 through 9; 0 and anything above 9 throw, and _CompFactor keeps
                // its old value.
                if ((value > 0) & (value <= 9))
                    _CompFactor = value;
                else
                    throw new ArgumentOutOfRangeException("Invalid value. Value must be between 0 and " + (9).ToString());

            }

        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// Members take implicit sequential values from 0, and those numbers are what reach
        /// setzipvalue and setzipstring, so inserting or reordering members changes every later
        /// code.
        /// </summary>
        public enum ZipCommand : short
        {
            ZIP_FUNCTION = 0,
            ZIP_ZIPFILE,
            ZIP_ITEMLIST,
            ZIP_DOSIFY,
            ZIP_RECURSE,
            ZIP_COMPFACTOR,
            ZIP_QUIET,
            ZIP_PFTFLAG,
            ZIP_PFTLOC,
            ZIP_FIX,
            ZIP_FIXHARDER,
            ZIP_INCLUDEVOLUME,
            ZIP_DELETEORIGINAL,
            ZIP_GROWEXISTING,
            ZIP_NODIRNAMES,
            ZIP_LF2CRLF,
            ZIP_ADDCOMMENT,
            ZIP_THECOMMENT,
            ZIP_AFTERDATE,
            ZIP_THEDATE,
            ZIP_OLDASLATEST,
            ZIP_INCFLAG,
            ZIP_INCLIST,
            ZIP_EXCFLAG,
            ZIP_EXCLIST,
            ZIP_NODIRENTRIES,
            ZIP_INCSYSHIDDEN,
            ZIP_DONTCFLAG,
            ZIP_DONTCLIST,
            ZIP_DIAGNOSTIC,
            ZIP_CRYPTFLAG,
            ZIP_CRYPTCODE,
            ZIP_MULTIVOL,
            ZIP_SUBOPTIONS,
            ZIP_EXTPROGTITLE,
            ZIP_MSGFILE,
            ZIP_NOMSGS,
            ZIP_VERINFO

        }

        /// <summary>
        /// ADD has the value 4 by position; Compress passes it as the ZIP_FUNCTION setting.
        /// </summary>
        public enum ZipFunction : short
        {
            NO_OPERATION = 0,
            FRESHEN,
            DELETE,
            UPDATE,
            ADD

        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls end the native session only once.
            if (!this._disposed)
            {
                if (disposing)
                {
                    if (this._SessionId >= 0)
                        dzipend(this._SessionId);
                }
                this._disposed = true;
            }
        }

        #endregion
    }
}
