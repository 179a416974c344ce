/*
 * Checks the print jobs and their layouts. Jobs run through ServerFixture.Run with a preview
 * handler that keeps the PrintDocument and returns true without showing anything, so page sizes
 * can be read off it. Layouts are called twice through PrintTypesetting_Handler: first to measure
 * on a 1×1 bitmap, then to draw on a 300 dpi one where a document unit is a pixel. Both calls must
 * give the same height.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using client_tordenex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    /// <summary>The print jobs through Process with a preview handler that returns without printing, and the layouts drawn on bitmaps.</summary>
    [Collection("server")]
    public class PrintTests
    {
        private readonly ServerFixture _server;

        public PrintTests(ServerFixture server)
        {
            _server = server;
        }

        private static JObject order()
        {
            // Json.NET accepts the single-quoted strings in these samples.
            return JObject.Parse(@"{'hotel_name':'Hotel Example','guest_name':'Alice Smith','areacode':'+44','mobile':'7700900123',
                'certificate_no':'X1234567','order_price':'300.00','discount_price':'270.00','remark':'Late arrival, quiet room please',
                'tips1':'Check-out by 12:00','tips2':'Thank you for staying with us',
                'rooms':[{'name':'101','start_date':'2026-12-13','end_date':'2026-12-15','days':2,'price':'135.00'},
                         {'name':'102','start_date':'2026-12-13','end_date':'2026-12-14','days':1,'price':'135.00'}],
                'paid':[{'type':0,'name':'Cash Pay','pay':'270.00'},{'type':1,'name':'Card Pay','pay':'100.00'}],
                'refund':[{'type':3,'name':'Card Pay','pay':'100.00'}]}");
        }

        private static JObject room_card()
        {
            return JObject.Parse(@"{'hotel_name':'Hotel Example','card_data':'0A FF 12 34 56 78','room_name':'101','owner':'Alice',
                'guest_name':'Alice','start_time':'2026-12-13 14:00','end_time':'2026-12-15 12:00','deposit_amount':'100.00',
                'tips':'Hold the card to the lock','tips1':'Keep this card','tips2':'Scan it at the door'}");
        }

        private static JObject master_card()
        {
            return JObject.Parse(@"{'hotel_name':'Hotel Example','card_data':'01 02 03 04','owner':'Staff','card_type':'2','lost':true,
                'time_periods':'08:00-20:00','end_date':'2027-01-31','remark':'Building A'}");
        }

        private static Graphics measure()
        {
            // A 1×1 bitmap is enough for the measuring pass, which only needs a Graphics in
            // document units of 1/300 inch.
            Graphics g = Graphics.FromImage(new Bitmap(1, 1));
            g.PageUnit = GraphicsUnit.Document;
            return g;
        }

        private static int dark_pixels(Bitmap page, Rectangle r)
        {
            int dark = 0;
            for (int y = r.Top; y < r.Bottom; y++)
            {
                for (int x = r.Left; x < r.Right; x++)
                {
                    // A pixel below half brightness counts as drawn.
                    if (page.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        dark++;
                    }
                }
            }
            return dark;
        }

        private PrintDocument preview(string cmd, JObject args, out bool result)
        {
            PrintDocument shown = null;
            // Returning true tells the job the page was printed; the handler is removed in finally
            // so it doesn't stay on the singleton.
            ShowPrintPreview_Handler handler = delegate(PrintDocument pd) { shown = pd; return true; };
            MessageProcess.Instance.OnShowPrintPreview += handler;
            try
            {
                _server.Run(cmd, args, out result);
            }
            finally
            {
                MessageProcess.Instance.OnShowPrintPreview -= handler;
            }
            return shown;
        }

        [Fact]
        public void x58_order_page_follows_the_measured_height()
        {
            bool result;
            PrintDocument pd = preview("print_tordenex_order_x58", order(), out result);
            int height = MessageProcess.Instance.print_tordenex_order_x58(measure(), order(), true);

            Assert.True(result);
            Assert.Equal("print_tordenex_order_x58", pd.DocumentName);
            Assert.Equal(200, pd.DefaultPageSettings.PaperSize.Width);
            // PaperSize is in hundredths of an inch and the height in 1/300 inch, hence the
            // division by 3, with 225 as the floor: a height of 900 gives 300, and one of 600
            // gives 200 and so 225. A width of 200 is two inches.
            Assert.Equal(Math.Max(height / 3, 225), pd.DefaultPageSettings.PaperSize.Height);
        }

        [Fact]
        public void x58_order_preview_shows_the_hotel_name()
        {
            bool result;
            PrintDocument pd = preview("print_tordenex_order_x58", order(), out result);
            PreviewPrintController controller = new PreviewPrintController();
            pd.PrintController = controller;
            // PreviewPrintController renders the pages to images instead of a printer, and
            // GetPreviewPageInfo reads them back.
            pd.Print();

            // The hotel name stands in the top 72 document units, 24 hundredths of an inch.
            Bitmap page = new Bitmap(controller.GetPreviewPageInfo()[0].Image);
            int dark = dark_pixels(page, new Rectangle(0, 0, page.Width, 24));
            Assert.True(dark > 20, dark + " dark pixels");
        }

        [Fact]
        public void a4_order_page_is_fixed()
        {
            bool result;
            PrintDocument pd = preview("print_tordenex_order_a4", order(), out result);

            Assert.True(result);
            Assert.Equal(827, pd.DefaultPageSettings.PaperSize.Width);
            // 827 by 1169 hundredths is A4, 8.27 by 11.69 inches, fixed whatever the measured
            // height.
            Assert.Equal(1169, pd.DefaultPageSettings.PaperSize.Height);
        }

        /// <summary>
        /// Each row gives the layout, the bitmap width in pixels at 300 dpi, and where a QR code
        /// must appear, if any. 600 is two inches, the x58 paper width, and 2480 is the A4 width.
        /// </summary>
        public static readonly object[][] layouts =
        {
            new object[] { "print_tordenex_order_x58", 600, null },
            new object[] { "print_tordenex_order_a4", 2480, null },
            new object[] { "print_tordenex_qrcode", 600, new Rectangle(164, 72, 252, 252) },
            new object[] { "print_qrmaster_room", 600, new Rectangle(174, 72, 252, 252) },
            new object[] { "print_qrmaster_master", 600, new Rectangle(174, 72, 252, 252) },
        };

        [Theory]
        [MemberData(nameof(layouts))]
        public void layout_draws_what_it_measured(string name, int width, Rectangle? qrcode)
        {
            JObject args = name.StartsWith("print_tordenex_order") ? order() : name == "print_qrmaster_master" ? master_card() : room_card();
            // CreateDelegate binds the instance method with that name on the singleton, throwing
            // ArgumentException if none fits the handler type.
            PrintTypesetting_Handler layout = (PrintTypesetting_Handler)Delegate.CreateDelegate(typeof(PrintTypesetting_Handler), MessageProcess.Instance, name);
            int height = layout(measure(), args, true);

            // 300 dpi, so that a document unit is a pixel.
            Bitmap page = new Bitmap(width, Math.Max(height, 3508));
            page.SetResolution(300, 300);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Document;
                Assert.Equal(height, layout(g, args, false));
            }

            if (qrcode != null)
            {
                Rectangle r = qrcode.Value;
                int dark = dark_pixels(page, r);
                // The square must be between a quarter and three quarters dark, neither blank nor
                // solid: for 252 by 252, that is from 15876 to 47628 pixels.
                Assert.InRange(dark, r.Width * r.Height / 4, r.Width * r.Height * 3 / 4);
                Assert.True(page.GetPixel(r.Left + 4, r.Top + 4).GetBrightness() < 0.5f); //the finder pattern's corner
            }
        }
    }
}
