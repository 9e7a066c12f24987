using System;
using System.Runtime.InteropServices; 

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Shows a message box on the physical console session, which lets a background service without
    /// its own desktop reach the logged-on user.
    /// </summary>
    public class MessageBoxFromService
    {
        // Sends a message to the Terminal Services client session, display the message content and captions as a message box, 
        // and optionally waits for a response from the user. 
        // Refer to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/termserv/termserv/wtssendmessage.asp
        [ DllImport( "WtsApi32.dll", SetLastError=true, CharSet=CharSet.Unicode ) ]
        private static extern bool WTSSendMessage(
            IntPtr hServer, 
            [MarshalAs( UnmanagedType.U4 )] UInt32 SessionId, 
            String pTitle,
            [MarshalAs( UnmanagedType.U4 )] int TitleLength, 
            String pMessage, 
            [MarshalAs( UnmanagedType.U4 )] int MessageLength,  
            [MarshalAs( UnmanagedType.U4 )] ButtonStyle Style, 
            [MarshalAs( UnmanagedType.U4 )] UInt32 Timeout, 
            [MarshalAs( UnmanagedType.U4 )] out int pResponse, // will be filled with a Response value 
            bool bWait);
        /// <summary>
        /// A zero handle selects the local server for WTSSendMessage.
        /// </summary>
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero; 

        // Returns the Terminal Services session identifier of the console session. 
        // The console session is the session that is currently attached to the physical console.
        // Refer to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/termserv/termserv/wtsgetactiveconsolesessionid.asp 
        [ DllImport( "kernel32.dll" ) ]
        private static extern UInt32 WTSGetActiveConsoleSessionId();

        // Specifies the set of buttons and icons to be displayed in the message box.
        // The user can perform a combination of operations on Windows XP SP1 and later. For example, the user can specify that 
        // the message box stay in the foreground and require a response by combining MB_SYSTEMMODAL and MB_ICONERROR.
        public enum ButtonStyle
        {
            // Refer to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/dataexchange/messageboxes/messagebox/usingmessageboxes.asp
            OK          = 0x00000000,
            OKCancel    = 0x00000001,
            AbortRetryIgnore            = 0x00000002,
            YesNoCancel = 0x00000003,
            YesNo       = 0x00000004,
            RetryCancel = 0x00000005
        };

        // Refer to http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/dataexchange/messageboxes/messagebox/return_values.asp
        public enum Response
        {
            /// <summary>
            /// Windows never returns this; Show uses it when WTSSendMessage fails.
            /// </summary>
            CallFailed          = 0x00000000,
            Ok                  = 0x00000001,	
            Cancel              = 0x00000002,	
            Abort               = 0x00000003,	
            Retry               = 0x00000004,	
            Ignore              = 0x00000005,	
            Yes                 = 0x00000006,
            /// <summary>
            /// Returned when the box closes because the display timeout ran out.
            /// </summary>
            Timeout             = 0x00007D00
	    };

        /// <summary>
        /// Blocks the calling thread until the user answers or 20 seconds pass. title and message
        /// must not be null.
        /// </summary>
        public static Response Show( String message, String title, ButtonStyle buttons)
        {
            // Get session ID of the interactive (visibile) user. Normally, 
            // this is the first user that is logged onto the physical console. 
            UInt32 sessionId = WTSGetActiveConsoleSessionId(); 
            // After 20 seconds the box closes and Show returns Timeout.
            UInt32 nSecondsToShow = 20;

            // Call Windows API to display message 
            int response;
            bool callResult = WTSSendMessage( 
                WTS_CURRENT_SERVER_HANDLE,  
                sessionId, 
                title, 
                title.Length * 2, // Sizes are in bytes; 2 bytes per character in Unicode 
                message, 
                message.Length * 2,  
                buttons, 
                nSecondsToShow, 
                out response, 
                true); // wait for a response

            // WTSSendMessage could not parse a message string or the handle 
            // passed is not valid. 
            Response returnValue;
            // On failure, Marshal.GetLastWin32Error holds the reason, because the import sets
            // SetLastError.
            if (callResult)
                returnValue = (Response) response;
            else
                returnValue = Response.CallFailed; 
            return returnValue; 
        }
	}
}
