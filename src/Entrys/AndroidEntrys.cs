namespace DalteTix.Entrys
{
    /// <summary>
    /// Raw counter values from a single reading; usage comes from differences between two samples.
    /// </summary>
    public struct AndroidCpuTime
    {
        public int CpuTime;
        public int IdleTime;
    }

    public struct AndroidProcessCpu
    {
        public int ProcessTime;
        public int ThreadTime;
    }
}
