// Stand-in for the QR library Gma.QrCodeNet, which no registry serves (see README.md): only the
// types and members that MessageProcess.get_qrcode calls. The encoding is handed to QRCoder.
using System.Drawing;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    /// <summary>
    /// Only L is declared here, and the constructor casts it by number to QRCoder's ECCLevel;
    /// Gma.QrCodeNet also offers M, Q and H.
    /// </summary>
    public enum ErrorCorrectionLevel
    {
        L
    }

    public class BitMatrix
    {
        private readonly bool[,] _modules;

        public BitMatrix(bool[,] modules)
        {
            _modules = modules;
        }

        public int Width
        {
            get { return _modules.GetLength(0); }
        }

        public bool this[int x, int y]
        {
            get { return _modules[x, y]; }
        }
    }

    public class QrCode
    {
        public BitMatrix Matrix;
    }

    public class QrEncoder
    {
        private readonly QRCodeGenerator.ECCLevel _level;

        public QrEncoder(ErrorCorrectionLevel level)
        {
            _level = (QRCodeGenerator.ECCLevel)level;
        }

        /// <summary>Encodes the text as given; the matrix has no quiet zone.</summary>
        public QrCode Encode(string content)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, _level))
            {
                int width = 17 + 4 * data.Version; //version 1 has 21 modules a side
                int quiet_zone = (data.ModuleMatrix.Count - width) / 2;
                bool[,] modules = new bool[width, width];
                for (int y = 0; y < width; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        modules[x, y] = data.ModuleMatrix[quiet_zone + y][quiet_zone + x];
                    }
                }
                QrCode qr = new QrCode();
                qr.Matrix = new BitMatrix(modules);
                return qr;
            }
        }
    }
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>
    /// Only Zero is declared here; Gma.QrCodeNet also offers Two and Four.
    /// </summary>
    public enum QuietZoneModules
    {
        Zero = 0
    }

    public struct DrawingSize
    {
        public int CodeWidth;
    }

    public class FixedModuleSize
    {
        public readonly int ModuleSize;
        public readonly int QuietZone;

        public FixedModuleSize(int module_size, QuietZoneModules quiet_zone)
        {
            ModuleSize = module_size;
            QuietZone = (int)quiet_zone;
        }

        public DrawingSize GetSize(int matrix_width)
        {
            DrawingSize size = new DrawingSize();
            size.CodeWidth = (matrix_width + 2 * QuietZone) * ModuleSize;
            return size;
        }
    }

    public class GraphicsRenderer
    {
        private readonly Brush _dark;
        private readonly Brush _light;

        public GraphicsRenderer(FixedModuleSize size_calculator, Brush dark, Brush light)
        {
            SizeCalculator = size_calculator;
            _dark = dark;
            _light = light;
        }

        public FixedModuleSize SizeCalculator { get; private set; }

        /// <summary>Draws each dark module as a square in the dark brush, on the light one, from point.</summary>
        public void Draw(Graphics g, BitMatrix matrix, Point point)
        {
            int module = SizeCalculator.ModuleSize;
            int width = SizeCalculator.GetSize(matrix.Width).CodeWidth;
            g.FillRectangle(_light, point.X, point.Y, width, width);
            int origin = SizeCalculator.QuietZone * module;
            for (int y = 0; y < matrix.Width; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    if (matrix[x, y])
                    {
                        g.FillRectangle(_dark, point.X + origin + x * module, point.Y + origin + y * module, module, module);
                    }
                }
            }
        }
    }
}
