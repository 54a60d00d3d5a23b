/*
 * Declares P/Invoke entry points in coredll.dll and Commctrl.dll for finding, walking, creating
 * and messaging windows and for starting processes, together with date-time picker message and
 * style constants. Two static helpers create a SysDateTimePick32 child at a fixed 90 by 22 size.
 * One looks up its parent window by title or by class, and the other takes a parent handle
 * directly. SystemTime follows the SYSTEMTIME field order, with sequential layout, so
 * SendMessageSystemTime can pass it to the picker. It also formats itself to, and parses itself
 * from, a database text form.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinAPISpace
{

    /// <summary>
    /// Field order follows PROCESS_INFORMATION: process and thread handles first, then their ids;
    /// CreateProcess fills it.
    /// </summary>
    public class ProcessInfo
    {
        public IntPtr hProcess, hThread;
        public int ProcessId, ThreadId;
    }
    /// <summary>
    /// Managed Win32 API
    /// </summary>
    public class WinAPI
    {
        //        FORMAT_MESSAGE_FROM_SYSTEM     
        //The function should search the system message-table resource(s) for the requested message. If this flag is specified with FORMAT_MESSAGE_FROM_HMODULE or FORMAT_MESSAGE_FROM_STRING, the function ignores the hModule parameter. 
        //Windows CE:  The system message-table resource consists of a finite collection of modules and so FORMAT_MESSAGE_FROM_SYSTEM is not supported. 

        public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        /// <summary>
        /// Date-time picker messages are offsets from 0x1000, the common-control message base for
        /// this control.
        /// </summary>
        public const int DTM_SETFORMAT = 0x1032;
        public const int DTM_GETSYSTEMTIME = 0x1000 + 1;
        public const int DTM_SETSYSTEMTIME = 0x1000 + 2;
        public const int GW_CHILD = 0x0005;	//从属窗口
        public const int GW_HWNDNEXT = 0x0002;//同层级下一个窗口
        public const int WS_CHILD = 0x40000000;
        public const int WS_VISIBLE = 0x10000000;
        public const int WS_BORDER = 0x00800000;
        /// <summary>
        /// DTS_TIMEFORMAT includes this bit, so combining the two in a style has the same effect as
        /// DTS_TIMEFORMAT alone.
        /// </summary>
        public const int DTS_UPDOWN = 0x0001;
        public const int DTS_TIMEFORMAT = 0x0009;

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId,
           StringBuilder buffer, int size, IntPtr arguments);


        //Create a process and its primary thread.  The new process runs in the security context of the calling process.
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern int CreateProcess(
            string imageName, //for windows 32, ANSI character set is supported in the name of the module to be executed
            string cmdLine,
            IntPtr lpProcessAttributes,
            IntPtr lpThreadAttribuites,
            int boolInheritsHandles,
            int dwCreationFlags,
            IntPtr lpEnvironment,
            IntPtr lpCurrentDir,
            byte[] si,
            ProcessInfo pi
        );


        [DllImport("coredll.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// len limits how many characters are written into c, and the return value is the number of
        /// characters copied.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr handle, char[] c, int len);

        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr handle, char[] c, int len);// 获取类名

        /// <summary>
        /// A null argument leaves that criterion unmatched; the call returns IntPtr.Zero when no
        /// window fits.
        /// </summary>
        [DllImport("coredll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Returns IntPtr.Zero at the end of a chain, which is what ends the loop in creeper.
        /// </summary>
        [DllImport("coredll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, int wcmd);

        //将设定的窗体调置为前台,激活状态
        [DllImport("coredll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);


        /// <summary>
        /// Takes a raw 8-byte buffer rather than the LPINITCOMMONCONTROLSEX struct, and returns
        /// false on failure.
        /// </summary>
        [DllImport("Commctrl.dll")]
        public static extern bool InitCommonControlsEx(byte[] udt);

        /// <summary>
        /// Returns IntPtr.Zero on failure; hMenu is the child identifier, passed as 0 by every
        /// caller in this file.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateWindowEx(
           uint dwExStyle,
           string lpClassName,
           string lpWindowName,
           uint dwStyle,
           int x,
           int y,
           int width,
           int height,
           IntPtr hwndParent,
           int hMenu,
           int hInstance,
           string lpParam
        );

        [DllImport("coredll.dll")]
        public static extern int DestroyWindow(IntPtr hwnd);

        /// <summary>
        /// The string is marshaled as a pointer to Unicode text in lParam, which suits
        /// DTM_SETFORMAT.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
        public static extern int SendMessageStr(IntPtr _WindowHandler, int _WM_USER, int _data, string s);

        /// <summary>
        /// Passes the SystemTime object as a pointer, so the picker reads from it or writes into it
        /// depending on the message.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessageSystemTime(IntPtr _WindowHandler, int _WM_USER, int _data, SystemTime d);

        /// <summary>
        /// bFormName true matches formName against window titles; false matches it against class
        /// names. The picker is placed at the parent's origin.
        /// </summary>
        public static IntPtr getDateTimePicker(String formName, bool bFormName)
        {
            IntPtr hDateTimepicker = IntPtr.Zero;//时钟control handle
            byte[] b;
            Boolean flag;

            b = new Byte[8]{
                8,0,0,0,    //sizeof(INITCOMMONCONTROLSEX);
                0,1,0,0,    //如果安装了智能装置sdk时为0x100
            };
            flag = WinAPI.InitCommonControlsEx(b);//初始化

            if (flag)
            {
                IntPtr hwnd = IntPtr.Zero;
                if (bFormName)
                {
                    hwnd = FindWindow(null, formName);
                }
                else
                {
                    hwnd = FindWindow(formName, null);
                }

                hDateTimepicker = WinAPI.CreateWindowEx(0, "SysDateTimePick32", "", WS_CHILD | WS_VISIBLE | WS_BORDER,
                                            0, 0, 90, 22, hwnd, 0, 0, null);
                //创建
            }
            return hDateTimepicker;
        }//end getDTPicker
        /// <summary>
        /// Same creation steps as the other overload, but the caller supplies the parent handle
        /// directly.
        /// </summary>
        public static IntPtr getDateTimePicker(IntPtr hwnd)
        {
            IntPtr hDateTimepicker = IntPtr.Zero;//时钟controlhandle
            byte[] b;
            Boolean flag;

            b = new Byte[8]{
                8,0,0,0,    //sizeof(INITCOMMONCONTROLSEX);
                0,1,0,0,    //如果安装了智能装置sdk时为0x100
            };
            flag = WinAPI.InitCommonControlsEx(b);//初始化

            if (flag)
            {
                hDateTimepicker = WinAPI.CreateWindowEx(0, "SysDateTimePick32", "", WS_CHILD | WS_VISIBLE | WS_BORDER,
                                   0, 0, 90, 22, hwnd, 0, 0, null);
                //创建
            }
            return hDateTimepicker;
        }//end getDTPicker
    }//end class winAPI




    /// <summary>
    /// Two-int layout that matches the 8-byte buffer the getDateTimePicker helpers pass to
    /// InitCommonControlsEx.
    /// </summary>
    public struct LPINITCOMMONCONTROLSEX
    {
        public int dwSize;
        public int dwICC;
    }
    [StructLayout(LayoutKind.Sequential)]
    public class SystemTime
    {

        /// <summary>
        /// Eight 16-bit fields in SYSTEMTIME order; DayOfWeek sits between Month and Day.
        /// </summary>
        public UInt16 Year, Month, DayOfWeek, Day, Hour, Minute, Second, MilliSecond;
        /// <summary>
        /// Text string like YYYY-MM-DD HH:MM:SS for SQL database
        /// </summary>
        /// <returns></returns>
        public string ToDBString()
        {
            // Pads each field to a fixed width, so Hour 9 and Minute 5 appear as "09:05", and
            // MilliSecond 7 appears as "007".
            return String.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}"
                , Year, Month, Day, Hour, Minute, Second, MilliSecond);
        }
        public bool DBParse(string s1)//YYYY-MM-DD HH:MM:SS.mmm
        {
            try
            {
                // Splitting on all four separators turns the full form into seven pieces. A
                // missing millisecond part throws on s[6], and a doubled separator yields an empty
                // piece that Parse rejects.
                string[] s = s1.Split(new Char[] { '-', ' ', ':', '.' });
                // Fields are assigned one at a time, so a failure partway leaves the earlier
                // fields updated; DayOfWeek is never touched.
                Year = UInt16.Parse(s[0]);
                Month = UInt16.Parse(s[1]);
                Day = UInt16.Parse(s[2]);
                Hour = UInt16.Parse(s[3]);
                Minute = UInt16.Parse(s[4]);
                Second = UInt16.Parse(s[5]);
                MilliSecond = UInt16.Parse(s[6]);
            }
            catch (Exception e)
            {
                // Any failure is reported in a message box and turned into a false result instead
                // of an exception.
                System.Windows.Forms.MessageBox.Show(e.Message);
                return false;
            }

            return true;
        }
    }

}//end WinAPI
