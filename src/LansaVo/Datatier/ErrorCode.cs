/*
 * Named ushort error codes in the data tier namespace.
 */
namespace LansaVo.Datatier; 

public static class ErrorCode {
    public const ushort unknownError = 0;
    public const ushort internalError = 1;
    public const ushort clientTimestampOutOfSync = 2;
}
