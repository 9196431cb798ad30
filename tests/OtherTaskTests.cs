/*
 * Each test sets DailyExclusiveMode, or leaves it at 0 for the court skip, and checks the plug-in
 * calls and log lines of that one mode.
 */
using Xunit;
namespace ZhuBaoTool.Tests;

/// <summary>其他任务：the one mode the settings pick.</summary>
public class OtherTaskTests
{
    [Fact]
    public async Task Court_skip_counts_a_skip_and_reports_it_when_stopped()
    {
        using var h = new Harness();
        h.Screen(("richang/chaoting", 300, 300), ("richang/tiaoguo", 500, 300), ("richang/queding", 700, 300));
        // Once confirm is found, this blanks the screen and cancels after 500 ms; the test expects
        // the skip total in the log after the stop.
        h.On("识别到确定按钮", () =>
        {
            h.Screen();
            h.Cts.CancelAfter(500);
        });
        await h.Run(ZhubaoEngine.RunOtherTasksAsync);
        h.AssertDm("LeftClick 508 308", "LeftClick 708 308");
        Assert.True(h.LogIndex("朝廷援助跳过结束，本次共跳过 1 次") >= 0);
    }

    [Fact]
    public async Task Quick_buy_stops_after_the_set_count()
    {
        using var h = new Harness();
        h.S.DailyExclusiveMode = 1;
        h.S.DailyQuickBuyCount = 2;
        h.Screen(("richang/goumai", 500, 500), ("richang/queding", 700, 500));
        await h.Run(ZhubaoEngine.RunOtherTasksAsync);
        // The first click is 66 above the buy button's centre; after it, buy and confirm repeat
        // once per purchase.
        h.AssertDm("LeftClick 508 442", "LeftClick 508 508", "LeftClick 708 508", "LeftClick 508 508", "LeftClick 708 508");
        Assert.True(h.LogIndex("第 2 次购买完成") >= 0);
        // The run ends by itself after two purchases, not by cancellation.
        Assert.False(h.Cts.IsCancellationRequested);
        Assert.DoesNotContain(h.Log, l => l.Contains("第 3 次"));
    }

    [Fact]
    public async Task Shaxing_away_from_the_city_stops()
    {
        using var h = new Harness();
        h.S.DailyExclusiveMode = 2;
        h.Screen();
        await h.Run(ZhubaoEngine.RunOtherTasksAsync);
        Assert.True(h.LogIndex("刷煞星已停止") > h.LogIndex("请到大理城开启任务"));
    }

    [Fact]
    public async Task Auto_shout_resends_the_last_chat_line()
    {
        using var h = new Harness();
        h.S.DailyExclusiveMode = 3;
        h.S.DailyAutoShoutIntervalSec = 1;
        h.Screen();
        // The inner trigger is added only when the first shout is logged, so the second shout
        // cancels the run.
        h.On("自动喊话：发送上一条", () => h.On("自动喊话：发送上一条", h.Cts.Cancel));
        await h.Run(ZhubaoEngine.RunOtherTasksAsync);
        // 13 and 38 are the virtual-key codes of Enter and Up.
        h.AssertDm("KeyPress 13", "KeyPress 38", "KeyPress 38", "KeyPress 13", "KeyPress 13");
    }
}
