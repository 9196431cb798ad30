/*
 * Drives the capture routine through a scripted screen. Each On trigger swaps the picture when the
 * routine logs a step, so the routine sees the route, read bar, bag and savvy screens in turn, and
 * the run ends by cancellation once savvy 9 is logged. The second test checks that a failed
 * arrival retries inside the same init attempt.
 */
using Xunit;
namespace ZhuBaoTool.Tests;

/// <summary>抓珍兽: init route, grab, bag scan and 提悟性, the screen swapped as each step is logged.</summary>
public class CaptureTests
{
    /// <summary>
    /// The parts every bag screen shares: the pet list, the release button and the confirm button;
    /// each bag step appends the picture for its own pet.
    /// </summary>
    private static readonly (string, int, int)[] Bag = { ("zhuabb/zhenshouliebiao", 400, 300), ("zhuabb/fangsheng", 700, 600), ("zhuabb/queding", 760, 600) };
    // Town, pet map and route panel in one picture.
    private static readonly (string, int, int)[] Route = { ("zhuabb/suzhou", 700, 100), ("zhuabb/ditu1", 760, 100),
        ("zhuabb/shengshoushan", 300, 700), ("zhuabb/zuobiao", 400, 500), ("zhuabb/yidong", 600, 500) };

    [Fact]
    public async Task Capture_grabs_scans_the_bag_and_raises_savvy_when_full()
    {
        using var h = new Harness();
        h.S.CoordX = "120";
        h.S.CoordY = "85";
        h.S.MapIndex = 1;
        h.S.Savvy4 = true;
        var flagsChanged = 0;
        // Counts the routine's reports of changed savvy flags; the test expects exactly one.
        h.Ctx.SavvyFlagsChanged = () => flagsChanged++;
        // The route, the coordinate at the top right, a steady adult and the read bar.
        h.Screen(Route.Concat(new[] { ("坐标:120,85", 1000, 30), ("zhuabb/1/chengnian1", 500, 400), ("zhuabb/dutiao", 600, 200) }).ToArray());
        h.On("检测到读条", () => h.Screen(Bag.Append(("zhuabb/bianyi", 420, 320)).ToArray()));
        h.On("检测到变异，放生", () => h.Screen(Bag.Append(("字:成年", 420, 330)).Append(("zhuabb/gengu7", 700, 400))
            .Append(("zhuabb/zhenshoumc", 700, 450)).ToArray()));
        h.On("根骨4-10，保留改名", () => h.Screen(Bag.Append(("字:成年", 420, 330)).Append(("zhuabb/zhenshoumc", 700, 450)).ToArray()));
        h.On("根骨非4-10，放生", () => h.Screen(Bag.Append(("zhuabb/man6", 900, 700)).ToArray()));
        h.On("珍兽已抓满", () => h.Screen(("zhuabb/suzhou", 700, 100), ("zhuabb/shang", 300, 300), ("zhuabb/yunfeifei", 300, 400),
            ("zhuabb/tiwuxing", 500, 500), ("zhuabb/tiwujiemian", 600, 600), ("zhuabb/daidainiu", 700, 700), ("zhuabb/9", 800, 800)));
        // Cancelling here ends the run, and Run swallows the OperationCanceledException.
        h.On("已识别悟性为9", h.Cts.Cancel);

        await h.Run(ZhubaoEngine.RunMainAsync);

        Assert.True(h.LogIndex("初始化完成") > h.Log.FindIndex(l => l.Contains("识别到指定坐标并开始攻击")));
        // In order: a move and a click on the same point, then the typed name.
        h.AssertDm("MoveTo 540 434", "LeftClick 540 434", "SendString 啊");
        Assert.True(h.LogIndex("根骨非4-10，放生") > h.LogIndex("修改珍兽名称"));
        // Two releases, one for the mutant and one for the pet with root bone outside 4–10, and
        // one rename for the pet that was kept.
        Assert.Equal(2, h.Ctx.ReleaseCount);
        Assert.Equal(1, h.Ctx.MaterialRenameCount);
        Assert.True(h.LogIndex("当前悟性为9") > h.LogIndex("已打开提悟界面"));
        Assert.True(h.S.Savvy9);
        Assert.False(h.S.Savvy4);
        Assert.Equal(1, flagsChanged);
    }

    [Fact]
    public async Task Init_that_never_arrives_fails_its_own_try_instead_of_nesting_another_init()
    {
        using var h = new Harness();
        h.S.MapIndex = 1;
        // No coordinate is set, so the arrival wait can never succeed.
        h.Screen(Route);
        // Cancelling on the first retry line stops the run before a second init could start; the
        // other trigger also stops the run if a nested init is logged first.
        h.On("初始化失败，3秒后重试 (1/10)", h.Cts.Cancel);
        h.On("重新执行初始化流程", h.Cts.Cancel);

        await h.Run(ZhubaoEngine.RunMainAsync);

        Assert.True(h.LogIndex("初始化失败，3秒后重试 (1/10)") >= 0);
        Assert.DoesNotContain(h.Log, l => l.Contains("重新执行初始化流程"));
    }
}
