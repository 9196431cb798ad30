/*
 * Builds the main window from a settings grid, a bar of run, pause and stop buttons and a
 * read-only log, all sharing the one ZhubaoSession made in the constructor. A run button binds the
 * game window, gives the session a fresh cancellation token and runs its routine on a pool thread
 * while the run buttons are disabled. Stop cancels that token, and pause flips the session's
 * Paused flag, which the session's delays poll. Log lines and flag changes from the worker reach
 * the controls through BeginInvoke.
 */
using System.Drawing;
using System.Windows.Forms;
namespace ZhuBaoTool;

/// <summary>主窗口：设置属性表、运行按钮与日志。一个会话贯穿窗口的一生，每次运行换新的取消令牌。</summary>
internal sealed class MainForm : Form
{
    private readonly ZhubaoSettings _settings = new();
    private readonly ZhubaoSession _ctx;
    private readonly PropertyGrid _grid = new() { Dock = DockStyle.Fill };
    private readonly TextBox _log = new()
    {
        Dock = DockStyle.Bottom, Height = 220, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical,
    };
    private readonly List<Button> _runButtons = new();
    private CancellationTokenSource? _cts;

    public MainForm()
    {
        Text = "ZhuBaoTool";
        ClientSize = new Size(560, 720);
        _ctx = new ZhubaoSession(_settings, new DmSoft(), AppendLog);
        // The callback can fire on the routine's pool thread, so the grid refresh is queued onto
        // the UI thread.
        _ctx.SavvyFlagsChanged = () => BeginInvoke(new Action(_grid.Refresh));
        _grid.SelectedObject = _settings;

        var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        AddRunButton(bar, "抓珍兽", ZhubaoEngine.RunMainAsync);
        AddRunButton(bar, "日常任务", ZhubaoEngine.RunDailyTasksAsync);
        AddRunButton(bar, "其他任务", ZhubaoEngine.RunOtherTasksAsync);
        var pause = new Button { Text = "暂停" };
        pause.Click += (_, _) =>
        {
            _ctx.Paused = !_ctx.Paused;
            pause.Text = _ctx.Paused ? "继续" : "暂停";
        };
        var stop = new Button { Text = "停止" };
        // Before the first run _cts is null and the click does nothing; a paused run still stops,
        // because the pause wait delays on the same token.
        stop.Click += (_, _) => _cts?.Cancel();
        bar.Controls.Add(pause);
        bar.Controls.Add(stop);

        // The grid is added first because docked controls are laid out from the last added, so the
        // bar and the log take their edges before the grid fills the rest.
        Controls.Add(_grid);
        Controls.Add(_log);
        Controls.Add(bar);
    }

    private void AddRunButton(FlowLayoutPanel bar, string text, Func<ZhubaoSession, Task> routine)
    {
        var button = new Button { Text = text };
        button.Click += async (_, _) => await RunAsync(routine);
        _runButtons.Add(button);
        bar.Controls.Add(button);
    }

    private async Task RunAsync(Func<ZhubaoSession, Task> routine)
    {
        // Binding again on every run also refreshes the client size; with no window found, nothing
        // is disabled or started.
        if (!_ctx.BindGameWindow())
        {
            _ctx.LogLine("未找到游戏窗口");
            return;
        }
        // Only the run buttons are disabled, so pause and stop stay usable during a routine.
        _runButtons.ForEach(b => b.Enabled = false);
        _cts = new CancellationTokenSource();
        _ctx.Ct = _cts.Token;
        try
        {
            // Task.Run keeps the routine off the UI thread; the await resumes on the UI thread, so
            // the finally block can touch the buttons.
            await Task.Run(() => routine(_ctx));
        }
        catch (OperationCanceledException)
        {
            _ctx.LogLine("已停止");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text);
        }
        finally
        {
            _runButtons.ForEach(b => b.Enabled = true);
        }
    }

    private void AppendLog(string line) =>
        BeginInvoke(new Action(() => _log.AppendText(line + Environment.NewLine)));
}
