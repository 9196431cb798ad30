using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

// The screen picture (ZHUBAO_SCREEN) and standard output are the process's own: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZhuBaoTool.Tests;

/// <summary>
/// A session as the main window makes it, on a screen picture built from the shipped placeholders
/// and dictionaries, with its log lines and the plug-in's "dm ..." lines kept for the assertions.
/// </summary>
internal sealed class Harness : IDisposable
{
    private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    private readonly string _screen = Path.Combine(Path.GetTempPath(), $"zhubao-{Guid.NewGuid():N}.bmp");
    private readonly StringWriter _out = new();
    private readonly TextWriter _sync;
    private readonly TextWriter _console = Console.Out;
    private readonly List<(string trigger, Action act)> _triggers = new();

    public Harness()
    {
        Environment.SetEnvironmentVariable("ZHUBAO_SCREEN", _screen);
        _sync = TextWriter.Synchronized(_out);
        Console.SetOut(_sync);
        Ctx = new ZhubaoSession(S, new DmSoft(), OnLog) { Ct = Cts.Token };
        Cts.CancelAfter(TimeSpan.FromMinutes(3));
    }

    public ZhubaoSettings S { get; } = new() { FindThreshold = 1 };
    public ZhubaoSession Ctx { get; }
    public CancellationTokenSource Cts { get; } = new();
    public List<string> Log { get; } = new();

    public string Dm
    {
        get { lock (_sync) return _out.ToString(); }
    }

    /// <summary>Runs act once, on the engine's thread, when a log line containing trigger is written.</summary>
    public void On(string trigger, Action act) => _triggers.Add((trigger, act));

    /// <summary>Binds the window as the main window does and runs the routine; a cancelled run ends quietly.</summary>
    public async Task Run(Func<ZhubaoSession, Task> routine)
    {
        Assert.True(Ctx.BindGameWindow());
        try
        {
            await routine(Ctx).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Writes a black 1280x1024 screen. An item is a placeholder under img/ ("richang/shimen") or a
    /// text: "字:成年" in 字库.txt glyphs and colour fffdea, "坐标:120,85" in 坐标字库.txt and fff88d.
    /// </summary>
    public void Screen(params (string item, int x, int y)[] items)
    {
        using var bmp = new Bitmap(1280, 1024);
        using (var g = Graphics.FromImage(bmp))
            g.Clear(Color.Black);
        foreach (var (item, x, y) in items)
        {
            if (item.StartsWith("字:"))
                DrawText(bmp, "字库.txt", Color.FromArgb(0xff, 0xfd, 0xea), item.Substring(2), x, y);
            else if (item.StartsWith("坐标:"))
                DrawText(bmp, "坐标字库.txt", Color.FromArgb(0xff, 0xf8, 0x8d), item.Substring(3), x, y);
            else
            {
                using var pic = new Bitmap(Path.Combine(BaseDir, "img", item + ".bmp"));
                for (var dy = 0; dy < pic.Height; dy++)
                    for (var dx = 0; dx < pic.Width; dx++)
                        bmp.SetPixel(x + dx, y + dy, pic.GetPixel(dx, dy));
            }
        }
        bmp.Save(_screen, ImageFormat.Bmp);
    }

    /// <summary>Asserts that the plug-in got these calls in this order.</summary>
    public void AssertDm(params string[] calls)
    {
        var output = Dm;
        var at = 0;
        foreach (var call in calls)
        {
            at = output.IndexOf("dm " + call + Environment.NewLine, at, StringComparison.Ordinal);
            Assert.True(at >= 0, "缺少 dm " + call);
        }
    }

    public int LogIndex(string text) => Log.FindIndex(l => l.EndsWith(text));

    public void Dispose()
    {
        Console.SetOut(_console);
        Environment.SetEnvironmentVariable("ZHUBAO_SCREEN", null);
        File.Delete(_screen);
    }

    private void OnLog(string line)
    {
        lock (Log)
            Log.Add(line);
        foreach (var t in _triggers.ToArray())
        {
            if (!line.Contains(t.trigger))
                continue;
            _triggers.Remove(t);
            t.act();
        }
    }

    private static void DrawText(Bitmap bmp, string dict, Color color, string text, int x, int y)
    {
        var glyphs = File.ReadAllLines(Path.Combine(BaseDir, dict)).ToDictionary(l => l[0], l => l.Substring(2).Split('/'));
        foreach (var ch in text)
        {
            var rows = glyphs[ch];
            for (var dy = 0; dy < rows.Length; dy++)
                for (var dx = 0; dx < rows[dy].Length; dx++)
                    if (rows[dy][dx] == '#')
                        bmp.SetPixel(x + dx, y + dy, color);
            x += rows[0].Length + 1;
        }
    }
}
