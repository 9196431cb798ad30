/*
 * Stand-in for the screen-search and input plug-in that ctx.Dm is (a Windows COM object that can't
 * be had here). The game window is the BMP picture named by the environment variable ZHUBAO_SCREEN:
 * picture and text searches run on its pixels for real, and input is printed as "dm ..." lines on
 * standard output. Only the members the project calls are here.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
namespace ZhuBaoTool;

internal sealed class DmSoft
{
    private readonly Dictionary<int, Dictionary<char, string[]>> _dicts = new();
    private int _dict;
    private string _path = "";
    private int[] _screen = Array.Empty<int>();
    private int _sw, _sh;
    private DateTime _screenTime;
    private int _mouseX, _mouseY;

    private static string ScreenFile => Environment.GetEnvironmentVariable("ZHUBAO_SCREEN") ?? "";

    /// <summary>
    /// Ignores both class and title and returns 1 whenever the screen file exists; the real plug-in
    /// looks up a window and returns its handle, or 0 when there is none.
    /// </summary>
    public int FindWindow(string cls, string title) => File.Exists(ScreenFile) ? 1 : 0;

    /// <summary>
    /// Binds nothing and returns 1 whatever the arguments, where the real plug-in returns 0 when
    /// binding fails.
    /// </summary>
    public int BindWindow(int hwnd, string display, string mouse, string keypad, int mode) => 1;

    public int SetPath(string dir)
    {
        _path = dir;
        return 1;
    }

    public string GetPicSize(string name)
    {
        var file = Path.Combine(_path, name);
        if (!File.Exists(file))
            return "";
        using var bmp = new Bitmap(file);
        return bmp.Width + "," + bmp.Height;
    }

    /// <summary>
    /// The dir argument, the real plug-in's search direction, is ignored: this stub always tries
    /// places row by row from the top left.
    /// </summary>
    public int FindPic(int x1, int y1, int x2, int y2, string names, string deltaColor, double sim, int dir,
        out int x, out int y)
    {
        LoadScreen();
        var delta = Rgb(deltaColor);
        var list = names.Split('|');
        for (var i = 0; i < list.Length; i++)
        {
            var file = Path.Combine(_path, list[i]);
            if (!File.Exists(file))
                continue;
            var tpl = Pixels(file, out var w, out var h);
            var cells = new List<(int dx, int dy, int rgb, bool text)>();
            for (var dy = 0; dy < h; dy++)
                for (var dx = 0; dx < w; dx++)
                    cells.Add((dx, dy, tpl[dy * w + dx], true));
            if (Scan(x1, y1, x2, y2, cells, w, h, delta, sim, out x, out y))
                return i;
        }
        x = y = -1;
        return -1;
    }

    /// <summary>字库每行一个字：字、空格、以 / 连接的各行，# 为文字像素，. 为背景。</summary>
    public int SetDict(int index, string file)
    {
        if (!File.Exists(file))
            return 0;
        var glyphs = new Dictionary<char, string[]>();
        foreach (var line in File.ReadAllLines(file))
            if (line.Length > 2 && line[1] == ' ')
                glyphs[line[0]] = line.Substring(2).Split('/');
        _dicts[index] = glyphs;
        return 1;
    }

    public int UseDict(int index)
    {
        _dict = index;
        return 1;
    }

    public int FindStr(int x1, int y1, int x2, int y2, string strs, string color, double sim, out int x, out int y)
    {
        LoadScreen();
        var parts = color.Split('-');
        var rgb = Rgb(parts[0]);
        var delta = parts.Length > 1 ? Rgb(parts[1]) : 0;
        _dicts.TryGetValue(_dict, out var dict);
        var list = strs.Split('|');
        for (var i = 0; i < list.Length; i++)
        {
            if (dict == null || list[i].Length == 0 || list[i].Any(ch => !dict.ContainsKey(ch)))
                continue;
            var glyphs = list[i].Select(ch => dict[ch]).ToList();
            // Glyphs side by side, tops aligned, one background column between them.
            var h = glyphs.Max(g => g.Length);
            var cells = new List<(int dx, int dy, int rgb, bool text)>();
            var left = 0;
            foreach (var g in glyphs)
            {
                if (left > 0)
                {
                    for (var dy = 0; dy < h; dy++)
                        cells.Add((left, dy, rgb, false));
                    left++;
                }
                for (var dy = 0; dy < g.Length; dy++)
                    for (var dx = 0; dx < g[dy].Length; dx++)
                        cells.Add((left + dx, dy, rgb, g[dy][dx] == '#'));
                left += g.Max(row => row.Length);
            }
            if (Scan(x1, y1, x2, y2, cells, left, h, delta, sim, out x, out y))
                return i;
        }
        x = y = -1;
        return -1;
    }

    public int MoveTo(int x, int y)
    {
        _mouseX = x;
        _mouseY = y;
        return Print($"MoveTo {x} {y}");
    }

    public int LeftClick() => Print($"LeftClick {_mouseX} {_mouseY}");
    public int LeftDoubleClick() => Print($"LeftDoubleClick {_mouseX} {_mouseY}");
    public int WheelDown() => Print("WheelDown");
    public int WheelUp() => Print("WheelUp");
    public int KeyPress(int vk) => Print("KeyPress " + vk);
    /// <summary>
    /// The hwnd is ignored and the text is only printed, where the real call sends the text to that
    /// window.
    /// </summary>
    public int SendString(int hwnd, string text) => Print("SendString " + text);

    private static int Print(string line)
    {
        Console.WriteLine("dm " + line);
        return 1;
    }

    /// <summary>
    /// Places run row by row from the top left, the whole box inside the region and the screen. A
    /// cell matches when its pixel is within delta of rgb (text cells) or isn't (background cells);
    /// a place is given up once its misses exceed what sim allows.
    /// </summary>
    private bool Scan(int x1, int y1, int x2, int y2, List<(int dx, int dy, int rgb, bool text)> cells,
        int w, int h, int delta, double sim, out int x, out int y)
    {
        var allowed = (int) ((1 - sim) * cells.Count + 1e-6);
        var offsets = cells.Select(c => c.dy * _sw + c.dx).ToArray();
        var rgbs = cells.Select(c => c.rgb).ToArray();
        var texts = cells.Select(c => c.text).ToArray();
        var right = Math.Min(x2, _sw - 1) - w + 1;
        var bottom = Math.Min(y2, _sh - 1) - h + 1;
        for (y = Math.Max(0, y1); y <= bottom; y++)
            for (x = Math.Max(0, x1); x <= right; x++)
            {
                var at = y * _sw + x;
                var misses = 0;
                for (var i = 0; i < offsets.Length; i++)
                    if (Near(_screen[at + offsets[i]], rgbs[i], delta) != texts[i] && ++misses > allowed)
                        break;
                if (misses <= allowed)
                    return true;
            }
        x = y = -1;
        return false;
    }

    private static bool Near(int a, int b, int delta) =>
        Math.Abs((a >> 16 & 0xff) - (b >> 16 & 0xff)) <= (delta >> 16 & 0xff) &&
        Math.Abs((a >> 8 & 0xff) - (b >> 8 & 0xff)) <= (delta >> 8 & 0xff) &&
        Math.Abs((a & 0xff) - (b & 0xff)) <= (delta & 0xff);

    private static int Rgb(string hex) => Convert.ToInt32(hex, 16);

    /// <summary>Reads the screen picture again whenever the file's last write time changes.</summary>
    private void LoadScreen()
    {
        var file = ScreenFile;
        if (!File.Exists(file))
        {
            _sw = _sh = 0;
            return;
        }
        var time = File.GetLastWriteTimeUtc(file);
        if (_sw > 0 && time == _screenTime)
            return;
        _screen = Pixels(file, out _sw, out _sh);
        _screenTime = time;
    }

    private static int[] Pixels(string file, out int w, out int h)
    {
        using var bmp = new Bitmap(file);
        w = bmp.Width;
        h = bmp.Height;
        var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var px = new int[w * h];
        for (var row = 0; row < h; row++)
            Marshal.Copy(data.Scan0 + row * data.Stride, px, row * w, w);
        bmp.UnlockBits(data);
        return px;
    }
}
