namespace DalteTix.Enums
{
    /// <summary>
    /// Android CPU型号
    /// </summary>
    public enum AndroidAbi
    {
        /// <summary>
        /// Placeholder first member with value 0, so an unparsed or default value lands here.
        /// </summary>
        abi,
        /// <summary>
        /// CPU型号arm-v7
        /// </summary>
        armeabi_v7a,
        /// <summary>
        /// CPU型号arm-64
        /// </summary>
        arm64_v8a,
        /// <summary>
        /// CPU型号x86
        /// </summary>
        x86,
        /// <summary>
        /// CPU型号x86_64
        /// </summary>
        x86_x64
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// 设备离线
        /// </summary>
        Offline,
        BootLoader,
        /// <summary>
        /// 设备在线
        /// </summary>
        Online,
        Host,
        Recovery,
        NoPermissions,
        Sideload,
        /// <summary>
        /// 设备未授权
        /// </summary>
        Unauthorized,
        Authorizing,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }

    /// <summary>
    /// 进程状态
    /// </summary>
    public enum ProcessState
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 等待磁盘操作完成 不可中断
        /// </summary>
        D = 1,
        /// <summary>
        /// 进程正在执行，是可运行的一个状态。
        /// </summary>
        R = 2,
        /// <summary>
        /// 进程在睡眠状态,由一个调用来完成。是可运行的一个状态。
        /// </summary>
        S = 3,
        /// <summary>
        /// 进程因为收到SIGSTOP, SIGSTP, SIGTIN, SIGTOUT信号而停止运行。
        /// </summary>
        T = 4,
        /// <summary>
        /// Paging内核中的页面不足进程不在执行中。
        /// </summary>
        W = 5,
        /// <summary>
        /// 一个死掉的进程
        /// </summary>
        X,
        /// <summary>
        /// 一个死掉的进程
        /// </summary>
        Z,
        /// <summary>
        /// Letters follow the kernel's process state codes as printed by ps; X and Z take 6 and 7
        /// implicitly.
        /// </summary>
        K,
        P
    }

    /// <summary>
    /// Order distinguishes how root was obtained: AdbRoot via the bridge daemon, the Su members via
    /// a su binary.
    /// </summary>
    public enum RootState
    {
        Unknown,
        NonRoot,
        AdbRoot,
        Su2Root,
        SuRoot
    }
}
