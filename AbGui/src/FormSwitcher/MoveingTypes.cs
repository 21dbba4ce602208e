namespace AbGui.FormSwitcher
{
    /// <summary>
    /// The side a form slides in from when FormSwitcherControl shows it.
    /// </summary>
    public enum MoveingTypes
    {
        Backward,
        FromRight,
        FromBottom
    }
}
