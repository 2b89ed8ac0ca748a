using System;
using System.Runtime.InteropServices;

namespace CynoLix
{
    /// <summary>
    /// Moves, copies, renames or deletes through shell32's SHFileOperation, silently: no
    /// confirmation, no error UI, and missing target folders are made.
    /// </summary>
    public class InteropSHFileOperation
    {
        private const ushort FOF_SILENT = 0x0004;
        private const ushort FOF_NOCONFIRMATION = 0x0010;
        private const ushort FOF_NOCONFIRMMKDIR = 0x0200;
        private const ushort FOF_NOERRORUI = 0x0400;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FO_Func wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public string pFrom;
        public string pTo;
        public FO_Func wFunc;

        /// <summary>
        /// 执行文件操作，返回0且未被中止时为true
        /// </summary>
        public bool Execute()
        {
            // Both path lists end with a double NUL, as SHFileOperation requires.
            var fileOp = new SHFILEOPSTRUCT
            {
                wFunc = wFunc,
                pFrom = pFrom + "\0\0",
                pTo = pTo + "\0\0",
                fFlags = FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOCONFIRMMKDIR | FOF_NOERRORUI,
            };
            int result = SHFileOperation(ref fileOp);
            return result == 0 && !fileOp.fAnyOperationsAborted;
        }
    }
}
