namespace testprogram.testitem
{
    // The state of a test item; the aliases share their values.
    public enum t_TState
    {
        eIdle = 0,
        /// <summary>
        /// Aliases are equal values, so READY == eIdle and a switch may name only one of them.
        /// </summary>
        READY = eIdle,
        eTestPass = 1,
        PASS = eTestPass,
        end_pass = eTestPass,
        eTestFail = 2,
        FAIL = eTestFail,
        end_fail = eTestFail,
        eError = 3,
        SETUP = 4
    }
}

namespace testprogram
{
    // The state of a test program; S_END is the end of a run.
    public enum tPState
    {
        RESETED = 0,
        RUNNING,
        PAUSED,
        STOPPED,
        /// <summary>
        /// S_END takes STOPPED's value, so FAILED counts on from it as 4 and SETUP as 5.
        /// </summary>
        S_END = STOPPED,
        FAILED,
        SETUP
    }
}
