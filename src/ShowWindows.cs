namespace mPhoneSchedule
{
    /// <summary>
    /// The nCmdShow commands the program passes to ShowWindow.
    /// </summary>
    public enum ShowWindows
    {
        Minimize = 6
    }
}
