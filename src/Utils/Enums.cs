/*
 * Enumerations for item state, currencies, day cycles and the stop message that
 * StgGridTick.DoStopStrategy sends. arx策略 and arx狀態 have no members, and SetPropertyValue casts
 * stored integers to them.
 */
namespace calbeTia
{
    public enum enum日周期
    {
        每天,
        星期一,
        星期二,
        星期三,
        星期四,
        星期五,
        星期六,
        星期日,
        每n分
    }
    public enum enum狀態
    {
        空手,
        作多,
        作空,
        停止,
        策略
    }
    public enum enum貨幣
    { 
        BTC,
        ETH
    }
    public enum arx策略
    {
    }
    public enum arx狀態
    {
    }
    public enum enum_Svr_OP
    {
        SetStrategy
    }
    public enum enum_StrategyType
    {
        Grid
    }
    public enum enum_bot_action
    {
        Stop
    }
}
