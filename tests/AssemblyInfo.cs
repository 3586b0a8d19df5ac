// The tests share timers and threads that poll by the millisecond: they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
