/*
 * A managed control that hosts a native SysDateTimePick32 window. The constructor stores the
 * format, panel name, size and drop-down choice, then adds an inner Panel whose Text is the panel
 * name. When the parent changes, or when loadDTPicker is called, it finds the top-level window by
 * title and walks the native window tree for a window whose text equals that name. It creates the
 * picker inside that window and applies the format. Every date-part getter sends DTM_GETSYSTEMTIME
 * into the one shared syt buffer, and the Value setter fills syt and sends DTM_SETSYSTEMTIME.
 */
using System;
using System.Text;
using WinAPISpace;
using System.Windows.Forms;
using System.Drawing;

namespace Pocket_SharpMT
{
    /*
     * 控件层次结构 :
     * 
     * Panel
     * │  
     * └DateTimePicker 
     *     
     */
    public class DateTimePicker : Control
    {
        //using Win32 API from coredll.dll :
        private const int GW_CHILD = 5;   // 外层 panel, 向下寻找handle DV
        private const int GW_HWNDNEXT = 2;//内层 panel, 同level寻找

        /// <summary>
        /// Native picker handle. It stays zero until creeper finds the matching panel and creation
        /// succeeds; after that, loadDTPicker skips the search, so no further picker is created.
        /// </summary>
        private IntPtr hDTPicker = IntPtr.Zero;

        //定制内容属性 :
        private string m_strFormat;
        /// <summary>
        /// Window title passed to FindWindow in loadDTPicker to locate the top-level window where
        /// the tree walk starts.
        /// </summary>
        private string _parentForm;
        /// <summary>
        /// Becomes the inner panel's window text; isDTPickerPanel compares each visited window's
        /// text against it, and the walk acts on the first window that matches.
        /// </summary>
        private string m_strPanelName;
        private int m_nWidth, m_nHeight;
        /// <summary>
        /// Chooses the plain drop-down style or the up-down time style in getDateTimePicker.
        /// </summary>
        private Boolean m_bShowDropDown = true;
        
        /// <summary>
        /// The fields are set before InitializeComponent because it sizes the panel from m_nWidth
        /// and m_nHeight and names it from m_strPanelName.
        /// </summary>
        public DateTimePicker(string mainFormName, string panelName, string strFormat , bool bShowDropDown, int nWidth, int nHeight)
        {
            this.m_strFormat = strFormat;
            this.m_strPanelName = panelName;
            this.m_nWidth = nWidth;
            this.m_nHeight = nHeight;
            this.m_bShowDropDown = bShowDropDown;
            InitializeComponent();
            this._parentForm = mainFormName;
            this.Width = m_nWidth;
            this.Height = m_nHeight;
            // This single buffer is shared by every getter and by the Value setter, and each query
            // overwrites all of its fields.
            syt = new SystemTime(); //日期存储结构
        }

        /// <summary>
        /// Each read sends DTM_GETSYSTEMTIME again, so reading Day and then Month costs two
        /// messages, and the two values come from separate queries.
        /// </summary>
        public int Day
        {
            get
            {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Day;
            }
        }

        public int Month
        {
            get
            {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Month;
            }
        }

        /// <summary>
        /// Pads single-digit values with a zero, so 7 becomes "07" while 12 stays "12"; strMonth,
        /// strHour, strMinute and strSecond follow the same rule.
        /// </summary>
        public string strDay
        {
            get
            {
                string s = String.Format("{0}", Day);

                if (s.Length < 2)
                    s = "0" + s;

                return s;
            }

        }

        public string strMonth
        {
            get
            {
                string s = String.Format("{0}", Month);

                if( s.Length < 2)
                    s = "0" + s;

                return s;
            }
        }

        public int Year
        {
            get
            {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Year;
            }
        }

        public int Hour
        {
            get {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Hour;
            }
        }

        public int Minute
        {
            get {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Minute;
            }
        }
        public int Second
        {
            get {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.Second;
            }
        }

        public string strHour
        {
            get
            {
                string s = String.Format("{0}", Hour);

                if (s.Length < 2)
                    s = "0" + s;

                return s;
            }
        }

        public string strMinute
        {
            get
            {
                string s = String.Format("{0}", Minute);

                if (s.Length < 2)
                    s = "0" + s;

                return s;
            }
        }

        public string strSecond
        {
            get
            {
                string s = String.Format("{0}", Second);

                if (s.Length < 2)
                    s = "0" + s;

                return s;
            }
        }

        /// <summary>
        /// Refreshes syt and returns it in the ToDBString layout: four-digit year, two-digit fields
        /// and three-digit milliseconds.
        /// </summary>
        public string Date
        {
            get
            {
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_GETSYSTEMTIME, 0, syt);
                return syt.ToDBString();
            }
        }

        /// <summary>
        /// Write-only. DayOfWeek and MilliSecond are not assigned, so they keep whatever the last
        /// query left in syt before the whole buffer is sent.
        /// </summary>
        public DateTime Value
        {
            set
            {
                syt.Year = (ushort)value.Year;
                syt.Month = (ushort)value.Month;
                syt.Day = (ushort)value.Day;
                syt.Hour = (ushort)value.Hour;
                syt.Minute = (ushort)value.Minute;
                syt.Second = (ushort)value.Second;
                WinAPI.SendMessageSystemTime(hDTPicker, WinAPI.DTM_SETSYSTEMTIME, 0, syt);
            }
        }

        /// <summary>
        /// Destroys the native picker first, whether disposing is true or false, and then lets the
        /// base class release the managed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            WinAPI.DestroyWindow(hDTPicker);
            base.Dispose(disposing);
        }

        #region CODE GENERATE BY VSNET 2003 ,依据 visual designer, 几乎完全列入
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.Panel pnlDateTimePicker;
        private SystemTime syt;

        /// <summary>
        /// The panel covers the control from the origin, and adding it to Controls gives it a
        /// native window whose text is the name the tree walk looks for.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlDateTimePicker = new System.Windows.Forms.Panel();

            // 
            // Panel_dtPicker             
            //   哎 ,还是用 传进来的 parameter 决定吧
            this.pnlDateTimePicker.Size = new System.Drawing.Size(m_nWidth,m_nHeight);
            this.pnlDateTimePicker.Location = new System.Drawing.Point(0, 0);
            this.pnlDateTimePicker.Text = m_strPanelName;
            this.Controls.Add(this.pnlDateTimePicker); // 用于寻找主机

            this.ParentChanged += new System.EventHandler(this.DTPicker_ParentChanged);
        }
        #endregion

        #region 继承时钟控件和控件文字属性
        // >>>>>>>>>>>>>>>>>>>>>>>>
        private void DTPicker_ParentChanged(object sender, EventArgs e)//先继承属性
        {//parentchanged事件触发时主机DataTimeOfDay还没创建，不知道为什么,导致不能马上找到DT时钟
            // This runs every time the parent changes; once a native picker exists it is kept.
            loadDTPicker();
        }

        /// <summary>
        /// Walks the sibling chain that starts at h. For each sibling it checks the sibling itself,
        /// then its first child, and then recurses into that child. On a match it creates the
        /// picker inside the matching window and returns from the current level; the loop ends when
        /// GetWindow returns zero.
        /// </summary>
        private void creeper(IntPtr h)
        {
            IntPtr c;
            do
            {
                if (isDTPickerPanel(h))
                {
                    hDTPicker = getDateTimePicker(h);
                    return;
                }

                c = WinAPI.GetWindow(h, GW_CHILD);

                if (c != IntPtr.Zero)
                {
                    if (isDTPickerPanel(c))
                    {
                        hDTPicker = getDateTimePicker(c);
                        return;
                    }

                    creeper(c);
                }

                h = WinAPI.GetWindow(h, GW_HWNDNEXT);
            } while (h != IntPtr.Zero);
        }

        /// <summary>
        /// Reads at most 30 characters into a 32-character buffer, turns the buffer into a string
        /// with bConvert and compares it with the panel's Text using a culture-sensitive CompareTo.
        /// </summary>
        private Boolean isDTPickerPanel(IntPtr h)//hwnd : window handle.
        {
            string _pnlDTPickerName = this.pnlDateTimePicker.Text; /*控件名称*/

            char[] c = new char[32];
            WinAPI.GetWindowText(h, c, 30);//获取控件名字   
            string s1 = bConvert(c);

            if (s1.CompareTo(_pnlDTPickerName) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public so a caller can retry once the host window exists. It searches only while
        /// hDTPicker is zero and re-applies m_strFormat on every call, which replaces any format
        /// set earlier through SetFormat.
        /// </summary>
        public void loadDTPicker()
        {
            IntPtr h1 = WinAPI.FindWindow(null, _parentForm);
            if (hDTPicker == IntPtr.Zero)
                creeper(WinAPI.GetWindow(h1, GW_CHILD));
            WinAPI.SendMessageStr(hDTPicker, WinAPI.DTM_SETFORMAT, 0, m_strFormat);
        }

        /// <summary>
        /// Sends the new format straight to the picker without storing it in m_strFormat.
        /// </summary>
        public void SetFormat(String strFormat)
        {
            WinAPI.SendMessageStr(hDTPicker, WinAPI.DTM_SETFORMAT, 0, strFormat);

        }

        /// <summary>
        /// 由于有的控件的text为' ',所以自己定义个string的构造方法:
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private string bConvert(char[] c)
        {
            // Appends the entire array, including any characters after the window text, rather
            // than stopping at the first null character.
            StringBuilder sb = new StringBuilder();
            sb.Append(c);
            return sb.ToString();
        }

        // >>>>>>>>>>>>>>>>>>>>>>>>
        private IntPtr getDateTimePicker(IntPtr hwnd)
        {
            IntPtr hDateTimepicker = IntPtr.Zero;//时钟controlhandle
            byte[] b;
            Boolean flag;

            b = new Byte[8] {
                8,0,0,0,    //sizeof(INITCOMMONCONTROLSEX);
                0,1,0,0,    //如果安装了智能装置sdk时为0x100
            };
            // If initialization fails, no window is created and zero is returned, so hDTPicker
            // stays zero and a later loadDTPicker call searches again.
            flag = WinAPI.InitCommonControlsEx(b);//初始化

            if (flag)
            {
                if (m_bShowDropDown)
                {
                    // Creates the picker at the panel's origin with the control's size; hMenu and
                    // hInstance are passed as 0.
                    hDateTimepicker = WinAPI.CreateWindowEx(0, "SysDateTimePick32", "", WinAPI.WS_CHILD | WinAPI.WS_VISIBLE | WinAPI.WS_BORDER,
                                                   0, 0, m_nWidth, m_nHeight, hwnd, 0, 0, null);
                }
                else //use the up-down box instead of the drop down
                {
                    // DTS_TIMEFORMAT's value 0x9 already contains the 0x1 DTS_UPDOWN bit, so this
                    // picker shows a time with spin buttons instead of a calendar drop-down.
                    hDateTimepicker = WinAPI.CreateWindowEx(0, "SysDateTimePick32", "", WinAPI.WS_CHILD | WinAPI.WS_VISIBLE | WinAPI.WS_BORDER | WinAPI.DTS_TIMEFORMAT | WinAPI.DTS_UPDOWN,
                                                   0, 0, m_nWidth, m_nHeight, hwnd, 0, 0, null);                    
                }
                //创建
            }
            return hDateTimepicker;
        }
        #endregion
    }
}
