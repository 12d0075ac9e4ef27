/*
 * Checks an Opc ResultID's code against a fixed list and returns true for a listed code or -1; any
 * other code is logged, with the ID's name and full text, and false is returned.
 */
#pragma warning disable IDE0130 // Namespace does not match folder structure
namespace Resources.Extensions;
#pragma warning restore IDE0130 // Namespace does not match folder structure

#region Using Directives

using Debugging;

using Opc;

#endregion

public static class ComUtilities
{
    #region Public Static Methods

    /// <summary>
    ///  This function checks to see if the ResultID is one of the accepted result codes, or -1. If so it returns true.
    ///  If not it returns false and logs an error.
    /// </summary>
    /// <returns></returns>
    public static bool GetResultID(ResultID input)
    {
        // The signed Code is cast to uint so each case can be written as an unsigned 32-bit hex
        // value, and a negative code matches its unsigned form.
        switch ((uint)input.Code)
        {
            case 0x00000000u:
            case 0x0004000Du:
            case 0x0004000Eu:
            case 0x00040404u:
            case 0x80004002u:
            case 0x80004005u:
            case 0x80020005u:
            case 0x8002000Au:
            case 0x8007000Eu:
            case 0x80070057u:
            case 0xC0040001u:
            case 0xC0040004u:
            case 0xC0040006u:
            case 0xC0040007u:
            case 0xC0040008u:
            case 0xC0040009u:
            case 0xC004000Au:
            case 0xC004000Bu:
            case 0xC0040203u:
            case 0xC0040401u:
            case 0xC0040402u:
            case 0xC0040403u:
            case 0xC0040406u:
                // Every listed code is accepted here, whether it is a success or a failure code.
                return true;

            default:
                // -1 becomes 0xFFFFFFFF as a uint, which no case lists, so it lands in default and
                // is accepted here.
                if (input.Code == -1)
                {
                    if (input.Succeeded())
                    {
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                if (input.Name != null)
                {
                    LogTrace.WriteInfo("The Result ID was not found. ID: " + input.Name?.ToString());
                }
                else
                {
                    LogTrace.WriteInfo("The Result ID was not found. input.name is null ");
                }
                // An unmatched ID writes two log lines: this one plus the name or null note above.
                LogTrace.WriteInfo("The Result ID was not found. ID: " + input.ToString());
                return false;
        }
    }
    #endregion
}
