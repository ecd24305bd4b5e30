// The tests share process-wide state (the current system variables, the command manager, the
// cursor and the kernel tolerance), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
