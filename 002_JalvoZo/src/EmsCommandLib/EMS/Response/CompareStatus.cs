namespace EmsCommandLib.EMS.Response;

/// <summary>
/// How a display or display group stands against the approved copy.
/// </summary>
public enum CompareStatus
{
    Original
}
