/*
 * Runs a real MainForm on its own STA thread with a message loop and scripts it from the Shown
 * handler, clicking buttons with PerformClick and polling the log box and the plug-in output. The
 * form builds its own session and plug-in, so the harness only supplies the screen file and
 * captures standard output. Clearing the screen variable at the end makes the window lookup fail.
 */
using System.Windows.Forms;
using Xunit;
namespace ZhuBaoTool.Tests;

/// <summary>The main window: its buttons start, pause, resume and stop runs on the settings its grid shows.</summary>
public class MainFormTests
{
    [Fact]
    public void Window_runs_holds_while_paused_stops_and_takes_edited_settings()
    {
        using var h = new Harness();
        h.Screen();
        Exception? error = null;
        var ui = new Thread(() =>
        {
            using var form = new MainForm();
            form.Shown += async (_, _) =>
            {
                try
                {
                    await DriveAsync(form, h);
                }
                catch (Exception e)
                {
                    error = e;
                }
                // Closing ends Application.Run, which lets Join return even when the script
                // failed.
                form.Close();
            };
            Application.Run(form);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
        Assert.True(error == null, error?.ToString());
    }

    private static async Task DriveAsync(MainForm form, Harness h)
    {
        var buttons = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToList();
        Button Find(string text) => buttons.Single(b => b.Text == text);
        var log = form.Controls.OfType<TextBox>().Single();
        var settings = (ZhubaoSettings) form.Controls.OfType<PropertyGrid>().Single().SelectedObject;
        int KeyPresses() => h.Dm.Split('\n').Count(l => l.StartsWith("dm KeyPress"));
        async Task Until(Func<bool> done)
        {
            // Gives up after about 100 polls of 100 ms each.
            for (var i = 0; !done(); i++)
            {
                Assert.True(i < 100, "等待超时");
                await Task.Delay(100);
            }
        }

        settings.DailyExclusiveMode = 3;
        settings.DailyAutoShoutIntervalSec = 1;
        Find("其他任务").PerformClick();
        await Until(() => KeyPresses() >= 4);
        Assert.False(Find("日常任务").Enabled);
        // A pass already under way may send one more key before the pause holds it.
        Find("暂停").PerformClick();
        // Waits for the pause to take hold, then checks that 1.5 s go by with no new key.
        await Task.Delay(2000);
        var held = KeyPresses();
        await Task.Delay(1500);
        Assert.Equal(held, KeyPresses());
        Find("继续").PerformClick();
        await Until(() => KeyPresses() > held);
        // Stop should log the cancellation and enable the run buttons again.
        Find("停止").PerformClick();
        await Until(() => log.Text.Contains("已停止") && Find("其他任务").Enabled);

        settings.DailyExclusiveMode = 2;
        Find("其他任务").PerformClick();
        // On the black screen, shaxing ends by itself.
        await Until(() => log.Text.Contains("请到大理城开启任务"));

        Environment.SetEnvironmentVariable("ZHUBAO_SCREEN", null);
        await Until(() => Find("日常任务").Enabled);
        Find("日常任务").PerformClick();
        await Until(() => log.Text.Contains("未找到游戏窗口"));
    }
}
