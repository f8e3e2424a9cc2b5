/*
 * Codes that Helper.Log sends to the server as a number; OK is 0.
 */
namespace TransferAPI.Helpers
{
    public enum ErrorCodes
    {
        OK
    }
}
