/*
 * Turns JSON commands into printed slips and door-card operations, and logs each command in a
 * SQLite table. One shared instance holds the database connection, two USB card-device objects and
 * the output language. Save writes a row and may raise OnShake; Process switches on msg["cmd"] to
 * a routine and returns that routine's bool. A print command pairs a layout method, run once to
 * measure and once to draw, with print_x58 or print_a4, which size the page and then print
 * silently or hand it to OnShowPrintPreview and wait. Card routines drive the USB devices or the
 * Bluetooth helper and report status keys through OnInfo. The issue and read routines also send a
 * result JObject through report on a background thread.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using Newtonsoft.Json.Linq;
using braronix;
using System.Collections.Concurrent;
using System.Data.SQLite;

/** 消息指令处理类 */

namespace client_tordenex
{
    /// <summary>
    /// The info argument is a message key such as issue_write_success or sender_read_error. The msg
    /// argument is either empty or extra detail, such as the text getErrorMsg returns for a
    /// Bluetooth status code.
    /// </summary>
    public delegate void ShowInfo_Handler(string info, string msg);               //显示信息
    /// <summary>
    /// A handler receives a PrintDocument whose paper size, margins, copies and PrintPage drawing
    /// are already set. The bool it returns becomes the return value of print_x58 or print_a4, and
    /// so of Process.
    /// </summary>
    public delegate bool ShowPrintPreview_Handler(PrintDocument pd);             //显示打印预览，返回是否已打印
    public delegate void ShakePrintPreview_Handler();                            //窗口闪动提示用户
    /// <summary>
    /// When is_prepare is true the callback only advances its running position. When it is false it
    /// also draws. The int it returns is the total height in document units, and print_x58 divides
    /// it by 3 to get the paper height.
    /// </summary>
    public delegate int PrintTypesetting_Handler(Graphics g, JObject args, bool is_prepare); //打印排版，返回排版高度
    /// <summary>
    /// Receives the string from args["cardData"]. Process builds each instance as a small delegate
    /// around the matching device's write call, so the issue routine only decides when the write
    /// happens.
    /// </summary>
    public delegate void IssueRFCard_Handler(string cardData);                   //向卡机写入门卡数据

    /// <summary>
    /// Only Instance can create an object, because the constructor is private. Every caller
    /// therefore shares one database connection, one pair of device objects, one Language value and
    /// one set of event subscribers.
    /// </summary>
    class MessageProcess
    {
        /** 处理程序会抛出的几种事件定义 */
        public event ShowInfo_Handler OnInfo; //显示信息
        /// <summary>
        /// Raised by print_x58 and print_a4 with the prepared document unless the job prints
        /// silently. With no subscriber, those methods return false and nothing is printed.
        /// </summary>
        public event ShowPrintPreview_Handler OnShowPrintPreview; //显示打印预览
        /// <summary>
        /// Raised at the end of Save after the row is inserted. It is skipped when args is an
        /// object whose preview is false.
        /// </summary>
        public event ShakePrintPreview_Handler OnShake; //显示在托盘区窗口闪动提示用户

        /// <summary>
        /// Set on the first read of Instance and returned on every later read. Nothing shown here
        /// resets it.
        /// </summary>
        private static MessageProcess _instance;
        /// <summary>
        /// Opened in the constructor and kept open for the object's lifetime. Save and Clear both
        /// run their SQL on this one connection.
        /// </summary>
        private SQLiteConnection _conn;                 

        private IEV957M1.IEV957M1CLSClass _t57m1;       //T57M1卡机对象
        private IEQRM1.IEQRM1CLSClass _qrm1;            //QRM1卡机对象
        /// <summary>
        /// Written only through the UserIdentity setter and read only by Save. A null value is
        /// stored as an empty string because the column is NOT NULL.
        /// </summary>
        private string _user_identity;
        /// <summary>
        /// Set to false in the constructor. Only the silent-print branch of print_x58 reads it.
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// Applied through Lang.SetLang at the start of each Process call. A change takes effect on
        /// the next command, and every Lang.GetString label and int.Parse position in the layouts
        /// then follows it.
        /// </summary>
        public string Language;                          //输出语言文化

        /// <summary>
        /// The singleton is lazy and not locked, so first access from two threads at once could
        /// build two instances, each opening the database and both encoders.
        /// </summary>
        public static MessageProcess Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessageProcess();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Write-only property. The stored value is attached to each row that Save inserts
        /// afterwards, so it should be set before commands are saved.
        /// </summary>
        public string UserIdentity {
            set{
                _user_identity = value;
            }
        }

        private MessageProcess()
        {
            // On first run, this creates the database file and the msg table. The existence check
            // runs only once, so a file that exists but has no table is not repaired.
            if (!System.IO.File.Exists(Common.FILE_SQLLITE))
            {
                SQLiteConnection.CreateFile(Common.FILE_SQLLITE);
                // Both branches open the same file with the same connection string. Only the
                // first-run branch also creates the table.
                _conn = new SQLiteConnection(string.Format("Data Source={0};Version=3;", Common.FILE_SQLLITE));
                _conn.Open();
                // Save fills user_identity, cmd and args and always leaves info as an empty
                // string. The status and addtime columns take their defaults, so a new row starts
                // with status 0 and the local insert time.
                string sql = "create table msg ([id] integer PRIMARY KEY autoincrement NOT NULL,[user_identity] varchar(50) NOT NULL, [cmd] varchar(20) NOT NULL, [args] varchar(5000) NOT NULL DEFAULT '', [info] varchar(50) NOT NULL DEFAULT '', [status] int NOT NULL DEFAULT 0, [addtime] TimeStamp NOT NULL DEFAULT (datetime('now','localtime')))";
                SQLiteCommand command = new SQLiteCommand(sql, _conn);
                command.ExecuteNonQuery();
            }
            else
            {
                _conn = new SQLiteConnection(string.Format("Data Source={0};Version=3;", Common.FILE_SQLLITE));
                _conn.Open();
            }
            // The device objects are created once here and kept. Each card routine opens and
            // closes the USB link within one call instead of holding it open between commands.
            _t57m1 = new IEV957M1.IEV957M1CLSClass();
            _qrm1 = new IEQRM1.IEQRM1CLSClass();
            _cancel = false;
        }

        /// <summary>
        /// Logs each command with its serialized args and status 0. OnShake fires unless args sets
        /// preview to false, so silent prints raise no alert.
        /// </summary>
        public void Save(JObject msg)
        {
            // The values are bound as parameters, so quotes or other SQL characters in cmd or args
            // are stored as text. Status is left to its default of 0, which is the state that
            // Clear later changes to 3.
            string sql = "insert into msg (user_identity, cmd, args, info) values (@user_identity, @cmd, @args, '')";
            SQLiteCommand command = new SQLiteCommand(sql, _conn);
            command.Parameters.AddWithValue("@user_identity", _user_identity ?? "");
            // msg["cmd"] must be present: a missing key yields null and ToString throws before the
            // insert runs.
            command.Parameters.AddWithValue("@cmd", msg["cmd"].ToString());
            // args is stored as its JSON text whatever its shape. An array, a string or a missing
            // args are all written, and a missing one serializes as null.
            command.Parameters.AddWithValue("@args", Newtonsoft.Json.JsonConvert.SerializeObject(msg["args"]));
            command.ExecuteNonQuery();
            command.Dispose();
            // The preview check applies only when args is an object. For any other args shape,
            // OnShake fires.
            if (msg["args"] is JObject)
            {
                JObject args = (JObject)msg["args"];
                // The bool cast throws if preview holds a value that cannot convert to a boolean.
                // In that case the row is already inserted but OnShake is not raised.
                if (args.Property("preview") != null && !(bool)args["preview"]) //特别处理预览方案，如果指定了特殊的预览参数的话，处理静默打印
                {
                    return;
                }
            }
            if (OnShake != null)
            {
                OnShake();
            }
        }

        public void Clear()
        {
            // Marks every pending (status 0) row as status 3; rows already at another status are
            // left as they are.
            string sql = string.Format("update msg set status={0} where status=0", 3);
            SQLiteCommand command = new SQLiteCommand(sql, _conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs msg["cmd"] on msg["args"] in the output language; a cmd is the name of its job's
        /// method. Any other cmd returns false.
        /// </summary>
        public bool Process(JObject msg)
        {
            // The language is set before anything else, so every label looked up while running
            // this command, in layouts and in OnInfo keys alike, uses Language.
            Lang.SetLang(Language);
            // A missing cmd throws here. Process does not catch exceptions, so a throw from any
            // routine below reaches the caller instead of becoming false.
            string cmd = msg["cmd"].ToString();
            // The as cast yields null when args is missing or is not an object. The print routines
            // then throw on their first args access, while clear_rfcard_t57m1 and
            // clear_rfcard_qrm1 ignore args.
            JObject args = msg["args"] as JObject;
            switch (cmd)
            {
                // For print commands the cmd string is also passed on as the print job's
                // DocumentName.
                case "print_tordenex_order_x58":
                    return print_x58(print_tordenex_order_x58, args, cmd);
                case "print_tordenex_qrcode":
                    return print_x58(print_tordenex_qrcode, args, cmd);
                case "print_qrmaster_room":
                    return print_x58(print_qrmaster_room, args, cmd);
                case "print_qrmaster_master":
                    return print_x58(print_qrmaster_master, args, cmd);
                case "print_tordenex_order_a4":
                    return print_a4(print_tordenex_order_a4, args, cmd);
                case "issue_rfcard_t57m1":
                    // The delegate wraps the device's write method. issue_rfcard_t57m1 can then do
                    // its own read, write and read-back sequence, with the write as one step.
                    return issue_rfcard_t57m1(delegate(string cardData) { _t57m1.get_WriteCard57M1(cardData); }, args);
                case "issue_rfcard_qrm1":
                    return issue_rfcard_qrm1(delegate(string cardData) { _qrm1.get_WriteCardQRM1(cardData); }, args);
                // The Bluetooth commands go through the shared BluetoothComHelp instance and take
                // their device address from args["mac"].
                case "issue_bluetooth_card":
                    return issue_bluetooth_card(args);
                case "read_btcard":
                    return read_btcard(args);
                case "clear_btcard":
                    return clear_btcard(args);
                case "read_rfcard_t57m1":
                    return read_rfcard_t57m1(args);
                case "clear_rfcard_t57m1":
                    return clear_rfcard_t57m1();
                case "read_rfcard_qrm1":
                    return read_rfcard_qrm1(args);
                case "clear_rfcard_qrm1":
                    return clear_rfcard_qrm1();
                // An unknown cmd returns false without raising OnInfo or touching any device.
                default:
                    return false;
            }
        }

        // The page is drawn on a 300-dpi image, a document unit a pixel, and the image is
        // printed: under Mono, text drawn straight on the printer or the preview at
        // GraphicsUnit.Document is lost or misplaced.
        private void draw_page(PrintTypesetting_Handler typesetting, JObject args, PaperSize paper, Graphics g)
        {
            // An A4 page is some 35 MB, so the image is freed once it is printed.
            using (Bitmap page = new Bitmap(paper.Width * 3, paper.Height * 3))
            {
                // Paper sizes are in hundredths of an inch, and the image is three times larger at
                // 300 dpi, so one pixel equals one document unit of 1/300 inch. For example, the
                // 200-wide slip becomes 600 pixels, exactly the x58 layout width.
                page.SetResolution(300, 300);
                using (Graphics pageGraphics = Graphics.FromImage(page))
                {
                    pageGraphics.PageUnit = GraphicsUnit.Document;
                    // This is the drawing pass, so is_prepare is false. The callback gets the same
                    // args object it was measured with.
                    typesetting(pageGraphics, args, false);
                }
                g.PageUnit = GraphicsUnit.Document;
                // In document units, page.Width pixels cover paper.Width hundredths of an inch.
                // The image therefore fills the page from its corner without further scaling.
                g.DrawImage(page, 0, 0, page.Width, page.Height);
            }
        }

        //默认原始的X58打印机打印排版函数
        public bool print_x58(PrintTypesetting_Handler typesetting, JObject args, string print_name)
        {                        
            PrintDocument pd = new PrintDocument();
            pd.DocumentName = print_name; //打印作业的名字
            // A 1×1 bitmap is enough to get a Graphics for the measuring pass, because
            // MeasureString does not depend on the bitmap's size. Setting document units makes
            // measured heights match those in the drawing pass.
            Bitmap measureImage = new Bitmap(1, 1);
            Graphics measureGraphics = Graphics.FromImage(measureImage);
            measureGraphics.PageUnit = GraphicsUnit.Document;

            // The layout callback runs twice: once here with is_prepare true to measure total
            // height without drawing, then again in PrintPage to draw. The returned height is
            // divided by 3 to get paper hundredths of an inch, e.g. a returned 900 gives a
            // 300-high page.
            int page_height = typesetting(measureGraphics, args, true) / 3; //3:1 的纸张比例
            measureGraphics.Dispose();
            measureImage.Dispose();
            // Width is fixed at 200 hundredths of an inch and height never drops below 225, so a
            // short receipt still gets a full-size slip.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Custum", 200, page_height >= 225 ? page_height : 225); 
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            // With zero margins and OriginAtMargins, the graphics origin is the corner of the
            // sheet, so layout x and y of 0 fall on the paper edge.
            pd.OriginAtMargins = true;
            pd.DefaultPageSettings.Landscape = false;

            // The handler draws one page and leaves HasMorePages false. Content below the page
            // height is not carried onto a second page, which is why the height is measured first.
            pd.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                draw_page(typesetting, args, pd.DefaultPageSettings.PaperSize, e.Graphics);
            };	//最终使用这个引擎：PrintDocument类是。NET 框架中加载和配置某个特定打印机的引擎，使用实例进行实际打印

            if (args.Property("copies") != null)
            {
                // Convert.ToInt16 throws if "copies" holds text that is not a number or a value
                // above 32767.
                pd.PrinterSettings.Copies = Convert.ToInt16(args["copies"]);
            }

            // When "preview" is present and false, the job prints silently with no preview. A set
            // _cancel flag makes that silent print return false without printing.
            if (args.Property("preview") != null && !(bool)args["preview"])
            {
                // This check is only reached when preview is present and false. Jobs that go
                // through OnShowPrintPreview ignore _cancel.
                if (_cancel)
                {
                    return false;
                }
                else
                {
                    // The job goes to the printer in pd.PrinterSettings. Nothing here chooses a
                    // printer, so that is the default printer for the copies set above.
                    pd.Print();
                    return true;
                }
            }
            if (OnShowPrintPreview != null)
            {
                // The preview handler is started through BeginInvoke and then waited on with
                // EndInvoke, so this call blocks until the preview returns its bool result.
                IAsyncResult ar = OnShowPrintPreview.BeginInvoke(pd, null, null);//异步处理，不进入死锁
                return OnShowPrintPreview.EndInvoke(ar);//阻塞等待，直到预览确认
            }
            // Without a preview subscriber, a job that is not silent is neither shown nor printed,
            // and the command reports false.
            return false;
        }
      //默认原始的A4打印机打印排版函数
        public bool print_a4(PrintTypesetting_Handler typesetting, JObject args, string print_name)
        {                        
            PrintDocument pd = new PrintDocument();
            pd.DocumentName = print_name; //打印作业的名字
            // The same one-pixel measuring Graphics as in print_x58 is used here, so the A4
            // layout's MeasureString calls see document units in both passes.
            Bitmap measureImage = new Bitmap(1, 1);
            Graphics measureGraphics = Graphics.FromImage(measureImage);
            measureGraphics.PageUnit = GraphicsUnit.Document;

            // The measured height is not used: the A4 page size below is fixed at 827 by
            // 1169 hundredths of an inch whatever the content length. The measuring pass still
            // runs and still needs every args key the layout reads.
            typesetting(measureGraphics, args, true);
            measureGraphics.Dispose();
            measureImage.Dispose();
            // 827 by 1169 hundredths of an inch is 8.27 by 11.69 inches, the A4 sheet. draw_page
            // turns this into a 2481 by 3507 image, which holds the 2480-wide layout and its
            // footer at y 3150.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Custum", 827, 1169);
            pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            pd.OriginAtMargins = true;
            pd.DefaultPageSettings.Landscape = false;

            // The PrintPage handler is the same as in print_x58. A4 output is also drawn as one
            // image onto one page.
            pd.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                draw_page(typesetting, args, pd.DefaultPageSettings.PaperSize, e.Graphics);
            };	//最终使用这个引擎：PrintDocument类是。NET 框架中加载和配置某个特定打印机的引擎，使用实例进行实际打印
            
            // Copies are read from args the same way as in print_x58, with the same
            // Convert.ToInt16 limits.
            if (args.Property("copies") != null)
            {
                pd.PrinterSettings.Copies = Convert.ToInt16(args["copies"]);
            }

            // Unlike print_x58, silent A4 printing does not check _cancel.
            if (args.Property("preview") != null && !(bool)args["preview"])
            {
                // Silent A4 jobs print as soon as preview is false, and return true once Print
                // returns.
                pd.Print();
                return true;
            }
            // As with the slip printer, the preview handler's bool becomes the result, and this
            // call waits for it.
            if (OnShowPrintPreview != null)
            {
                IAsyncResult ar = OnShowPrintPreview.BeginInvoke(pd, null, null);//异步处理，不进入死锁
                return OnShowPrintPreview.EndInvoke(ar);//阻塞等待，直到预览确认
            }
            return false;
        }

        /// <summary>
        /// Layout for the narrow receipt, 600 document units wide. When is_prepare is true it only
        /// advances start and returns it, which the caller uses as the page height. Each block must
        /// advance start by the same amount in both passes, or the measured page will not fit the
        /// drawing.
        /// </summary>
        public int print_tordenex_order_x58(Graphics g, JObject args, bool is_prepare)
        {
            // 600 document units is 2 inches at 300 per inch, the same width as the 200-hundredths
            // slip print_x58 sets.
            int width = 600;
            int start = 0;
            int height = 0;

            StringFormat format_center = new StringFormat();
            format_center.Alignment = StringAlignment.Center;
            format_center.LineAlignment = StringAlignment.Center;

            // format_left keeps the default near alignment on both axes. MeasureTrailingSpaces
            // only makes trailing spaces count when text is measured or placed.
            StringFormat format_left = new StringFormat();
            format_left.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            StringFormat format_right = new StringFormat();
            format_right.Alignment = StringAlignment.Far;
            format_right.LineAlignment = StringAlignment.Center;


            StringFormat format_left_center = new StringFormat();
            format_left_center.Alignment = StringAlignment.Near;
            format_left_center.LineAlignment = StringAlignment.Center;


            Font font8b = new Font("微软雅黑", 8, FontStyle.Bold);
            Font font6 = new Font("微软雅黑", 6.5f, FontStyle.Regular);


            // Dash pattern values are multiples of the pen width, so with a 0.5 width each dash
            // and gap is 2 units long.
            Pen pen = new Pen(Brushes.Black, 0.5f);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
            pen.DashPattern = new float[] { 4, 4 };
            

            //hotel center
            height = 72;
            // hotel_name is centered in a fixed 72-unit band. It is not measured, so a long name
            // is wrapped or clipped to the band instead of making the page taller.
            if (!is_prepare)
            {
                g.DrawString(args["hotel_name"].ToString(), font8b, Brushes.Black, new Rectangle(0, start, width, height), format_center);
            }
            start += height;

            //user info
            height = 48;
            // The label string is built outside the is_prepare check. A missing guest_name
            // therefore throws during measuring, before a preview or print starts.
            string guest_name = string.Format("{0}: {1}", Lang.GetString("print_tordenex_order_guest_name"), args["guest_name"].ToString());
            if (!is_prepare)
            {
                g.DrawString(guest_name, font6, Brushes.Black, new Rectangle(0, start, width, height), format_left);
            }
            start += height;

            height = 48;
            // areacode and mobile are joined with a single space after the label. Both keys must
            // be present, for the same reason as guest_name.
            string mobile = string.Format("{0}: {1} {2}", Lang.GetString("print_tordenex_order_mobile"), args["areacode"].ToString(), args["mobile"].ToString());
            if (!is_prepare)
            {
                g.DrawString(mobile, font6, Brushes.Black, new Rectangle(0, start, width, height), format_left);
            }
            start += height;

            height = 48;
            string certificate_no = string.Format("{0}: {1}", Lang.GetString("print_tordenex_order_certificate_no"), args["certificate_no"].ToString());
            if (!is_prepare)
            {
                g.DrawString(certificate_no, font6, Brushes.Black, new Rectangle(0, start, width, height), format_left);
            }
            start += height;
            
            
            //line
            start += 6;
            // Each dotted separator takes 12 units: 6 of space, the line, then 6 more before the
            // next block.
            if (!is_prepare)
            {
                g.DrawLine(pen, 0, start, width, start);
            }
            start += 6;

            //room info
            height = 54;
            // The four header columns span x 0–130, 130–300, 300–430 and 430–570. Every room row
            // below reuses them, so values line up under their headings.
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_room_name"), font6, Brushes.Black, new RectangleF(0, start, 130, height), format_left_center);
                g.DrawString(Lang.GetString("print_tordenex_order_room_date"), font6, Brushes.Black, new RectangleF(130, start, 170, height), format_center);
                g.DrawString(Lang.GetString("print_tordenex_order_room_night"), font6, Brushes.Black, new RectangleF(300, start, 130, height), format_center);
                g.DrawString(Lang.GetString("print_tordenex_order_room_price"), font6, Brushes.Black, new RectangleF(430, start, 140, height), format_center);
            }
            start += height;


            // Each room row is 80 units high plus a 6-unit gap. args["rooms"], "paid" and "refund"
            // must be present and enumerable, or the loops throw.
            foreach (JToken item in args["rooms"])
            {
                height = 80;
                if (!is_prepare)
                {
                    g.DrawString("[" + item["name"].ToString() + "]", font6, Brushes.Black, new RectangleF(0, start, 130, height), format_left_center);
                    // Substring(5) drops the first five characters of each date, e.g. "2024-05-01"
                    // becomes "05-01". A date shorter than five characters throws.
                    g.DrawString(item["start_date"].ToString().Substring(5) + "\r\n" + item["end_date"].ToString().Substring(5), font6, Brushes.Black, new RectangleF(130, start, 170, height), format_center);
                    // days is followed by the localized night unit, for example "2" followed by
                    // the unit string.
                    g.DrawString(item["days"].ToString() + Lang.GetString("print_tordenex_order_night_unit"), font6, Brushes.Black, new RectangleF(300, start, 130, height), format_center);
                    g.DrawString(item["price"].ToString(), font6, Brushes.Black, new RectangleF(430, start, 140, height), format_center);
                }
                // Each room adds 86 units, so two rooms add 172 to the measured height.
                start += height+6;
            }

            //line
            if (!is_prepare)
            {
                // Unlike the other separators, this line is drawn right at start with no gap above
                // it, and 18 units follow it.
                g.DrawLine(pen, 0, start, width, start);
            }
            start += 18;


            //money
            height = 42;
            // The amount rows draw the label at a point, so it is not clipped. The value is
            // right-aligned in a rectangle ending 40 units before the right edge.
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_order_price"), font6, Brushes.Black, 0, start, format_left);
                g.DrawString(args["order_price"].ToString(), font6, Brushes.Black, new Rectangle(0, start, width - 40, height), format_right);
            }
            start += height;
            

            height = 42;
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_discount_price"), font6, Brushes.Black, 0, start, format_left);
                g.DrawString(args["discount_price"].ToString(), font6, Brushes.Black, new Rectangle(0, start, width - 40, height), format_right);
            }
            start += height;
            

            height = 42;
            if (!is_prepare)
            {
                // This row holds only the paid heading. Each payment that follows adds its own
                // 42-unit row.
                g.DrawString(Lang.GetString("print_tordenex_order_paid"), font6, Brushes.Black, 0, start, format_left);
            }
            start += height;
            

            foreach (JToken item in args["paid"])
            {
                height = 42;
                if (!is_prepare)
                {
                    // The payment label key is built from item["type"], so every type value needs
                    // a matching print_tordenex_order_pay_item_ resource string.
                    string pay_item = string.Format("{0}({1})", Lang.GetString("print_tordenex_order_pay_item_" + item["type"].ToString()),item["name"].ToString());
                    g.DrawString(pay_item, font6, Brushes.Black, 0, start, format_left);
                    g.DrawString(item["pay"].ToString(), font6, Brushes.Black, new Rectangle(0, start, width - 40, height), format_right);
                }
                start += height;
            }

            // Refund rows use the same label lookup, placement and 42-unit height as payments. An
            // empty refund array adds nothing.
            foreach (JToken item in args["refund"])
            {
                height = 42;
                if (!is_prepare)
                {
                    string pay_item = string.Format("{0}({1})", Lang.GetString("print_tordenex_order_pay_item_" + item["type"].ToString()), item["name"].ToString());
                    g.DrawString(pay_item, font6, Brushes.Black, 0, start, format_left);
                    g.DrawString(item["pay"].ToString(), font6, Brushes.Black, new Rectangle(0, start, width - 40, height), format_right);
                }
                start += height;
            }

            //line
            start += 6;
            if (!is_prepare)
            {
                g.DrawLine(pen, 0, start, width, start);
            }
            start += 12;


            //footer
            string remark = string.Format("{0}: {1}", Lang.GetString("print_tordenex_order_remark"), args["remark"].ToString());
            // Remark, tips1 and tips2 are each drawn from a single point without measuring. A long
            // text can overrun its fixed 42-, 42- or 36-unit slot.
            if (!is_prepare)
            {
                g.DrawString(remark, font6, Brushes.Black, 0, start, format_left);
            }
            start += 42;

            if (!is_prepare)
            {
                g.DrawString(args["tips1"].ToString(), font6, Brushes.Black, 0, start, format_left);
            }
            start += 42;

            if (!is_prepare)
            {
                g.DrawString(args["tips2"].ToString(), font6, Brushes.Black, 0, start, format_left);
            }
            start += 36;
            
            // Note: the final height is written to the console.
            Console.WriteLine(start);


            // With one room, one payment and no refund, start ends at 564 + 86 + 42 = 692, and
            // print_x58 sets a 230-high page (692 / 3). An order with no rooms or payments ends at
            // 564, and its 188 is raised to the 225 minimum.
            return start;
        }

        /// <summary>
        /// A4 layout in document units (1/300 inch), 2480 wide, with a 200-unit margin on each
        /// side. The returned height is not used for paper size by print_a4.
        /// </summary>
        public int print_tordenex_order_a4(Graphics g, JObject args, bool is_prepare)
        {
            // 2480 units at 300 per inch is about 8.27 inches, the A4 width print_a4 sets. Most
            // content sits between x 200 and 2280.
            int width = 2480;
            // The first 180 units are left blank as the top margin.
            int start = 180;
            int height = 0;

            StringFormat format_center = new StringFormat();
            format_center.Alignment = StringAlignment.Center;
            format_center.LineAlignment = StringAlignment.Center;

            StringFormat format_left = new StringFormat();
            format_left.Alignment = StringAlignment.Near;
            format_left.LineAlignment = StringAlignment.Near;

            StringFormat format_right = new StringFormat();
            format_right.Alignment = StringAlignment.Far;
            format_right.LineAlignment = StringAlignment.Near;


            Font font15 = new Font("微软雅黑", 15, FontStyle.Regular);
            Font font12 = new Font("微软雅黑", 12, FontStyle.Regular);
            Font font10 = new Font("微软雅黑", 10.5f, FontStyle.Regular);


            // This 3-unit pen is used both for the full-width rules and for the table cell
            // borders.
            Pen pen = new Pen(Color.FromArgb(196, 211, 212), 3);

            // value_b, the lighter brush, draws labels and payment lines. title_b, the darker one,
            // draws headings and most values.
            Brush title_b = new SolidBrush(Color.FromArgb(30, 38, 41));
            Brush value_b = new SolidBrush(Color.FromArgb(79, 100, 106));


            //hotel center
            height = 96;
            if (!is_prepare)
            {
                g.DrawString(args["hotel_name"].ToString(), font15, title_b, new Rectangle(0, start, width, height), format_center);
            }
            // The title band is 96 high, with 112 units of space after it.
            start += height+112;

            //user info
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_userinfo"), font12, title_b, 200, start, format_left);
            }
            start += 108;

            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_guestname"), font10, value_b, 200, start, format_left);
                // Several x positions come from language resources parsed with int.Parse, so each
                // language can place values after labels of different width. A missing or
                // non-numeric resource throws here.
                g.DrawString(args["guest_name"].ToString(), font10, title_b, int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_guestname")), start, format_left);

                g.DrawString(Lang.GetString("print_tordenex_order_a4_mobile"), font10, value_b, int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_mobile")), start, format_left);
                // The mobile and certificate values use fixed x positions, 1030 and 1830, while
                // their labels come from resources. Only the label placement changes with the
                // language.
                g.DrawString(args["areacode"].ToString() + " " + args["mobile"].ToString(), font10, title_b, 1030, start, format_left);

                g.DrawString(Lang.GetString("print_tordenex_order_a4_certificate_no"), font10, value_b, int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_certificate_no")), start, format_left);
                g.DrawString(args["certificate_no"].ToString(), font10, title_b, 1830, start, format_left);
            }
            start += 135;


            //line
            if (!is_prepare)
            {
                g.DrawLine(pen, 200, start, width - 200, start);
            }
            start += 86;


            //order info
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_orderinfo"), font12, title_b, 200, start, format_left);
            }
            start += 108;

            // The header and every room row are 112 high, with columns at 200–700, 700–1680,
            // 1680–1980 and 1980–2280. Each cell is a drawn rectangle with centered text.
            height = 112;
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_roomname"), font10, value_b, new Rectangle(200, start, 500, height), format_center);
                g.DrawRectangle(pen, new Rectangle(200, start, 500, height));
                g.DrawString(Lang.GetString("print_tordenex_order_a4_date"), font10, value_b, new Rectangle(700, start, 980, height), format_center);
                g.DrawRectangle(pen, new Rectangle(700, start, 980, height));
                g.DrawString(Lang.GetString("print_tordenex_order_a4_time"), font10, value_b, new Rectangle(1680, start, 300, height), format_center);
                g.DrawRectangle(pen, new Rectangle(1680, start, 300, height));
                g.DrawString(Lang.GetString("print_tordenex_order_a4_roomprice"), font10, value_b, new Rectangle(1980, start, 300, height), format_center);
                g.DrawRectangle(pen, new Rectangle(1980, start, 300, height));
            }

            start += height;

            foreach (JToken item in args["rooms"])
            {
                if (!is_prepare)
                {
                    g.DrawString(item["name"].ToString(), font10, title_b, new Rectangle(200, start, 500, height), format_center);
                    g.DrawRectangle(pen, new Rectangle(200, start, 500, height));
                    // Unlike the slip layout, the full start and end dates are printed, joined by
                    // " - ".
                    g.DrawString(item["start_date"].ToString() + " - " + item["end_date"].ToString(), font10, title_b, new Rectangle(700, start, 980, height), format_center);
                    g.DrawRectangle(pen, new Rectangle(700, start, 980, height));
                    g.DrawString(item["days"].ToString() + Lang.GetString("print_tordenex_order_night_unit"), font10, title_b, new Rectangle(1680, start, 300, height), format_center);
                    g.DrawRectangle(pen, new Rectangle(1680, start, 300, height));
                    g.DrawString(item["price"].ToString(), font10, title_b, new Rectangle(1980, start, 300, height), format_center);
                    g.DrawRectangle(pen, new Rectangle(1980, start, 300, height));
                }
                // Each room adds 112 units, so three rooms add 336.
                start += height;
            }

            //money
            start += 50;
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_orderprice"), font10, value_b, 200, start, format_left);
                // The order and discount values are placed at resource positions, while the
                // discount label sits at a fixed x of 800.
                g.DrawString(args["order_price"].ToString(), font10, title_b, int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_orderprice")), start, format_left);
                g.DrawString(Lang.GetString("print_tordenex_order_a4_vipprice"), font10, value_b, 800, start, format_left);
                g.DrawString(args["discount_price"].ToString(), font10, title_b, int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_vipprice")), start, format_left);
            }
            start += 125;



            //line
            if (!is_prepare)
            {
                g.DrawLine(pen, 200, start, width - 200, start);
            }
            start += 86;

            //receving money
            if (((JArray)args["paid"]).Count > 0)
            {
                // The cast throws if paid is missing or not an array. An empty array skips the
                // whole received block, its heading and rule included.
                if (!is_prepare)
                {
                    g.DrawString(Lang.GetString("print_tordenex_order_a4_receiveinfo"), font12, title_b, 200, start, format_left);
                }
                start += 108;

                height = 86;


                // sumin_cash and start_offseti_cash track the left column, and the _card pair
                // tracks the right. Each column stacks its own 86-unit rows from the same start.
                Decimal sumin_cash = 0;
                Decimal sumin_card = 0;
                int start_offseti_cash = 0;
                int start_offseti_card = 0;
                foreach (JToken item in args["paid"])
                {
                    string pay_name = item["name"].ToString();
                    // The regex strips a trailing "支付" or any whitespace followed by "Pay" from
                    // the payment name before it is shown.
                    pay_name = System.Text.RegularExpressions.Regex.Replace(pay_name, @"支付$|\sPay", @"");

                    // Type "0" entries go in the left column and type "1" entries in the right.
                    // Any other type is neither drawn nor summed.
                    if (item["type"].ToString() == "0")
                    {
                        if (!is_prepare)
                        {
                            g.DrawString( pay_name + "：" , font10, value_b, new Rectangle(200, start + start_offseti_cash, 700, height), format_right);
                            g.DrawString(item["pay"].ToString(), font10, value_b, new Rectangle(900, start + start_offseti_cash, 1000, height), format_left);
                        }
                        // Decimal.Parse uses the current culture, so an amount written with a
                        // different decimal separator may throw or be read wrongly.
                        sumin_cash += Decimal.Parse(item["pay"].ToString());
                        start_offseti_cash += height;
                    }
                    if (item["type"].ToString() == "1")
                    {
                        if (!is_prepare)
                        {
                            g.DrawString(pay_name + "：", font10, value_b, new Rectangle(1240, start + start_offseti_card, 700, height), format_right);
                            g.DrawString(item["pay"].ToString(), font10, value_b, new Rectangle(1940, start + start_offseti_card, 1000, height), format_left);
                        }
                        sumin_card += Decimal.Parse(item["pay"].ToString());
                        start_offseti_card += height;
                    }
                }


                //stats
                if (!is_prepare)
                {
                    // Each resource format string receives the sum as {0}. The sum is also drawn
                    // on its own at x 430 or 1470 with N2, two decimals and group separators; for
                    // example, 1234.5 becomes 1,234.50 under an English culture.
                    g.DrawString(String.Format(Lang.GetString("print_tordenex_order_a4_received_money"), sumin_cash), font10, value_b, 200, start, format_left);
                    g.DrawString(String.Format("{0:N2}", sumin_cash), font10, title_b, 430, start, format_left);

                    g.DrawString(String.Format(Lang.GetString("print_tordenex_order_a4_received_deposit"), sumin_card), font10, value_b, 1240, start, format_left);
                    g.DrawString(String.Format("{0:N2}", sumin_card), font10, title_b, 1470, start, format_left);
                }
                // The block advances by the taller of the two columns plus 50. For example, 3 left
                // rows and 1 right row give 3×86+50 = 308.
                start += (start_offseti_cash > start_offseti_card ? start_offseti_cash : start_offseti_card) + 50;

                //line
                if (!is_prepare)
                {
                    g.DrawLine(pen, 200, start, width - 200, start);
                }
                start += 86;
            }


            //refunding
            if (((JArray)args["refund"]).Count > 0)
            {
                // The refund block follows the same layout as the received block and is also
                // skipped when refund is an empty array.
                if (!is_prepare)
                {
                    g.DrawString(Lang.GetString("print_tordenex_order_a4_refundinfo"), font12, title_b, 200, start, format_left);
                }
                start += 108;

                height = 86;


                // Refund totals and offsets are separate from the received ones, so each block's
                // sums cover only its own entries.
                Decimal sumout_cash = 0;
                Decimal sumout_card = 0;
                int start_offseto_cash = 0;
                int start_offseto_card = 0;
                foreach (JToken item in args["refund"])
                {
                    string pay_name = item["name"].ToString();
                    pay_name = System.Text.RegularExpressions.Regex.Replace(pay_name, @"支付$|\sPay", @"");

                    // Refunds use types "2" for the left column and "3" for the right, separate
                    // from the "0"/"1" paid types.
                    if (item["type"].ToString() == "2")
                    {
                        if (!is_prepare)
                        {
                            g.DrawString(pay_name + "：", font10, value_b, new Rectangle(200, start + start_offseto_cash, 700, height), format_right);
                            g.DrawString(item["pay"].ToString(), font10, value_b, new Rectangle(900, start + start_offseto_cash, 1000, height), format_left);
                        }
                        sumout_cash += Decimal.Parse(item["pay"].ToString());
                        start_offseto_cash += height;
                    }
                    if (item["type"].ToString() == "3")
                    {
                        if (!is_prepare)
                        {
                            g.DrawString(pay_name + "：", font10, value_b, new Rectangle(1240, start + start_offseto_card, 700, height), format_right);
                            g.DrawString(item["pay"].ToString(), font10, value_b, new Rectangle(1940, start + start_offseto_card, 1000, height), format_left);
                        }
                        sumout_card += Decimal.Parse(item["pay"].ToString());
                        start_offseto_card += height;
                    }
                }


                //stats
                if (!is_prepare)
                {
                    // The totals line is drawn at the block's first row position, the same y as
                    // the first entries in both columns.
                    g.DrawString(String.Format(Lang.GetString("print_tordenex_order_a4_refund_money"), sumout_cash), font10, value_b, 200, start, format_left);
                    g.DrawString(String.Format("{0:N2}", sumout_cash), font10, title_b, 430, start, format_left);

                    g.DrawString(String.Format(Lang.GetString("print_tordenex_order_a4_refund_deposit"), sumout_card), font10, value_b, 1240, start, format_left);
                    g.DrawString(String.Format("{0:N2}", sumout_card), font10, title_b, 1470, start, format_left);
                }
                // For example, no left rows and two right rows give 2 × 86 + 50 = 222.
                start += (start_offseto_cash > start_offseto_card ? start_offseto_cash : start_offseto_card) + 50;

                //line
                if (!is_prepare)
                {
                    g.DrawLine(pen, 200, start, width - 200, start);
                }
                start += 86;
            }


            //footer
            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_remark"), font12, title_b, 200, start, format_left);
            }
            // This runs outside every is_prepare check, so a missing or non-numeric position
            // resource throws during measuring.
            int offset = int.Parse(Lang.GetString("print_tordenex_order_a4_localtion_remark"));
            // The remark wraps inside the space from the resource offset to 200 units before the
            // right edge. Its measured height then moves everything below it down.
            SizeF max_size = new SizeF(width - offset-200, width);
            // The remark is measured in both passes with a width limit of 2480 − offset − 200. The
            // measuring Graphics and the page image both use document units, so both passes get
            // the same height.
            SizeF size = g.MeasureString(args["remark"].ToString(), font10, max_size, format_left);
            if (!is_prepare)
            {
                g.DrawString(args["remark"].ToString(), font10, title_b, new RectangleF(offset, start, size.Width, size.Height), format_left);
            }
            // Convert.ToInt32 rounds the measured float to the nearest whole unit. For example, a
            // measured 130.6 adds 131.
            start += Convert.ToInt32(size.Height);
            start += 86;

            if (!is_prepare)
            {
                g.DrawString(args["tips1"].ToString(), font10, title_b, 200, start, format_left);
            }
            start += 108;

            if (!is_prepare)
            {
                g.DrawString(args["tips2"].ToString(), font10, title_b, 200, start, format_left);
            }
            // 300 units of space are left above the signature label.
            start += 300;

            if (!is_prepare)
            {
                g.DrawString(Lang.GetString("print_tordenex_order_a4_signature"), font10, title_b, 1400, start, format_left);
            }


            if (!is_prepare)
            {
                // The print time is placed at a fixed y of 3150, near the bottom of the page,
                // independent of start. Long content can overlap it.
                g.DrawString(Lang.GetString("print_tordenex_order_a4_print_time") + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), font10, value_b, new Rectangle(0, 3150, width, 400), format_center);
            }

            // The final height is printed to the console, and print_a4 discards it when measuring,
            // so it does not affect the page.
            Console.WriteLine(start);

            return start;
        }

        //房卡祼卡打印，+密文
        public int print_tordenex_qrcode(Graphics g, JObject args, bool is_prepare)
        {
            // The width is 580, 20 less than the other slip layouts, inside the 600-unit page
            // print_x58 sizes.
            int width = 580;
            int start = 0;
            int height = 0;

            StringFormat format_center = new StringFormat();
            format_center.Alignment = StringAlignment.Center;
            format_center.LineAlignment = StringAlignment.Center;

            StringFormat format_left = new StringFormat();
            format_left.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            StringFormat format_right = new StringFormat();
            format_right.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
            format_right.Alignment = StringAlignment.Far;

            Font font8b = new Font("微软雅黑", 8, FontStyle.Bold);
            Font font6 = new Font("微软雅黑", 6, FontStyle.Regular);
            Font font6b = new Font("微软雅黑", 6, FontStyle.Bold);

            // max_box limits measured text to the layout width. Its height limit equals the width,
            // so a single tips text is measured at most 580 units tall.
            SizeF max_box = new SizeF(width, width);

            //hotel center
            height = 72;
            if (!is_prepare)
            {
                g.DrawString(args["hotel_name"].ToString(), font8b, Brushes.Black, new Rectangle(0, start, width, height), format_center);
            }
            start += height;

            //qrcode and room info
            Bitmap qrcode = get_qrcode(args["card_data"].ToString());
            // get_qrcode runs in both passes, so card_data that is not valid hex throws while
            // measuring, before any preview appears.
            if (!is_prepare)
            {
                // Centers the 252-unit QR image, e.g. (580-252)/2 = 164.
                int image_x = (width - 252) / 2;
                g.DrawImage(qrcode, new Rectangle(image_x, start, 252, 252), 0, 0, qrcode.Width, qrcode.Height, GraphicsUnit.Pixel);
            }
            // The image is 252 high but 270 is added, leaving an 18-unit gap before the text rows.
            start += 270;

            string room_name = string.Format("{0}: {1}", Lang.GetString("print_tordenex_room_room_name"), args["room_name"].ToString());
            if (!is_prepare)
            {
                // The room name is drawn at the left and the start time right-aligned in the same
                // 48-unit row, ending 36 units before the edge.
                g.DrawString(room_name, font6, Brushes.Black, 0, start, format_left);
            }
            string start_time = string.Format("{0}: {1}", Lang.GetString("print_tordenex_room_start_time"), args["start_time"].ToString());
            if (!is_prepare)
            {
                g.DrawString(start_time, font6, Brushes.Black, new Rectangle(0, start, width - 36, 48), format_right);
            }
            start += 48;

            string guest_name = string.Format("{0}: {1}", Lang.GetString("print_tordenex_room_guest_name"), args["guest_name"].ToString());
            if (!is_prepare)
            {
                // The guest name and end time share one row in the same way as the room name and
                // start time.
                g.DrawString(guest_name, font6, Brushes.Black, 0, start, format_left);
            }
            string end_time = string.Format("{0}: {1}", Lang.GetString("print_tordenex_room_end_time"), args["end_time"].ToString());
            if (!is_prepare)
            {
                g.DrawString(end_time, font6, Brushes.Black, new Rectangle(0, start, width - 36, 48), format_right);
            }
            start += 48;

            string deposit_amount = string.Format("{0}: {1}", Lang.GetString("print_tordenex_room_deposit_amount"), args["deposit_amount"].ToString());
            if (!is_prepare)
            {
                // The deposit row uses the bold 6-point font and is 42 high, shorter than the two
                // 48-unit rows above it.
                g.DrawString(deposit_amount, font6b, Brushes.Black, 0, start, format_left);
            }
            start += 42;

            //footer
            SizeF size = g.MeasureString(args["tips1"].ToString(), font6, max_box, format_center);
            // Each tips text adds its own measured height, so the slip grows with text length, and
            // print_x58 sizes the page from it.
            if (!is_prepare)
            {
                g.DrawString(args["tips1"].ToString(), font6, Brushes.Black, new RectangleF(0, start, width, size.Height), format_center);
            }
            start += Convert.ToInt32(size.Height);

            size = g.MeasureString(args["tips2"].ToString(), font6, max_box, format_center);
            if (!is_prepare)
            {
                g.DrawString(args["tips2"].ToString(), font6, Brushes.Black, new RectangleF(0, start, width, size.Height), format_center);
            }
            start += Convert.ToInt32(size.Height);

            //system info
            start += 12;
            // The boxed footer is 78 high: a 4-wide frame from x 6 to 544 is split at x 174. The
            // title is on the left, and the right side holds a 54-high text box plus a lower line
            // that starts 18 above that split.
            height = 78;
            if (!is_prepare)
            {
                int offset_x = 174;
                int h = 54;
                Pen p = new Pen(Brushes.Black, 4);
                g.DrawRectangle(p, new Rectangle(6, start,  width - 42, height));
                g.DrawLine(p, offset_x, start, offset_x, start+height);

                g.DrawString(Lang.GetString("print_tordenex_room_sys_title"), new Font("微软雅黑", 8.5f, FontStyle.Bold), Brushes.Black, 
                    new RectangleF(0, start, offset_x, height), format_center);
                g.DrawString(Lang.GetString("print_tordenex_room_sys_info"), new Font("微软雅黑", 8, FontStyle.Bold|FontStyle.Italic), Brushes.Black,
                    new Rectangle(offset_x, start, width-42- offset_x, h), format_center);
                g.DrawString("www.hotelsystem.example", new Font("微软雅黑", 5.5f, FontStyle.Regular), Brushes.Black,
                    new Rectangle(offset_x, start+h-18, width - 42 - offset_x, height-h+18), format_center);                
            }
            // Without tips, the height is 72 + 270 + 48 + 48 + 42 + 12 + 78 = 570. That is 190
            // after print_x58 divides by 3, so the 225 minimum applies.
            start += height;

            return start;
        }

        //房卡祼卡打印，+密文
        public int print_qrmaster_room(Graphics g, JObject args, bool is_prepare)
        {
            int width = 600;
            int start = 0;
            int height = 0;

            StringFormat format_center = new StringFormat();
            format_center.Alignment = StringAlignment.Center;
            format_center.LineAlignment = StringAlignment.Center;

            StringFormat format_left = new StringFormat();
            format_left.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            Font font8b = new Font("微软雅黑", 8, FontStyle.Bold);
            Font font6 = new Font("微软雅黑", 6, FontStyle.Regular);
            // font6b is bold italic here and is used only for tips, which is also measured with it
            // so the measured and drawn sizes agree.
            Font font6b = new Font("微软雅黑", 6, FontStyle.Bold | FontStyle.Italic);

            SizeF max_box = new SizeF(width, width);

            //hotel center
            height = 72;
            if (!is_prepare)
            {
                g.DrawString(args["hotel_name"].ToString(), font8b, Brushes.Black, new Rectangle(0, start, width, height), format_center);
            }
            start += height;

            //qrcode and room info
            Bitmap qrcode = get_qrcode(args["card_data"].ToString());
            // The QR code is built in both passes, so card_data must be valid hex even when the
            // slip is only measured.
            if (!is_prepare)
            {
                // Here x is fixed at 174, which centers 252 within 600: (600-252)/2 = 174.
                g.DrawImage(qrcode, new Rectangle(174, start, 252, 252), 0, 0, qrcode.Width, qrcode.Height, GraphicsUnit.Pixel);
            }
            start += 270;

            string owner = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_room_owner"), args["owner"].ToString());
            if (!is_prepare)
            {
                // Owner, room name, start time and end time each take one 48-unit left-aligned
                // row, and their keys are read in both passes.
                g.DrawString(owner, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;

            string room_name = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_room_room_name"), args["room_name"].ToString());
            if (!is_prepare)
            {
                g.DrawString(room_name, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;

            string start_time = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_room_start_time"), args["start_time"].ToString());
            if (!is_prepare)
            {
                g.DrawString(start_time, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;

            string end_time = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_room_end_time"), args["end_time"].ToString());
            if (!is_prepare)
            {
                g.DrawString(end_time, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;


            //footer
            SizeF size = g.MeasureString(args["tips"].ToString(), font6b, max_box, format_center);
            // The tips text wraps within the 600-unit width, and its measured height is added
            // after the four info rows.
            if (!is_prepare)
            {
                g.DrawString(args["tips"].ToString(), font6b, Brushes.Black, new RectangleF(0, start, width, size.Height), format_center);
            }
            start += Convert.ToInt32(size.Height);

            // The height is 534 plus the tips height. For example, tips 60 units high give 594,
            // which is 198 after dividing by 3 and is raised to the 225 minimum.
            return start;
        }

        /// <summary>
        /// Lays out a card slip with the hotel name, a QR code, owner, card type and remark. Time
        /// periods and end date are added only when card_type is not "0", and the lost flag appends
        /// a marker to the type label.
        /// </summary>
        public int print_qrmaster_master(Graphics g, JObject args, bool is_prepare)
        {
            int width = 600;
            int start = 0;
            int height = 0;

            StringFormat format_center = new StringFormat();
            format_center.Alignment = StringAlignment.Center;
            format_center.LineAlignment = StringAlignment.Center;

            StringFormat format_left = new StringFormat();
            format_left.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

            Font font8b = new Font("微软雅黑", 8, FontStyle.Bold);
            Font font6 = new Font("微软雅黑", 6, FontStyle.Regular);

            //hotel center
            height = 72;
            if (!is_prepare)
            {
                g.DrawString(args["hotel_name"].ToString(), font8b, Brushes.Black, new Rectangle(0, start, width, height), format_center);
            }
            start += height;

            //qrcode and room info
            Bitmap qrcode = get_qrcode(args["card_data"].ToString());
            // The QR image is placed at x 174 with the same centering as print_qrmaster_room.
            if (!is_prepare)
            {
                g.DrawImage(qrcode, new Rectangle(174, start, 252, 252), 0, 0, qrcode.Width, qrcode.Height, GraphicsUnit.Pixel);
            }
            start += 270;

            string owner = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_master_owner"), args["owner"].ToString());
            if (!is_prepare)
            {
                g.DrawString(owner, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;


            //卡类型
            string card_type = "";
            // Card types outside "0" to "3" leave the type label empty.
            switch (args["card_type"].ToString())
            {
                case "0":
                    card_type = Lang.GetString("print_qrmaster_master_card_auth"); 
                    break;
                case "1":
                    card_type = Lang.GetString("print_qrmaster_master_card_master");
                    break;
                case "2":
                    card_type = Lang.GetString("print_qrmaster_master_card_build");
                    break;
                case "3":
                    card_type = Lang.GetString("print_qrmaster_master_card_floor");
                    break;
                default:
                    break;
            }
            // "lost" must be present and boolean, or the cast throws.
            if ((bool)args["lost"])
            {
                // For example, card_type "1" with lost true gives the master label followed by the
                // lost label in parentheses.
                card_type = card_type + " (" + Lang.GetString("print_qrmaster_master_lost") + ")";
            }            
            // The type row is always printed, with an empty value after the label when card_type
            // is outside "0" to "3".
            card_type = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_master_card_type"), card_type);
            if (!is_prepare)
            {
                g.DrawString(card_type, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;

            //时段
            if (args["card_type"].ToString() != "0")
            {
                // This branch covers every card_type except "0", unknown values included, so
                // time_periods and end_date must exist for them. It adds two 48-unit rows.
                string time_periods = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_master_time_periods"), args["time_periods"].ToString());
                if (!is_prepare)
                {
                    g.DrawString(time_periods, font6, Brushes.Black, 0, start, format_left);
                }
                start += 48;

                string end_date = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_master_end_date"), args["end_date"].ToString());
                if (!is_prepare)
                {
                    g.DrawString(end_date, font6, Brushes.Black, 0, start, format_left);
                }
                start += 48;
            }
             
            //备注
            string remark = string.Format("{0}: {1}", Lang.GetString("print_qrmaster_master_remark"), args["remark"].ToString());
            if (!is_prepare)
            {
                g.DrawString(remark, font6, Brushes.Black, 0, start, format_left);
            }
            start += 48;
           
            // The height is 72 + 270 + 48 × 3 = 486 for type "0" and 582 otherwise. Both fall
            // below 675, so print_x58 uses the 225 minimum page.
            return start;
        }

        //发放T57M1门卡
        public bool issue_rfcard_t57m1(IssueRFCard_Handler write_card, JObject data)
        {
            // Reading OpenUSB57M1 opens the device link and yields a status. Any value other than
            // 0 stops here with issue_error_not_connect.
            if (_t57m1.OpenUSB57M1 != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
                return false;
            }

            // The first read checks that a card is present and keeps its content for the report as
            // oldCardData. An empty result ends with issue_error_unknown_card.
            string old_cardData = _t57m1.ReadCard57M1;
            if (string.IsNullOrEmpty(old_cardData)) 
            {
                // The discard assignment reads CloseUSB57M1 only to close the link. Its value is
                // not used.
                _ = _t57m1.CloseUSB57M1;
                if (OnInfo != null)
                {
                    OnInfo("issue_error_unknown_card", "");
                }
                return false;
            }

            //线程产生，进入等待事件
            write_card(data["cardData"].ToString());


            // Whether the write worked is judged only by this read-back, not by anything the write
            // delegate returns.
            string cardData = _t57m1.ReadCard57M1;
            // One retry after 500 ms gives the encoder time after writing before an empty read
            // counts as failure.
            if (string.IsNullOrEmpty(cardData))
            {
                Thread.Sleep(500);
                cardData = _t57m1.ReadCard57M1;
            }
            // The write counts as successful only if the new read contains "|T15|".
            if (string.IsNullOrEmpty(cardData) || (cardData.IndexOf("|T15|") == -1))
            {
                _ = _t57m1.CloseUSB57M1;
                if (OnInfo != null)
                {
                    OnInfo("issue_write_error", "");
                }
                return false;
            }

            // The buzzer sounds only after a successful write and check, before the link is
            // closed.
            _t57m1.get_Buzzer57M1(20);

            _ = _t57m1.CloseUSB57M1;

            //report
            JObject report_data = new JObject();
            // serialNum, hotelId and userRoomId are copied from data as JSON tokens, so their
            // types pass into the report unchanged. oldCardData and cardData hold the two reads.
            report_data["type"] = "report_issue_rf";
            report_data["serialNum"] = data["serialNum"];
            report_data["hotelId"] = data["hotelId"];
            report_data["userRoomId"] = data["userRoomId"];
            report_data["oldCardData"] = old_cardData;
            report_data["cardData"] = cardData;
            // The report goes out on a background thread so the UI does not wait on the socket,
            // and it does not keep the process alive at exit.
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);

            //show info
            if (OnInfo != null)
            {
                // Success is shown after the report thread starts, without waiting for the report
                // to be sent.
                OnInfo("issue_write_success", "");
            }

            return true;
        }

        //发放QRM1门卡
        public bool issue_rfcard_qrm1(IssueRFCard_Handler write_card, JObject data)
        {
            // Follows the same steps as issue_rfcard_t57m1 on the _qrm1 device: open, read the old
            // data, write, read back with one retry, require "|T15|", beep, close, then report.
            if (_qrm1.OpenUSBQRM1 != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
                return false;
            }

            // As with the other device, an empty first read means no usable card, and the link is
            // closed before returning false.
            string old_cardData = _qrm1.ReadCardQRM1;
            if (string.IsNullOrEmpty(old_cardData))
            {
                _ = _qrm1.CloseUSBQRM1;
                if (OnInfo != null)
                {
                    OnInfo("issue_error_unknown_card", "");
                }
                return false;
            }

            //线程产生，进入等待事件
            write_card(data["cardData"].ToString());


            // The 500 ms retry and the "|T15|" check match issue_rfcard_t57m1, so both devices
            // apply the same success rule.
            string cardData = _qrm1.ReadCardQRM1;
            if (string.IsNullOrEmpty(cardData))
            {
                Thread.Sleep(500);
                cardData = _qrm1.ReadCardQRM1;
            }
            if (string.IsNullOrEmpty(cardData) || (cardData.IndexOf("|T15|") == -1))
            {
                _ = _qrm1.CloseUSBQRM1;
                if (OnInfo != null)
                {
                    OnInfo("issue_write_error", "");
                }
                return false;
            }

            _qrm1.get_BuzzerQRM1(20);

            _ = _qrm1.CloseUSBQRM1;

            //report
            JObject report_data = new JObject();
            // The report has the same type and fields as the other device's, so the receiving side
            // cannot tell the two devices apart from this data.
            report_data["type"] = "report_issue_rf";
            report_data["serialNum"] = data["serialNum"];
            report_data["hotelId"] = data["hotelId"];
            report_data["userRoomId"] = data["userRoomId"];
            report_data["oldCardData"] = old_cardData;
            report_data["cardData"] = cardData;
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);

            //show info
            if (OnInfo != null)
            {
                OnInfo("issue_write_success", "");
            }

            return true;
        }

        //发放蓝牙门卡
        private bool issue_bluetooth_card(JObject args)
        {
            Console.WriteLine(args);
            // The Bluetooth helper is one shared instance. Connect takes the target address from
            // args["mac"], and a false result ends with sender_connect_error.
            BluetoothComHelp com = BluetoothComHelp.Instance;

            if (!com.Connect(args["mac"].ToString()))
            {
                if (OnInfo != null)
                {
                    OnInfo("sender_connect_error","");
                }
                return false;
            }

            string old_cardData = "";
            // Each Bluetooth call returns a status where 0 means success. Any other value stops
            // the issue and passes getErrorMsg's text to OnInfo.
            int status = 0;
            // readCommand reads the card's current content into old_cardData before anything is
            // written.
            status = com.GetCardString(args["readCommand"].ToString(), ref old_cardData);
            if (status != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("sender_read_error", getErrorMsg(status));
                }
                return false;
            }

            string cardData = "";
            // args["cardData"] is sent to the card, and the device's reply is written into
            // cardData.
            status = com.SendCardString(args["cardData"].ToString(), ref cardData);
            if (status != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_write_error", getErrorMsg(status));
                }
                return false;
            }

            if (args.Property("verifyWriteCmd") != null)
            {
                // The verify reply overwrites cardData and is reported as verifyData, while the
                // final read becomes cardData.
                status = com.SendCardString(args["verifyWriteCmd"].ToString(), ref cardData);
                if (status != 0)
                {
                    if (OnInfo != null)
                    {
                        OnInfo("issue_write_error", getErrorMsg(status));
                    }
                    return false;
                }   
            }
                    
            string newData = "";
            // The same readCommand read again gives the content after writing. Success here
            // depends only on the statuses returned, not on what was read.
            status = com.GetCardString(args["readCommand"].ToString(), ref newData);
            if (status != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("sender_read_error", getErrorMsg(status));
                }
                return false;
            }

            //report
            JObject report_data = new JObject();
            report_data["type"] = "report_issue_bluetooth";
            // serialNum and mac are converted to strings, while hotelId and userRoomId keep their
            // JSON types.
            report_data["serialNum"] = args["serialNum"].ToString();
            report_data["hotelId"] = args["hotelId"];
            report_data["userRoomId"] = args["userRoomId"];
            report_data["mac"] = args["mac"].ToString();
            report_data["oldCardData"] = old_cardData;
            report_data["verifyData"] = cardData;
            report_data["cardData"] = newData;
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);

            //show info
            if (OnInfo != null)
            {
                // A failure at any earlier step returns false without sending a report. Only a
                // complete issue reaches the report and this message.
                OnInfo("issue_write_success","");
            }

            return true;
        }

        //读取蓝牙门卡
        private bool read_btcard(JObject args)
        {
            // The report starts with error true and empty cardData, so every failure path still
            // sends a report with these defaults.
            JObject report_data = new JObject();
            report_data["type"] = "report_read_card";
            report_data["webId"] = args["webId"].ToString();
            // isCancel is passed through as given and is not read here.
            report_data["isCancel"] = args["isCancel"];
            report_data["mac"] = args["mac"].ToString();
            report_data["cardData"] = "";
            report_data["error"] = true;
            bool result = false;

            BluetoothComHelp com = BluetoothComHelp.Instance;
            if (com.Connect(args["mac"].ToString()))
            {
                string cardData = "";
                // deviceCommand reads the card. Its data is kept in the report even if the verify
                // step below fails.
                int status = com.GetCardString(args["deviceCommand"].ToString(), ref cardData);
                if (status == 0)
                {
                    report_data["cardData"] = cardData;

                    string verifyData = "";
                    // verifyReadCmd must also succeed for error to become false and the result
                    // true. Otherwise verifyData is left out of the report.
                    status = com.SendCardString(args["verifyReadCmd"].ToString(), ref verifyData);
                    if (status == 0)
                    {
                        report_data["verifyData"] = verifyData;
                        report_data["error"] = false;
                        result = true;
                    }
                    else
                    {
                        if (OnInfo != null)
                        {
                            OnInfo("sender_read_error", getErrorMsg(status));
                        }
                    }
                }
                else
                {
                    if (OnInfo != null)
                    {
                        OnInfo("sender_read_error", getErrorMsg(status));
                    }
                }

            }
            else
            {
                if (OnInfo != null)
                {
                    OnInfo("sender_connect_error", "");
                }
            }

            // The report is sent on every path, connect failure included, so the remote side
            // receives an answer to each read request.
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);
            return result;
        }

        //蓝牙门卡清零
        private bool clear_btcard(JObject args)
        {
            Console.WriteLine(args);

            BluetoothComHelp com = BluetoothComHelp.Instance;
            if (!com.Connect(args["mac"].ToString()))
            {
                if (OnInfo != null)
                {
                    OnInfo("sender_connect_error", "");
                }
                return false;
            }
                        
            string cardData = "";
            // A single deviceCommand send clears the card. The reply written into cardData is not
            // used.
            int status = com.SendCardString(args["deviceCommand"].ToString(), ref cardData);
            if (status != 0)
            {
                if (OnInfo != null)
                {
                    OnInfo("clear_card_error", getErrorMsg(status));
                }
                return false;
            }
            

            //show info
            if (OnInfo != null)
            {
                // Clearing sends no report, unlike issue and read.
                OnInfo("clear_card_success","");
            }

            return true;
        }

        //读取T57M1门卡
        public bool read_rfcard_t57m1(JObject data)
        {
            // Like read_btcard, this always reports, with mac empty for USB readers.
            JObject report_data = new JObject();
            report_data["type"] = "report_read_card";
            report_data["webId"] = data["webId"].ToString();
            report_data["isCancel"] = data["isCancel"];
            report_data["cardData"] = "";
            report_data["error"] = true;
            report_data["mac"] = "";
            bool result = false;

            // Success needs only a successful open and one non-empty read. Unlike the issue path,
            // there is no retry.
            if (_t57m1.OpenUSB57M1 == 0)
            {
                string cardData = _t57m1.ReadCard57M1;
                if (!string.IsNullOrEmpty(cardData))
                {
                    // The buzzer sounds only when a card was read, before the link is closed.
                    _t57m1.get_Buzzer57M1(20);
                    _ = _t57m1.CloseUSB57M1;
                    report_data["cardData"] = cardData;
                    report_data["error"] = false;
                    result = true;
                }
                else
                {
                    _ = _t57m1.CloseUSB57M1;
                    if (OnInfo != null)
                    {
                        OnInfo("issue_error_unknown_card", "");
                    }
                }
            }
            else
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
            }

            // The report goes out on every path, with error true and empty cardData when the open
            // or the read failed.
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);
            return result;
        }

        //清零T57M1门卡
        public bool clear_rfcard_t57m1()
        {            
            // A card must be readable before the erase is attempted. With no readable card the
            // link is closed and the result is false.
            if (_t57m1.OpenUSB57M1 == 0)
            {
                string cardData = _t57m1.ReadCard57M1;
                if (!string.IsNullOrEmpty(cardData))
                {
                    // The erase result is ignored; success is reported once a card was readable
                    // before the erase.
                    _ = _t57m1.EraseCard57M1;
                    _t57m1.get_Buzzer57M1(20);
                    _ = _t57m1.CloseUSB57M1;
                    if (OnInfo != null)
                    {
                        OnInfo("clear_card_success", "");
                    }
                    return true;
                }
                else
                {
                    _ = _t57m1.CloseUSB57M1;
                    if (OnInfo != null)                    
                    {
                        OnInfo("issue_error_unknown_card", "");
                    }
                }
            }
            else
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
            }

            // Every failure path ends here with false and sends no report.
            return false;
        }

        //读取QRM1门卡
        public bool read_rfcard_qrm1(JObject data)
        {
            // Mirrors read_rfcard_t57m1 on the _qrm1 device, with mac empty and the same default
            // fields.
            JObject report_data = new JObject();
            report_data["type"] = "report_read_card";
            report_data["webId"] = data["webId"].ToString();
            report_data["isCancel"] = data["isCancel"];
            report_data["cardData"] = "";
            report_data["error"] = true;
            report_data["mac"] = "";
            bool result = false;

            // Only a successful open followed by a non-empty read sets error false and returns
            // true.
            if (_qrm1.OpenUSBQRM1 == 0)
            {
                string cardData = _qrm1.ReadCardQRM1;
                if (!string.IsNullOrEmpty(cardData))
                {
                    _qrm1.get_BuzzerQRM1(20);
                    _ = _qrm1.CloseUSBQRM1;
                    report_data["cardData"] = cardData;
                    report_data["error"] = false;
                    result = true;
                }
                else
                {
                    _ = _qrm1.CloseUSBQRM1;
                    if (OnInfo != null)
                    {
                        OnInfo("issue_error_unknown_card", "");
                    }
                }
            }
            else
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
            }

            // As with the other device, the report is sent whether or not the read succeeded.
            Thread hThread = new Thread(report);
            hThread.IsBackground = true;
            hThread.Start(report_data);
            return result;
        }

        //清零QRM1门卡
        public bool clear_rfcard_qrm1()
        {
            // Mirrors clear_rfcard_t57m1: the card must be readable before EraseCardQRM1 is read,
            // and its result is not checked.
            if (_qrm1.OpenUSBQRM1 == 0)
            {
                string cardData = _qrm1.ReadCardQRM1;
                if (!string.IsNullOrEmpty(cardData))
                {
                    _ = _qrm1.EraseCardQRM1;
                    _qrm1.get_BuzzerQRM1(20);
                    _ = _qrm1.CloseUSBQRM1;                    
                    if (OnInfo != null)
                    {
                        OnInfo("clear_card_success", "");
                    }
                    return true;
                }
                else
                {
                    _ = _qrm1.CloseUSBQRM1;
                    if (OnInfo != null)
                    {
                        OnInfo("issue_error_unknown_card", "");
                    }
                }
            }
            else
            {
                if (OnInfo != null)
                {
                    OnInfo("issue_error_not_connect", "");
                }
            }

            // Not connected and unreadable card both return false here, without a report.
            return false;
        }

        //向远程发送报告
        private void report(object data)
        {
            // Runs on the background threads the card routines start. The argument is the report
            // JObject passed to Thread.Start, so the cast always sees that type.
            SocketHelp sock = SocketHelp.Instance;
            sock.Report((JObject)data);
        }

        private Bitmap get_qrcode(string data)
        {
            // Spaces are removed, then each pair of hex digits becomes one byte, e.g. "0A FF"
            // gives {0x0A, 0xFF}. With an odd count the last digit is dropped; non-hex characters
            // throw.
            data = data.Replace(" ", "");
            // For example, "0A FF" becomes "0AFF", so len is 2.
            int len = data.Length / 2;
            byte[] bytes = new byte[len];
            for (int index = 0; index < len; index++)
            {
                bytes[index] = Convert.ToByte(data.Substring(index * 2, 2), 16);
            }

            // Error correction level L is the lowest level, giving the smallest QR symbol for a
            // given payload.
            Gma.QrCodeNet.Encoding.QrEncoder enc = new Gma.QrCodeNet.Encoding.QrEncoder(Gma.QrCodeNet.Encoding.ErrorCorrectionLevel.L);
            // ISO-8859-1 maps each byte 0 to 255 to one character, so the QR content carries the
            // raw bytes unchanged.
            Gma.QrCodeNet.Encoding.QrCode qr = enc.Encode(Encoding.GetEncoding("iso-8859-1").GetString(bytes));//qrcode转16进制，转iso-8859-1字符串

            // Each module is drawn 10 pixels wide with no quiet zone; the printed slip leaves
            // space around the image.
            Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer render = new Gma.QrCodeNet.Encoding.Windows.Render.GraphicsRenderer(new Gma.QrCodeNet.Encoding.Windows.Render.FixedModuleSize(10, Gma.QrCodeNet.Encoding.Windows.Render.QuietZoneModules.Zero), Brushes.Black, Brushes.White);
            // With 10-pixel modules and no quiet zone, the image side is 10 times the matrix
            // width. For example, a 25-module matrix gives a 250-pixel square, which the layouts
            // then scale to 252 units.
            Gma.QrCodeNet.Encoding.Windows.Render.DrawingSize size = render.SizeCalculator.GetSize(qr.Matrix.Width);
            //初始化一个QR二维码图片
            Bitmap codeImage = new Bitmap(size.CodeWidth, size.CodeWidth);
            // The bitmap is painted by the renderer starting at its corner. The Graphics is
            // disposed here, and the bitmap goes to the caller.
            Graphics g = Graphics.FromImage(codeImage);
            render.Draw(g, qr.Matrix, new Point(0, 0));
            g.Dispose();
            return codeImage;
        }

        //返回错误代码说明
        private string getErrorMsg(int errNo)
        {
            // Turns a status from the Bluetooth helper into text for OnInfo. Codes 2 and any value
            // not listed return the number itself as text; for example, 17 gives "17".
            switch (errNo)
            {
                case 1:
                    return "Timeout or exception";
                case 21:
                    return "Package length error";
                case 22:
                    return "Package start error";
                case 23:
                    return "Data length error";
                case 24:
                    return "Package check error";
                case 3:
                    return "Unknown status";
                case 4:
                    return "0xEE";
                case 5:
                    return "0x0B";
                case 6:
                    return "0x0C";
                case 7:
                    return "0x0D";
                case 8:
                    return "0x0F";
                case 9:
                    return "0xFF";
                case 2:
                default:
                    return errNo.ToString();
            }
        }
    }
}
