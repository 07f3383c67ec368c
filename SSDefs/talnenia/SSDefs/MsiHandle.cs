using Microsoft.Win32.SafeHandles;

namespace talnenia.SSDefs
{
    internal class MsiHandle : SafeHandleMinusOneIsInvalid
    {
        public MsiHandle() : base(true) { }

        protected override bool ReleaseHandle()
        {
            // Release counts as successful only when MsiCloseHandle returns zero.
            return NativeMethods.MsiCloseHandle(handle) == 0;
        }

    }
}
