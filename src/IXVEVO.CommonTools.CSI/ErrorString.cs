using System.ComponentModel;

namespace IXVEVO.CommonTools.CSI
{
    public static class ErrorString
    {
        /// <summary>
        /// The system's text for a Win32 error code.
        /// </summary>
        public static string GetErrorString(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
