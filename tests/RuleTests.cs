/*
 * Checks that the engine's three entry points stop when their data is missing, and that a daily
 * run with no task ticked stops early. Each test builds a Harness, calls Screen, runs one engine
 * method through Run, and then checks the log or h.Dm.
 */
using Xunit;
namespace ZhuBaoTool.Tests;

/// <summary>The rules the jobs rest on: their data must be there, and a daily run needs a ticked task.</summary>
public class RuleTests
{
    private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public async Task Missing_dictionary_or_template_folder_stops_with_the_engine_message()
    {
        using var h = new Harness();
        h.Screen();
        var dict = Path.Combine(BaseDir, "字库.txt");
        var richang = Path.Combine(BaseDir, "img", "richang");
        // The files are renamed rather than deleted so that the finally block can put both back
        // for later tests.
        File.Move(dict, dict + ".away");
        Directory.Move(richang, richang + ".away");
        try
        {
            var noDict = await Assert.ThrowsAsync<InvalidOperationException>(() => h.Run(ZhubaoEngine.RunMainAsync));
            Assert.Equal("缺少 字库.txt（须放在程序根目录）", noDict.Message);
            var noDaily = await Assert.ThrowsAsync<InvalidOperationException>(() => h.Run(ZhubaoEngine.RunDailyTasksAsync));
            Assert.StartsWith("缺少素材目录", noDaily.Message);
            // Moving only the daily folder is enough to make the other-task run report a missing
            // folder too.
            var noOther = await Assert.ThrowsAsync<InvalidOperationException>(() => h.Run(ZhubaoEngine.RunOtherTasksAsync));
            Assert.StartsWith("缺少素材目录", noOther.Message);
        }
        finally
        {
            File.Move(dict + ".away", dict);
            Directory.Move(richang + ".away", richang);
        }
        Assert.Empty(h.Dm);
    }

    [Fact]
    public async Task Daily_run_with_no_task_ticked_does_nothing()
    {
        using var h = new Harness();
        h.Screen();
        await h.Run(ZhubaoEngine.RunDailyTasksAsync);
        Assert.True(h.LogIndex("未选择可执行任务") >= 0);
        // Without the group's closing line in the log, the run must have returned before the group
        // started.
        Assert.DoesNotContain(h.Log, l => l.EndsWith("日常任务组结束"));
        Assert.Empty(h.Dm);
    }
}
