/*
 * Enumerations for camera sync sources, start modes, run or stop state, and three blocking states.
 */
namespace obdaTix.ViewModel
{
    /// <summary>Источник синхронизации камеры.</summary>
    public enum enCamMode { enInternal, enSoft, enExternal, enWrong }

    /// <summary>Режим запуска камеры.</summary>
    public enum enCamInputMode { enSingleFrame, enDoubleframe, enMultiFrame, enCalibration, enWrong }

    public enum enStartSop { enRun, enStop }

    public enum enExternalBlockMode { NonBlock, WillBlock, Blocked }
}
