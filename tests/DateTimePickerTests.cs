/*
 * Each test hosts a picker on a real form, then checks the native picker through its private
 * handle and the text it shows. Host creates and loads the picker in the order it needs, and Shown
 * reads the window text back. The getDateTimePicker tests skip the control class, look a window up
 * by title, class name or handle, and expect its first child back.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using WinAPISpace;
using Xunit;

namespace Pocket_SharpMT.Tests
{
    /// <summary>
    /// The picker on real forms under X through the Windows CE stand-in in stubs/wince.
    /// </summary>
    public class DateTimePickerTests
    {
        private static Form NewForm(string title)
        {
            Form form = new Form();
            form.Text = title;
            return form;
        }

        // Hosts a picker on a shown form; loadDTPicker runs once the form's windows exist.
        private static DateTimePicker Host(Form form, string mainFormName, string format, bool bShowDropDown)
        {
            DateTimePicker dtp = new DateTimePicker(mainFormName, "pnlPicker", format, bShowDropDown, 120, 24);
            form.Controls.Add(dtp);
            // Show and then DoEvents make the form's window exist, so the window titled
            // mainFormName is there when loadDTPicker searches for it.
            form.Show();
            Application.DoEvents();
            dtp.loadDTPicker();
            return dtp;
        }

        private static IntPtr Handle(DateTimePicker dtp)
        {
            // Reads the private field hDTPicker by reflection, so renaming that field breaks every
            // test using this helper; zero means no native picker was made.
            return (IntPtr)typeof(DateTimePicker).GetField("hDTPicker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dtp);
        }

        private static string Shown(IntPtr h)
        {
            char[] c = new char[64];
            // GetWindowText returns the count it copied, so only those characters form the string;
            // longer text is cut to the 64-char buffer.
            int n = WinAPI.GetWindowText(h, c, c.Length);
            return new string(c, 0, n);
        }

        [Fact]
        public void PickerInItsPanelHoldsTheValueSet()
        {
            using (Form form = NewForm("Picker Form"))
            {
                DateTimePicker dtp = Host(form, "Picker Form", "yyyy-MM-dd", true);
                Assert.NotEqual(IntPtr.Zero, Handle(dtp));

                dtp.Value = new DateTime(2024, 3, 7, 9, 5, 0);

                // "yyyy-MM-dd" hides the time, yet the fields and Date below still carry 9:05:00.
                Assert.Equal("2024-03-07", Shown(Handle(dtp)));
                Assert.Equal(new int[] { 2024, 3, 7, 9, 5, 0 }, new int[] { dtp.Year, dtp.Month, dtp.Day, dtp.Hour, dtp.Minute, dtp.Second });
                // The str properties pad to two digits: month 3 gives "03" and minute 5 gives
                // "05".
                Assert.Equal("03 07 09 05 00", String.Join(" ", dtp.strMonth, dtp.strDay, dtp.strHour, dtp.strMinute, dtp.strSecond));
                // Date uses its own layout with milliseconds, whatever the display format; here
                // ".000".
                Assert.Equal("2024-03-07 09:05:00.000", dtp.Date);

                // A second parent keeps the one native picker and its value.
                IntPtr h = Handle(dtp);
                Panel other = new Panel();
                form.Controls.Add(other);
                other.Controls.Add(dtp);
                Application.DoEvents();
                Assert.Equal(h, Handle(dtp));
                Assert.Equal("2024-03-07 09:05:00.000", dtp.Date);
            }
        }

        [Fact]
        public void SetFormatChangesWhatThePickerShows()
        {
            using (Form form = NewForm("Format Form"))
            {
                DateTimePicker dtp = Host(form, "Format Form", "M/d/yyyy", true);
                dtp.Value = new DateTime(2024, 12, 25, 18, 30, 15);
                Assert.Equal("12/25/2024", Shown(Handle(dtp)));

                // Quoted text is shown literally, so 18:30:15 reads "at 18:30:15" and the date is
                // gone.
                dtp.SetFormat("'at' HH:mm:ss");
                Assert.Equal("at 18:30:15", Shown(Handle(dtp)));
            }
        }

        [Fact]
        public void UpDownPickerWithoutFormatShowsTheTime()
        {
            using (Form form = NewForm("Time Form"))
            {
                DateTimePicker dtp = Host(form, "Time Form", null, false);
                dtp.Value = new DateTime(2024, 3, 7, 21, 5, 9);
                // With no format and no drop-down, 21:05:09 shows as the 12-hour "9:05:09 PM".
                Assert.Equal("9:05:09 PM", Shown(Handle(dtp)));
            }
        }

        [Fact]
        public void DisposeTakesThePickerAway()
        {
            using (Form form = NewForm("Dispose Form"))
            {
                DateTimePicker dtp = Host(form, "Dispose Form", "yyyy", true);
                IntPtr h = Handle(dtp);
                Assert.Equal(1, WinAPI.SendMessageStr(h, WinAPI.DTM_SETFORMAT, 0, "yy"));

                dtp.Dispose();

                // The same handle that accepted DTM_SETFORMAT with 1 now answers 0 and has no
                // text, so the native window went away with the control.
                Assert.Equal(0, WinAPI.SendMessageStr(h, WinAPI.DTM_SETFORMAT, 0, "yy"));
                Assert.Equal("", Shown(h));
            }
        }

        [Fact]
        public void TitleOfNoWindowLeavesNoPicker()
        {
            using (Form form = NewForm("Some Form"))
            {
                // The title does not match "Some Form", so no window is found and Year reads 0.
                DateTimePicker dtp = Host(form, "No Such Form", "yyyy", true);
                Assert.Equal(IntPtr.Zero, Handle(dtp));
                Assert.Equal(0, dtp.Year);
                Assert.Equal(IntPtr.Zero, WinAPI.getDateTimePicker("No Such Form", true));
            }
        }

        [Fact]
        public void GetDateTimePickerByTitle()
        {
            using (Form form = NewForm("Title Form"))
            {
                form.Show();
                Application.DoEvents();
                IntPtr h = WinAPI.getDateTimePicker("Title Form", true);
                Assert.NotEqual(IntPtr.Zero, h);
                DateTime now = DateTime.Now;
                // A picker found by title starts on today as unpadded month/day/year, e.g.
                // 3/7/2024.
                Assert.Equal(String.Format("{0}/{1}/{2}", now.Month, now.Day, now.Year), Shown(h));
            }
        }

        [Fact]
        public void GetDateTimePickerByClass()
        {
            // A plain top-level window, not a Form, so it is destroyed by hand at the end.
            IntPtr top = WinAPI.CreateWindowEx(0, "PickerHost", "Host", 0, 0, 0, 200, 100, IntPtr.Zero, 0, 0, null);
            // false makes the string a class name rather than a title.
            IntPtr h = WinAPI.getDateTimePicker("PickerHost", false);
            Assert.NotEqual(IntPtr.Zero, h);
            Assert.Equal(h, WinAPI.GetWindow(top, WinAPI.GW_CHILD));
            WinAPI.DestroyWindow(top);
        }

        [Fact]
        public void GetDateTimePickerByHandle()
        {
            using (Form form = NewForm("Handle Form"))
            {
                form.Show();
                Application.DoEvents();
                IntPtr h = WinAPI.getDateTimePicker(form.Handle);
                Assert.NotEqual(IntPtr.Zero, h);
                Assert.Equal(h, WinAPI.GetWindow(form.Handle, WinAPI.GW_CHILD));
            }
        }
    }
}
