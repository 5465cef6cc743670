/* Stand-in for coredll, the native OS library of the Windows Mobile handheld. Its only called
   function, SystemIdleTimerReset, keeps the handheld from suspending; this machine does not
   suspend, so there is nothing to do. */
void SystemIdleTimerReset(void)
{
}
