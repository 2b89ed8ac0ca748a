/*
 * Declares shared types: file-operation codes with fixed numeric values, a progress-value callback
 * delegate, and update status values.
 */
namespace CynoLix
{
    public enum FO_Func : uint
    {
        FO_MOVE = 1,
        FO_COPY = 2,
        FO_DELETE = 3,
        FO_RENAME = 4
    }

    public delegate void ProgressBarsetter(double value);
    
    public enum UpdateStatues {Now, Later, Success, Failed, }
}
