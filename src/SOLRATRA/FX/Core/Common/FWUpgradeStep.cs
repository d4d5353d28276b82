using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// Types of steps.
    /// </summary>
    public enum StepType
    {
        /// <summary>
        /// Values are numbered explicitly from 0 and follow declaration order, so reordering them
        /// changes the numeric values.
        /// </summary>
        UserStep = 0,
        AutomaticStep,
        AutomaticStepWithUserApproval,
        FinalEmptyStep,
    };

    /// <summary>
    /// It is used to control the firmware upgrade step execution.
    /// </summary>
    public interface FWUpgradeStep
    {
        StepType StepType { get; }

        /// <summary>
        /// Can be <code>null</code>.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Can be <code>null</code> if not informed.
        /// </summary>
        int? CompletionPct { get; }

        /// <summary>
        /// <code>true</code> if this step can be aborted,
        /// <code>false</code> otherwise.
        /// </summary>
        bool CanAbort { get; }

        /// <summary>
        /// The last operation result.
        /// </summary>
        Result ProcessStatus { get; }

        /// <summary>
        /// Can be <code>null</code>.
        /// </summary>
        string ProcessStatusMessage { get; }

        /// <summary>
        /// Continues the FW upgrade process.
        /// When concluded is <code>null</code> and the
        /// <code>StepType</code> is equal to
        /// <code>AutomaticStep</code> the
        /// <code>ProcessStatus</code> will indicate if it succeeded or not.
        /// </summary>
        /// <returns></returns>
        FWUpgradeStep Next();

        /// <summary>
        /// Aborts this firmware upgrade step and the whole
        /// firmware upgrade process. It can be performed when
        /// <code>CanAbort</code> is <code>true</code>.
        /// </summary>
        /// <returns>
        /// A <code>FWUpgradeStep</code>.
        /// </returns>
        FWUpgradeStep Abort();
    }
}
