namespace RFServerWrapper
{
    /// <summary>
    /// How a newly connected device is shown; each value carries every name the program gives it.
    /// </summary>
    public enum RFServerWrapperDeviceStartupVisibility
    {
        RFServerWrapperDeviceVisible = 0,
        Shown = 0,
        ShowWindowOnDeviceExpand = 0,
        RFServerWrapperDeviceStartupVisibilityAvailableToMirror = 0,
        RFServerWrapperDeviceHidden = 1,
        Hidden = 1,
        RFServerWrapperDeviceStartupVisibilityHiddenUntilUnhidden = 1,
        RFServerWrapperDevicePrompt = 2,
        PromptToAllow = 2,
        ApprovalPrompt = 2,
        RFServerWrapperDeviceStartupVisibilityAskRepresenter = 2,
        DoNotShowWindowOnDeviceExpand = 3,
        RFServerWrapperDeviceStartupVisibilityHiddenUntilApproved = 3
    }
}
