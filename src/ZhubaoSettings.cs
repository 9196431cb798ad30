/*
 * Holds the run settings as plain public properties that the main window's PropertyGrid edits in
 * place under their DisplayName captions, so an edit made between runs reaches the next routine
 * through the session's S.
 */
using System.ComponentModel;
namespace ZhuBaoTool;

/// <summary>运行设置，在主窗口的属性表中编辑；默认值与引擎的回退值一致。</summary>
internal sealed class ZhubaoSettings
{
    [DisplayName("游戏窗口标题")] public string WindowTitle { get; set; } = "";
    /// <summary>
    /// Empty by default; with no coordinate set, a test expects the route's arrival wait never to
    /// succeed.
    /// </summary>
    [DisplayName("目标坐标 X")] public string? CoordX { get; set; } = "";
    [DisplayName("目标坐标 Y")] public string? CoordY { get; set; } = "";
    [DisplayName("地图（0 玄武岛，1 圣兽山）")] public int MapIndex { get; set; }
    /// <summary>
    /// Used as the similarity for picture searches; the tests set 1 so that only an exact match
    /// counts.
    /// </summary>
    [DisplayName("识图相似度")] public double FindThreshold { get; set; } = 0.82;
    [DisplayName("客户区宽")] public int RangeWidth { get; set; } = 1280;
    [DisplayName("客户区高")] public int RangeHeight { get; set; } = 1024;
    [DisplayName("读条等待秒数")] public int WaitSeconds { get; set; } = 15;
    [DisplayName("轮询间隔毫秒")] public int PollMs { get; set; } = 500;
    [DisplayName("空转重置分钟")] public int StuckMinutes { get; set; } = 3;
    [DisplayName("连续无读条次数")] public int NoReadBarRecoveryCount { get; set; } = 5;
    /// <summary>
    /// These two flags are also written during a capture run, which the tests show turning Savvy9
    /// on and Savvy4 off.
    /// </summary>
    [DisplayName("已悟9")] public bool Savvy9 { get; set; }
    [DisplayName("悟性4")] public bool Savvy4 { get; set; }
    [DisplayName("抓宠空闲喊话")] public bool CaptureIdleShoutEnabled { get; set; }
    [DisplayName("抓宠喊话间隔秒")] public int CaptureIdleShoutIntervalSec { get; set; } = 333;
    [DisplayName("自动喊话间隔秒")] public int DailyAutoShoutIntervalSec { get; set; } = 188;
    [DisplayName("奇珍阁")] public bool DailyQizhenGe { get; set; }
    [DisplayName("师门")] public bool DailyShimen { get; set; }
    [DisplayName("科举")] public bool DailyKeju { get; set; }
    [DisplayName("跑商")] public bool DailyPaoshang { get; set; }
    [DisplayName("许愿")] public bool DailyXuyuan { get; set; }
    /// <summary>
    /// Leaving this at 0, the default, runs the court skip; the tests pick 1 to 3 for the other
    /// modes.
    /// </summary>
    [DisplayName("其他任务（0 朝廷援助跳过，1 快速购买，2 刷煞星，3 自动喊话）")] public int DailyExclusiveMode { get; set; }
    [DisplayName("快速购买次数")] public int DailyQuickBuyCount { get; set; } = 1;
}
