public enum DetailLevels
{
    TOASTER,
    LOW,
    MEDIUM,
    HIGH,
    MAX
}
