namespace CAT3649EVAL
    {
    /// <summary>
    /// FrmMain only constructs it.
    /// </summary>
    internal class Debugging
        {
        }
    }
